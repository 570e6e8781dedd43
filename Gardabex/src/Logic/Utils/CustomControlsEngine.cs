/*
 * Generates an ASP.NET user control pair for a case type by filling two text templates and writing
 * both into OutputDir: the .ascx markup and its .ascx.cs code-behind. GenerateCustomUserControl
 * drives the work. The C# text comes from CreateCsFileContent, which replaces placeholders with
 * code snippets built per field and group. The markup comes from CreateAscxFileContent, which
 * expands template regions marked with <?ssf ...?> into one copy per group and per field. The
 * public path fields are shared state and must be set before generating. Control IDs use fixed
 * prefixes (txt, cmb, rbt, chk, cnr, pnlGrp) that the markup and the generated code both depend
 * on, so they must stay in step.
 */
using System;
using System.Text;
using Gardabex.Datatypes;
using System.IO;
using Gardabex.Exceptions;

namespace Gardabex.Logic.Utils
{
    /// <summary>
    /// Instances hold only the four path fields; each generation call reads both templates again
    /// from disk.
    /// </summary>
    public class CustomControlsEngine
    {
        /// <summary>
        /// Put in place of a leading '~' in the other paths by plain concatenation, so the
        /// separator must already be present in one of the two values.
        /// </summary>
        public string BasePath;
        /// <summary>
        /// File names are appended to this directly, so it must end with a directory separator.
        /// </summary>
        public string OutputDir;
        public string AscxTemplatePath;
        public string CsTemplatePath;

        public void GenerateCustomUserControl(DsCaseType.CaseTypesRow caseType)
        {
            string outputDir = NormalizePath(OutputDir);
            string ascxTemplate = NormalizePath(AscxTemplatePath);
            string csFilePath = outputDir + CreateCsFileName( caseType );

            // set up it is necesary to regenerate the code
            DateTime templateLastWrite = File.GetLastWriteTime(ascxTemplate);
            DateTime lastWrite = GetLastWriteTime(ascxTemplate);
            // DateTime.Compare is positive only when lastWrite is strictly later, so equal times
            // count as out of date; upToDate also needs the .ascx.cs file to exist, while the
            // .ascx file is not checked.
            int diff = DateTime.Compare(lastWrite, templateLastWrite);           
            bool fileExists = System.IO.File.Exists(csFilePath);
            bool upToDate = fileExists && diff>0;

            if (!upToDate )
            {
                string csControlCode;
                string ascxCode;

                // Both texts are built before anything is written, so a failure in either leaves
                // files from an earlier run untouched; the first wrap keeps only the message, the
                // second also keeps the inner exception.
                try
                {
                    csControlCode = CreateCsFileContent(caseType);
                }
                catch (Exception exc)
                {
                    throw new GardabexException("Problems generating control file. Message:" + exc.Message);
                }
                try
                {
                    ascxCode = CreateAscxFileContent(caseType);
                }
                catch (Exception e)
                {
                    throw new GardabexCodeGenerationException("Problems generating control. Error: " + e.Message, e);
                }
                

                // Both files use Encoding.Default and overwrite any existing file of the same
                // name.
                StringToFile(csControlCode, csFilePath, Encoding.Default);
                //create the ascx
                StringToFile(ascxCode, outputDir + CreateAscxFileName(caseType.Name, caseType.VersionNumber), Encoding.Default);

                //save time stamp
                SetLastWriteTime("default");
            }

        }

        private string CreateCsFileContent(DsCaseType.CaseTypesRow caseType)
        {
            string csFileContent;
            string csTemplate = NormalizePath(CsTemplatePath);

            csFileContent = FileToString(csTemplate);

            // string.Replace changes every occurrence and silently leaves the text alone when a
            // placeholder is absent, so a template may omit any of them; the class name matches
            // the Inherits value in CreateAscxHeader.
            csFileContent = csFileContent.Replace("<#=CsClassName#>", CreateAscxClassName(caseType.Name, caseType.VersionNumber));
            csFileContent = csFileContent.Replace("<#=DataBindings#>", CreateDataBindings(caseType));
            csFileContent = csFileContent.Replace("<#=ExtensionDataClassName#>", DatatypeEngine.CreateDatatypeClassName(caseType));
            csFileContent = csFileContent.Replace("<#=LoadExtensionDataObject#>", CreateLoadExtensionObject(caseType));
            csFileContent = csFileContent.Replace("<#=LoadExtensionDataControls#>", CreateLoadExtensionControls(caseType));
            csFileContent = csFileContent.Replace("<#=SetUIProperties#>", CreateSetUIProperties(caseType));
            return csFileContent;
        }

        private string CreateAscxFileContent(DsCaseType.CaseTypesRow caseType)
        {

            string ascxTemplate = NormalizePath(AscxTemplatePath);
            string ascxFile = FileToString(ascxTemplate);

            // Ungrouped fields are expanded first. IndexOf finds the first CustomControls region,
            // so the ungrouped region must come before the Groups region; otherwise the region
            // inside Groups would be filled with ungrouped fields and the groups would get no
            // field region of their own.
            ascxFile = ProcessCustomControlsRegion(ascxFile, caseType.GetCaseTypeFieldsRows());
            ascxFile = ProcessCustomGroupsRegion(ascxFile, caseType.GetCaseTypeGroupsRows());            

            //set up the beginning of the file
            ascxFile = CreateAscxHeader(caseType) + ascxFile;
            return ascxFile;
        }

        private string ProcessCustomControlsRegion(string ascxString, DsCaseType.CaseTypeFieldsRow[] customFields)
        {
            // The top-level call renders only fields that belong to no group.
            return ProcessCustomControlsRegion(ascxString, customFields, false, 0);
        }

        private string ProcessCustomControlsRegion(string ascxString, DsCaseType.CaseTypeFieldsRow[] customFields, bool inGroup, int idGroup)
        {
            string startRegion = "<?ssf region CustomControls?>";
            string endRegion = "<?ssf endregion CustomControls?>";

            //quick test to know if use of design template
            if (!ascxString.Contains("<?ssf"))
            {
                //do nothing we can ignore controls specifications
                return ascxString;
            }
            //having a field definition means having all the markup
            //this are errors
            else if (ascxString.Contains("<?ssf") && !ascxString.Contains(startRegion))
            {
                throw new GardabexCodeGenerationException("This code is expected: " + startRegion);
            }
            //retrieve markup

            //get the index first
            int iStartRegion = ascxString.IndexOf(startRegion);
            //start position of our region
            int sRegion = iStartRegion + startRegion.Length;

            // A missing end marker gives -1 and Substring throws ArgumentOutOfRangeException; the
            // end marker must also follow the start marker.
            int eRegion = ascxString.IndexOf(endRegion);
            // The text between the markers is the per-field pattern, copied once for each matching
            // field.
            string region = ascxString.Substring(sRegion, eRegion - sRegion);

            StringBuilder sb = new StringBuilder();

            foreach (DsCaseType.CaseTypeFieldsRow field in customFields)
            {
                //generating for group so only include those fields that belong to the group
                //generating for non group controls only include those fields that draw in this group
                if ((inGroup && !field.IsIDCaseGroupNull() && field.IDCaseGroup == idGroup)
                    || ((!inGroup) && field.IsIDCaseGroupNull()))
                {
                    // Each matching field fills a fresh copy of the pattern, and its label gets ID
                    // lbl plus the field name and HTML-encoded text. For the pattern
                    // "<tr><td><?ssf label?></td><td><?ssf control?></td></tr>" and two matching
                    // fields, two rows result.
                    string temp = region;
                    string label = "<asp:Label ID=\"lbl" + field.Name + "\" runat=\"server\" Text=\"" + System.Net.WebUtility.HtmlEncode(field.Label) + "\"></asp:Label>";
                    temp = temp.Replace("<?ssf label?>", label);

                    //render the most adequate control
                    string control = CreateControlMarkup(field);

                    temp = temp.Replace("<?ssf control?>", control);

                    sb.Append(temp);
                }
            }

            // With no matching fields the code is empty, so the region and its markers vanish from
            // the output; the markers themselves are never kept.
            string code = sb.ToString();

            //replace the whole region
            string result = ascxString.Substring(0, iStartRegion)
                        + code
                        + ascxString.Substring(eRegion + endRegion.Length);

            return result;
        }

        private string ProcessCustomGroupsRegion(string ascxString, DsCaseType.CaseTypeGroupsRow[] customGroups)
        {
            //It includes processing the template for rendering 
            //fields for a group in particular
            string startRegion = "<?ssf region Groups?>";
            string endRegion = "<?ssf endregion Groups?>";

            //quick test to know if use of design template
            if (!ascxString.Contains("<?ssf"))
            {
                //do nothing we can ignore controls specifications
                return ascxString;
            }
            //having a field definition means having all the markup
            //this are errors
            else if (ascxString.Contains("<?ssf") && !ascxString.Contains(startRegion))
            {
                throw new GardabexCodeGenerationException("This code is expected: " + startRegion);
            }

            //retrieve markup
            //get the index first
            int iStartRegion = ascxString.IndexOf(startRegion);
            //start position of our region
            int sRegion = iStartRegion + startRegion.Length;

            int eRegion = ascxString.IndexOf(endRegion);
            string region = ascxString.Substring(sRegion, eRegion - sRegion);

            StringBuilder sb = new StringBuilder();

            // Each group gets its own copy of the region pattern, with the group markers replaced
            // first and then the inner CustomControls region filled with that group's fields.
            foreach (DsCaseType.CaseTypeGroupsRow group in customGroups)
            {
                string temp = region;
                //well process the label i choose to do it in different ways
                //since i am not sure which one is the definitive
                string label = group.Label;
                // The bracketed form is replaced before the bare form. In the other order, the
                // bare replacement would leave the surrounding '<' and '>' in the output. The bare
                // form can sit inside attribute values.
                temp = temp.Replace("<?ssf grp.label?>", label);
                temp = temp.Replace("?ssf grp.label?", label);

                //set the id of the control
                string ssfGrpId = group.IDCaseGroup.ToString();
                // The generated code-behind refers to panels named pnlGrp plus this id, so group
                // 12 needs a panel with ID pnlGrp12, which a template writes as pnlGrp?ssf
                // grp.id?.
                temp = temp.Replace("<?ssf grp.id?>", ssfGrpId);
                temp = temp.Replace("?ssf grp.id?", ssfGrpId);

                //process tooltip
                string tooltip = "";
                // A null or whitespace-only tooltip becomes an empty string, so the tooltip
                // markers still disappear from the output.
                if (!group.IsTooltipNull() && group.Tooltip.Trim().Length > 0)
                {
                    tooltip = group.Tooltip;
                }
                temp = temp.Replace("<?ssf grp.tooltip?>", tooltip);
                temp = temp.Replace("?ssf grp.tooltip?", tooltip);

                //render controls within this group

                //pass---renders only group controls
                temp = ProcessCustomControlsRegion(temp, group.GetCaseTypeFieldsRows(), true, group.IDCaseGroup);

                //append result
                sb.Append(temp);
            }

            // Groups appear in the order of customGroups; with no groups the whole Groups region
            // is removed.
            string code = sb.ToString();

            //replace the whole region
            string result = ascxString.Substring(0, iStartRegion)
                        + code
                        + ascxString.Substring(eRegion + endRegion.Length);

            return result;
        }

        #region CS file creation

        /// <summary>
        /// Emits statements that apply each field's Visible, ReadOnly and Required expressions,
        /// then each group's Visible and ReadOnly ones. The expressions are C# text inserted
        /// verbatim, so they are compiled with the code-behind and must be valid there. Each sits
        /// in its own try block that rethrows as GardabexExpressionEvaluationException naming the
        /// field or group.
        /// </summary>
        private string CreateSetUIProperties(DsCaseType.CaseTypesRow caseType)
        {
            StringBuilder sb = new StringBuilder();

            foreach (DsCaseType.CaseTypeFieldsRow field in caseType.GetCaseTypeFieldsRows())
            {
                int controlType = field.NETControlType;
                string control = "";
                //retrieve the control base name
                if (controlType == (int)Gardabex.Datatypes.Constants.NetControlType.MultiLineTextbox
                    || controlType == (int)Gardabex.Datatypes.Constants.NetControlType.TextBox)
                {
                    control = "txt" + field.Name;
                }
                else if (controlType == (int)Gardabex.Datatypes.Constants.NetControlType.DropDownList)
                {
                    control = "cmb" + field.Name;
                }
                else
                {
                    // Radio lists, check box lists, calendars and any other type throw here, so a
                    // case type with such a field fails code-behind generation.
                    throw new GardabexCodeGenerationException("CreateSetUIProperties This control type is not supported yet");
                }

                //VISIBLE
                if (!field.IsVisibleNull() && field.Visible.Length > 0)
                {
                    sb.AppendLine("\t\ttry {");
                    // For a field Amount with Visible "IsAdmin", this emits
                    // txtAmount.Visible=IsAdmin; inside the try block.
                    sb.AppendLine("\t\t\t" + control + ".Visible=" + field.Visible + ";");
                    string exceptionId = "xVisible" + field.Name;
                    sb.AppendLine("\t\t} catch (Exception " + exceptionId + ") {");
                    sb.AppendLine("\t\t\tthrow new GardabexExpressionEvaluationException(\"Visible expression evaluation, for field " + field.Name + " failed. Error:\"+" + exceptionId + ".Message," + exceptionId + ");");
                    sb.AppendLine("\t\t}");
                }

                //READ ONLY
                if (!field.IsReadOnlyNull() && field.ReadOnly.Length > 0)
                {
                    sb.AppendLine("\t\ttry {");
                    if (controlType == (int)Gardabex.Datatypes.Constants.NetControlType.MultiLineTextbox
                        || controlType == (int)Gardabex.Datatypes.Constants.NetControlType.TextBox)
                    {
                        sb.AppendLine("\t\t\t" + control + ".ReadOnly=" + field.ReadOnly + ";");
                    }
                    else if (controlType == (int)Gardabex.Datatypes.Constants.NetControlType.DropDownList)
                    {
                        // A drop-down list has no ReadOnly property, so the expression is negated
                        // and assigned to Enabled.
                        sb.AppendLine("\t\t\t" + control + ".Enabled= !(" + field.ReadOnly + ");");
                    }

                    string exceptionId = "xReadOnly" + field.Name;
                    sb.AppendLine("\t\t} catch (Exception " + exceptionId + ") {");
                    sb.AppendLine("\t\t\tthrow new GardabexExpressionEvaluationException(\"Read Only expression evaluation, for field " + field.Name + " failed. Error:\"+" + exceptionId + ".Message," + exceptionId + ");");
                    sb.AppendLine("\t\t}");
                }

                //REQUIRED
                if (!field.IsRequiredNull() && field.Required.Length > 0)
                {
                    sb.AppendLine("\t\ttry {");
                    if (controlType == (int)Gardabex.Datatypes.Constants.NetControlType.MultiLineTextbox
                        || controlType == (int)Gardabex.Datatypes.Constants.NetControlType.TextBox)
                    {
                        // Only text boxes get the assignment, which toggles the validator that
                        // CreateControlMarkup names txt plus field name plus Validator; for a
                        // drop-down list the emitted try block is left empty.
                        sb.AppendLine("\t\t\t" + control + "Validator.Enabled=" + field.Required + ";");
                    }

                    string exceptionId = "xRequired" + field.Name;
                    sb.AppendLine("\t\t} catch (Exception " + exceptionId + ") {");
                    sb.AppendLine("\t\t\tthrow new GardabexExpressionEvaluationException(\"Required expression evaluation, for field " + field.Name + " failed. Error:\"+" + exceptionId + ".Message," + exceptionId + ");");
                    sb.AppendLine("\t\t}");
                }
            }

            //set groups visibility condition
            foreach (DsCaseType.CaseTypeGroupsRow group in caseType.GetCaseTypeGroupsRows())
            {
                // Built from the same IDCaseGroup that the Groups region inserts for grp.id, so it
                // names the panel the template gives this group.
                string controlId = "pnlGrp" + group.IDCaseGroup;
                if (!group.IsVisibleNull() && group.Visible.Length > 0)
                {
                    sb.AppendLine("\t\ttry {");
                    sb.AppendLine("\t\t\t" + controlId + ".Visible=" + group.Visible + ";");
                    string exceptionId = "xVisible" + group.Name;
                    sb.AppendLine("\t\t} catch (Exception " + exceptionId + ") {");
                    sb.AppendLine("\t\t\tthrow new GardabexExpressionEvaluationException(\"Visible expression evaluation, for group " + group.Name + " failed. Error:\"+" + exceptionId + ".Message," + exceptionId + ");");
                    sb.AppendLine("\t\t}");
                    sb.AppendLine("");

                }
                if (!group.IsReadOnlyNull() && group.ReadOnly.Length > 0)
                {
                    sb.AppendLine("\t\ttry {");
                    // Read-only for a group is expressed by disabling its panel, which disables
                    // the controls inside it.
                    sb.AppendLine("\t\t\t" + controlId + ".Enabled = !(" + group.ReadOnly + ");");
                    string exceptionId = "xReadOnly" + group.Name;
                    sb.AppendLine("\t\t} catch (Exception " + exceptionId + ") {");
                    sb.AppendLine("\t\t\tthrow new GardabexExpressionEvaluationException(\"Read Only expression evaluation, for group " + group.Name + " failed. Error:\"+" + exceptionId + ".Message," + exceptionId + ");");
                    sb.AppendLine("\t\t}");

                }
            }



            return sb.ToString();
        }

        /// <summary>
        /// Emits code that fills list controls from their enumerations and gives empty text boxes a
        /// default. The emitted lines use variables named type and adm without declaring them, so
        /// the code-behind template must declare both, with adm offering
        /// ListEnumerationValues(CaseFieldType).
        /// </summary>
        private string CreateDataBindings(DsCaseType.CaseTypesRow caseType)
        {


            StringBuilder sb = new StringBuilder();

            foreach (DsCaseType.CaseTypeFieldsRow field in caseType.GetCaseTypeFieldsRows())
            {
                int controlType = field.NETControlType;
                //apply for multi options selector only
                if (controlType == (int)Gardabex.Datatypes.Constants.NetControlType.DropDownList
                    || controlType == (int)Gardabex.Datatypes.Constants.NetControlType.RadioButtonList
                    || controlType == (int)Gardabex.Datatypes.Constants.NetControlType.CheckboxList)
                {

                    sb.AppendLine("\t\t#region " + field.Name);
                    sb.AppendLine("\t\t//control " + field.Name);

                    sb.AppendLine("\t\ttype = new CaseFieldType();");
                    sb.AppendLine("\t\ttype.Name =\"" + field.Name + "\";");
                    sb.AppendLine("\t\ttype.NetType =\"" + field.NETType + "\";");
                    // IDCustomEnumeration is written as an integer literal and IsCustomEnumeration
                    // is forced to true, so at run time the CaseFieldType overload of
                    // ListEnumerationValues reloads the enumeration by this id.
                    sb.AppendLine("\t\ttype.CustomEnumerationId=" + field.IDCustomEnumeration + ";");

                    sb.AppendLine("\t\ttype.IsCustomEnumeration = true;");
                    sb.AppendLine();

                    // The binding statements come from CreateControlBindCode, whose ID prefixes
                    // must match those in CreateControlMarkup.
                    sb.Append(CreateControlBindCode(field));
                    sb.AppendLine();

                    sb.AppendLine("\t\t#endregion");

                }
                //text controls get their default value
                else if (controlType == (int)Gardabex.Datatypes.Constants.NetControlType.TextBox
                    || controlType == (int)Gardabex.Datatypes.Constants.NetControlType.MultiLineTextbox)
                {
                    if (!field.IsDefaultValueNull() && field.DefaultValue.Length > 0)
                    {
                        sb.AppendLine("\t\t#region default value " + field.Name);
                        // The default is applied only when the box's text is null or empty, so
                        // existing text is kept.
                        sb.AppendLine("\t\tif(txt" + field.Name + ".Text == null ||txt" + field.Name + ".Text.Length== 0){");
                        // DefaultValue is pasted as a C# expression, so a literal needs its own
                        // quotes: a DefaultValue of "N/A", quotes included, emits txtX.Text="N/A";
                        // for a field X.
                        sb.AppendLine("\t\t\ttxt" + field.Name + ".Text=" + field.DefaultValue + ";");
                        sb.AppendLine("\t\t}");
                        sb.AppendLine("\t\t#endregion");
                    }
                }
            }

            return sb.ToString();
        }

        private string CreateLoadExtensionObject(DsCaseType.CaseTypesRow caseType)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("\t\t//load extension data properties");
            foreach (DsCaseType.CaseTypeFieldsRow field in caseType.GetCaseTypeFieldsRows())
            {
                // When SetProperCastToControl wraps the read in a parse call, the result differs
                // from the raw text, which selects the strict catch. For an Int32 text box field
                // Age, this emits obj.Age=int.Parse(txtAge.Text); and a failure rethrows only when
                // txtAge.Text is not empty.
                string controlValue = GetControlValueStatement(field);
                string text = controlValue;
                controlValue = SetProperCastToControl(field, controlValue);
                //a value that does not parse is refused, an empty one keeps the property as it is
                string catchCode = controlValue == text ? "\t\t} catch {}"
                    : "\t\t} catch (Exception x" + field.Name + ") { if (" + text + ".Length > 0) throw new GardabexException(\"Value of field " + field.Name + " is not valid. Error:\"+x" + field.Name + ".Message,x" + field.Name + "); }";
                //two option here:
                //a) property in object is group-less
                if (field.IsIDCaseGroupNull())
                {
                    sb.AppendLine("\t\ttry {");
                    // An ungrouped field maps to a direct property of obj.
                    sb.AppendLine("\t\t\tobj." + field.Name + "=" + controlValue + ";");
                    sb.AppendLine(catchCode);
                }
                //datatype definition is grouped
                else
                {
                    //b) there can be only one level of nesting
                    string parentName = field.CaseTypeGroupsRowParent.Name;
                    sb.AppendLine("\t\ttry {");
                    // A grouped field maps to a property of a nested object named after its group,
                    // as obj.GroupName.FieldName, with the group row reached through
                    // CaseTypeGroupsRowParent.
                    sb.AppendLine("\t\t\tobj." + parentName + "." + field.Name + "=" + controlValue + ";");
                    sb.AppendLine(catchCode);
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Emits the reverse of CreateLoadExtensionObject: each control is set from obj, and every
        /// failure, such as a null nested object, is swallowed so one field cannot stop the others.
        /// </summary>
        private string CreateLoadExtensionControls(DsCaseType.CaseTypesRow caseType)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\t\t//load extension data properties");
            foreach (DsCaseType.CaseTypeFieldsRow field in caseType.GetCaseTypeFieldsRows())
            {
                string controlValue = GetControlValueStatement(field);
                // Calendars take the DateTime as is. Other DateTime fields are shown as dd/MM/yyyy
                // in invariant culture, which the d/M/yyyy parse in SetProperCastToControl reads
                // back because d and M also accept two digits. All other fields use ToString().
                string dtFormat = field.NETControlType == (int)Constants.NetControlType.CalendarControl ? ";"
                    : field.NETType.Equals("System.DateTime") ? ".ToString(\"dd/MM/yyyy\", System.Globalization.CultureInfo.InvariantCulture);" : ".ToString();";
                if (field.IsIDCaseGroupNull())
                {
                    sb.AppendLine("\t\ttry {");
                    sb.AppendLine("\t\t\t" + controlValue + "= obj." + field.Name + dtFormat);
                    sb.AppendLine("\t\t} catch {}");
                }
                else
                {
                    string parentName = field.CaseTypeGroupsRowParent.Name;
                    sb.AppendLine("\t\ttry {");
                    sb.AppendLine("\t\t\t" + controlValue + "= obj." + parentName + "." + field.Name + dtFormat);
                    sb.AppendLine("\t\t} catch {}");
                }
            }
            return sb.ToString();
        }

        private string SetProperCastToControl(DsCaseType.CaseTypeFieldsRow field, string controlValue)
        {
            // Only single-line TextBox fields of Int32, Double or DateTime get a parse call; any
            // other type or control returns the read unchanged, which CreateLoadExtensionObject
            // takes to need no validation. The int and double parses use the current culture.
            switch (field.NETType)
            {
                case "System.Int32":
                    if (field.NETControlType == (int)Constants.NetControlType.TextBox)
                        return "int.Parse(" + controlValue + ")";
                    break;
                case "System.Double":
                    if (field.NETControlType == (int)Constants.NetControlType.TextBox)
                        return "double.Parse(" + controlValue + ")";
                    break;
                case "System.DateTime":
                    if (field.NETControlType == (int)Constants.NetControlType.TextBox)
                        return "DateTime.ParseExact(" + controlValue + ", \"d/M/yyyy\", System.Globalization.CultureInfo.InvariantCulture)";
                    break;

            }
            return controlValue;
        }

        #endregion


        //names
        private string CreateCsFileName(DsCaseType.CaseTypesRow caseType)
        {
            // Shares the class-name base with CreateAscxFileName, so the written code-behind
            // matches the CodeFile attribute in CreateAscxHeader.
            return CreateAscxClassName(caseType.Name, caseType.VersionNumber) + ".ascx.cs";
        }

        public string CreateAscxFileName(string name, int version)
        {
            return CreateAscxClassName(name, version) + ".ascx";
        }

        public string CreateAscxClassName(string name, int version)
        {
            // Characters that would break a class name are replaced in this order, and the version
            // is appended. "Claim v1.2: A-B" with version 4 gives Claim_v1dot2tp_AdashB_4;
            // characters not listed pass through unchanged.
            string className = name.Replace(" ", "_");
            className = className.Replace(":", "tp");
            className = className.Replace("-", "dash");
            className = className.Replace(".", "dot");
            className = className.Replace(",", "comma");
            className = className.Replace(";", "dotc");
            className = className + "_" + version;

            return className;
        }

        #region ASCX file creation

        private string CreateAscxHeader(DsCaseType.CaseTypesRow caseType)
        {
            // CodeFile and Inherits use the same derived names as the written files, so a renamed
            // case type or new version yields new file and class names.
            string result = "<%@ Control Language=\"C#\" AutoEventWireup=\"true\" CodeFile=\""
                                            + CreateCsFileName(caseType)
                                           + "\"  Inherits=\""
                                            + CreateAscxClassName(caseType.Name, caseType.VersionNumber) + "\" %>";
            return result;
        }

        private string CreateControlBindCode(DsCaseType.CaseTypeFieldsRow field)
        {
            StringBuilder sb = new StringBuilder();

            int controlType = field.NETControlType;
            // List controls are bound with DataValueField "Value" and DataTextField "Label", so
            // every enumeration table, whether from a web service, SQL or XML, needs columns with
            // those names; other control types produce no code.
            switch (controlType)
            {
                case (int)Gardabex.Datatypes.Constants.NetControlType.CheckboxList:
                    sb.AppendLine("\t\t\tDataTable dt" + field.Name + " = adm.ListEnumerationValues(type);");
                    sb.AppendLine("\t\t\tchk" + field.Name + ".DataValueField = \"Value\";");
                    sb.AppendLine("\t\t\tchk" + field.Name + ".DataTextField = \"Label\";");
                    sb.AppendLine("\t\t\tchk" + field.Name + ".DataSource = dt" + field.Name + ";");
                    sb.AppendLine("\t\t\tchk" + field.Name + ".DataBind();");
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.DropDownList:
                    sb.AppendLine("\t\t\tDataTable dt" + field.Name + " = adm.ListEnumerationValues(type);");
                    sb.AppendLine("\t\t\tcmb" + field.Name + ".DataValueField = \"Value\";");
                    sb.AppendLine("\t\t\tcmb" + field.Name + ".DataTextField = \"Label\";");
                    sb.AppendLine("\t\t\tcmb" + field.Name + ".DataSource = dt" + field.Name + ";");
                    sb.AppendLine("\t\t\tcmb" + field.Name + ".DataBind();");
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.RadioButtonList:
                    sb.AppendLine("\t\t\tDataTable dt" + field.Name + " = adm.ListEnumerationValues(type);");
                    sb.AppendLine("\t\t\trbt" + field.Name + ".DataValueField = \"Value\";");
                    sb.AppendLine("\t\t\trbt" + field.Name + ".DataTextField = \"Label\";");
                    sb.AppendLine("\t\t\trbt" + field.Name + ".DataSource = dt" + field.Name + ";");
                    sb.AppendLine("\t\t\trbt" + field.Name + ".DataBind();");
                    break;
            }

            return sb.ToString();
        }

        private string CreateControlMarkup(DsCaseType.CaseTypeFieldsRow field)
        {
            string control = "";

            int controlType = field.NETControlType;
            // Built for every field but appended only for text boxes; its ID is the one
            // CreateSetUIProperties enables or disables.
            string strValidator = " <asp:RequiredFieldValidator ID=\"txt" + field.Name + "Validator\" runat=\"server\" ControlToValidate=\"txt" + field.Name + "\"  ErrorMessage=\"" + field.Name + " is required\" Display=\"Dynamic\"></asp:RequiredFieldValidator>";
            switch (controlType)
            {
                case (int)Gardabex.Datatypes.Constants.NetControlType.MultiLineTextbox:
                    control = "<asp:TextBox ID=\"txt" + field.Name + "\" runat=\"server\" TextMode=\"MultiLine\" Width=\"100%\" " + CommonProperties(field) + "></asp:TextBox>";
                    control += strValidator;
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.RadioButtonList:
                    control = "<asp:RadioButtonList ID=\"rbt" + field.Name + "\" runat=\"server\"" + CommonProperties(field) + "></asp:RadioButtonList>";
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.CheckboxList:
                    control = "<asp:CheckBoxList ID=\"chk" + field.Name + "\" runat=\"server\"" + CommonProperties(field) + "></asp:CheckBoxList>";
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.DropDownList:
                    control = "<asp:DropDownList ID=\"cmb" + field.Name + "\" runat=\"server\"" + CommonProperties(field) + "></asp:DropDownList>";
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.CalendarControl:
                    control = "<asp:Calendar ID=\"cnr" + field.Name + "\" runat=\"server\"" + CommonProperties(field) + "></asp:Calendar>";
                    break;
                // TextBox and any unrecognised control type render as a single-line text box,
                // matching the txt fallback in GetControlValueStatement.
                default:
                    control = "<asp:TextBox ID=\"txt" + field.Name + "\" runat=\"server\" " + CommonProperties(field) + "></asp:TextBox>";
                    control += strValidator;
                    break;
            }

            return control;
        }

        private string GetControlValueStatement(DsCaseType.CaseTypeFieldsRow field)
        {
            string result = "";
            int controlType = field.NETControlType;
            // The returned text is a C# expression that reads the control, and its prefixes must
            // match the IDs from CreateControlMarkup; for a CheckBoxList, SelectedValue gives the
            // value of its first selected item.
            switch (controlType)
            {
                case (int)Gardabex.Datatypes.Constants.NetControlType.RadioButtonList:
                    result = "rbt" + field.Name + ".SelectedValue";
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.CheckboxList:
                    result = "chk" + field.Name + ".SelectedValue";
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.DropDownList:
                    result = "cmb" + field.Name + ".SelectedValue";
                    break;
                case (int)Gardabex.Datatypes.Constants.NetControlType.CalendarControl:
                    result = "cnr" + field.Name + ".SelectedDate";
                    break;
                default:
                    result = "txt" + field.Name + ".Text";
                    break;
            }
            return result;
        }

        private string CommonProperties(DsCaseType.CaseTypeFieldsRow field)
        {
            string cm = "";
            if (!field.IsTooltipNull() && field.Tooltip.Length > 0)
            {
                // The surrounding spaces let the result follow runat directly; the tooltip text is
                // inserted as is.
                cm = " Tooltip=\"" + field.Tooltip + "\" ";
            }
            return cm;
        }

        #endregion

        #region last write

        private void SetLastWriteTime(string name)
        {
        }

        private DateTime GetLastWriteTime(string name)
        {
            return new DateTime();
        }

        #endregion

        #region Path Utils

        private string FileToString(string filePath)
        {

            string strFileText;
            // StreamReader opened on a path reads as UTF-8 unless a byte order mark says
            // otherwise.
            StreamReader reader = new StreamReader(filePath);

            strFileText = reader.ReadToEnd();
            reader.Close();

            return strFileText;
        }

        public void StringToFile(string inputString,
                                    string filepath,
                                    Encoding loEncoding)
        {
            // Open file and replace contents by passing in
            // false for constructor's second parameter (default is false
            // for constructor as well).
            StreamWriter writer = new StreamWriter(filepath, false, loEncoding);
            writer.Write(inputString);
            writer.Close();
        }

        /// <summary>
        /// With BasePath "/srv/app", "~/templates/a.ascx" becomes "/srv/app/templates/a.ascx";
        /// paths without a leading '~' come back unchanged.
        /// </summary>
        private string NormalizePath(string path)
        {
            //remove app relative directory indicator
            if (path.StartsWith("~"))
                return BasePath + path.Substring(1);
            return path;
        }

        #endregion
    }
}
