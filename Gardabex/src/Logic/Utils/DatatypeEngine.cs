/*
 * Generates the C# source of a case type's data class from a text template. The template's
 * <#DatatypeName#>, <#ExtensionDataProperties#> and <#ExtensionDataClasses#> placeholders are
 * filled with a name built from the case type's name and version, one public field per ungrouped
 * field and per group, and one nested class per group. The static overload returns either the
 * whole file or just the class part, which ExpressionTranslator embeds in validator source; the
 * instance path reads DatatypeTemplatePath and writes the result into SrcOutputPath.
 */
using System;
using System.Text;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using System.IO;

namespace Gardabex.Logic
{
    namespace Utils
    {
        public class DatatypeEngine
        {
            /// <summary>
            /// Used as a plain string prefix, so it needs a trailing directory separator; both
            /// fields must be set before the instance methods are called.
            /// </summary>
            public string SrcOutputPath;
            public string DatatypeTemplatePath;

            public string CreateDatatypeSourceCode(DsCaseType.CaseTypesRow caseType)
            {
                return CreateDatatypeSourceCode(caseType, DatatypeTemplatePath, true);
            }

            public static string CreateDatatypeSourceCode(DsCaseType.CaseTypesRow caseType, string datatypeTemplatePath, bool withUsingStatements)
            {


                try
                {
                    string datatypeCode = FileToString(datatypeTemplatePath);
                    datatypeCode = datatypeCode.Replace("<#DatatypeName#>", CreateDatatypeClassName(caseType));
                    datatypeCode = datatypeCode.Replace("<#ExtensionDataProperties#>", CreateExtensionProperties(caseType));
                    datatypeCode = datatypeCode.Replace("<#ExtensionDataClasses#>", CreateExtensionClasses(caseType));
                    if (withUsingStatements)
                        return datatypeCode;
                    // Without using statements, the text kept runs from the first [Serializable]
                    // up to, but not including, the character before the last }, dropping the
                    // template's header and its final closing brace. A template without
                    // [Serializable] makes IndexOf return -1, Substring then throws, and the catch
                    // reports it as GardabexException.
                    int indexOf = datatypeCode.IndexOf("[Serializable]");
                    datatypeCode = datatypeCode.Substring(indexOf);
                    indexOf = datatypeCode.LastIndexOf("}");
                    datatypeCode = datatypeCode.Substring(0, indexOf-1);
                    return datatypeCode;


                }
                catch (Exception ex)
                {
                    // The new exception carries only the message, not the original exception.
                    throw new GardabexException("Problems generating CaseExtensionData class file. Message:" + ex.Message);
                }
            }
            public void GenerateDatatype(DsCaseType.CaseTypesRow caseType)
            {
                string outputFileName = this.SrcOutputPath + CreateDatatypeFileName(caseType);
                string datatypeCode = this.CreateDatatypeSourceCode(caseType);
                // Overwrites any existing file at that path, encoding the text with
                // Encoding.Default.
                StringToFile(datatypeCode, outputFileName, System.Text.Encoding.Default);
                SetLastWriteTime("default");

            }
            #region Private methods
            private static string CreateExtensionProperties(DsCaseType.CaseTypesRow caseType)
            {
                StringBuilder properties = new StringBuilder();

                string fieldNETType;
                foreach (DsCaseType.CaseTypeFieldsRow field in caseType.GetCaseTypeFieldsRows())
                {
                    // Fields that belong to a group are skipped here and emitted inside that
                    // group's class by CreateExtensionClasses. For a field named Age with NETType
                    // int this appends [XmlElement("Age")] public int Age; with newline and tab
                    // indentation.
                    if (field.IsIDCaseGroupNull())
                    {
                        fieldNETType = field.NETType;
                        properties.Append("\n\t\t[XmlElement(\"" + field.Name + "\")] \n\t\tpublic " +
                            fieldNETType + " " + field.Name + ";");
                    }
                }
                foreach (DsCaseType.CaseTypeGroupsRow group in caseType.GetCaseTypeGroupsRows())
                {
                    // Each group becomes a field of type NameGroup set to a new instance; group
                    // Address gives public AddressGroup Address= new AddressGroup();.
                    properties.Append("\n\t\t[XmlElement(\"" + group.Name + "\")] \n\t\tpublic " +
                        group.Name + "Group " + group.Name + "= new " + group.Name + "Group();");
                }
                return properties.ToString();
            }

            private static string CreateExtensionClasses(DsCaseType.CaseTypesRow caseType)
            {
                StringBuilder classes = new StringBuilder();
                string fieldNETType;

                // Each group class is marked [Serializable], holds the group's fields with
                // XmlElement names and has a parameterless constructor.
                foreach (DsCaseType.CaseTypeGroupsRow group in caseType.GetCaseTypeGroupsRows())
                {
                    classes.Append("\n\t[Serializable]");
                    classes.Append("\n\tpublic class " + group.Name + "Group");
                    classes.Append("\n\t{");
                    foreach (DsCaseType.CaseTypeFieldsRow field in group.GetCaseTypeFieldsRows())
                    {
                        fieldNETType = field.NETType;
                        classes.Append("\n\t\t[XmlElement(\"" + field.Name + "\")] \n\t\tpublic " +
                            fieldNETType + " " + field.Name + ";");
                    }
                    classes.Append("\n\t\tpublic " + group.Name + "Group() {}");
                    classes.Append("\n\t}");
                }

                return classes.ToString();
            }

            private void SetLastWriteTime(string name)
            {

            }
            private DateTime GetLastWriteTime(string name)
            {
                return new DateTime();
            }
            #endregion Private methods
            public static string CreateDatatypeClassName(DsCaseType.CaseTypesRow caseType)
            {
                // Spaces, colons, dashes, dots, commas and semicolons are replaced; other
                // characters pass through. Example: name "Claim: Home-2" with version 3 becomes
                // Claim:_Home-2, then Claimtp_Home-2, then Claimtp_Homedash2, and finally
                // Claimtp_Homedash23Data. ExpressionTranslator calls this same method, so the
                // class names match.
                string className = caseType.Name.Replace(" ", "_");
                className = className.Replace(":", "tp");
                className = className.Replace("-", "dash");
                className = className.Replace(".", "dot");
                className = className.Replace(",", "comma");
                className = className.Replace(";", "dotc");
                return className + caseType.VersionNumber.ToString() + "Data";
            }
            private string CreateDatatypeFileName(DsCaseType.CaseTypesRow caseType)
            {
                return CreateDatatypeClassName(caseType) + ".cs";
            }

            #region FileUtils Methods

            private void StringToFile(string inputString, string filepath, Encoding loEncoding)
            {
                // Passing false for append truncates and replaces any existing file.
                StreamWriter lwriter = new StreamWriter(filepath, false, loEncoding);
                lwriter.Write(inputString);
                lwriter.Close();
            }
            private static string FileToString(string filePath)
            {
                string fileString;

                // StreamReader detects the encoding from a byte order mark and otherwise reads
                // UTF-8.
                StreamReader lReader = new StreamReader(filePath);
                fileString = lReader.ReadToEnd();
                lReader.Close();

                return fileString;

            }
            #endregion FileUtils Methods
        }
    }
}
