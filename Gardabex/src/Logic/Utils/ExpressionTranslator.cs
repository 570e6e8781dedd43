/*
 * Converts field expressions between two notations: a bracketed form with tokens [STATUS], [CASE],
 * [CASE].[X], [profile].Name, [NOW] and [TODAY], and C# written against currentCase, customData,
 * GetProperty and DateTime. GenerateValidatorSourceCode fills a validator template with four
 * expressions translated to C# plus the case type's data class from DatatypeEngine, and
 * CompileCode compiles such source in memory and returns only the compiler messages. Translation
 * is plain text search and replace, so it also rewrites matching text inside string literals.
 */
using System;
using System.CodeDom.Compiler;
using Gardabex.Datatypes;
using Gardabex.Exceptions;

namespace Gardabex.Logic
{
    namespace Utils
    {
        public class ExpressionTranslator
        {

            public static string CSharpToSExpr(string csharpExpr)
            {
                string sExpr = csharpExpr;
                // currentCase.CaseStatus must be replaced before currentCase, or it would become
                // [CASE].CaseStatus. These replacements are case-sensitive, while the GetProperty
                // search below ignores case.
                sExpr = sExpr.Replace("currentCase.CaseStatus", "[STATUS]");
                sExpr = sExpr.Replace("currentCase", "[CASE]");
                sExpr = sExpr.Replace("customData", "[CASE].[X]");
                int indexOfGetProperty = sExpr.IndexOf("GetProperty(", StringComparison.OrdinalIgnoreCase);                
                while (indexOfGetProperty >= 0)
                {
                    string firstPart = sExpr.Substring(0,indexOfGetProperty);
                    string propertyString = sExpr.Substring(indexOfGetProperty);
                    string[] propertyStringParts = propertyString.Split('"');
                    string propertyName = propertyStringParts[1];                    
                    // The name is the text between the first pair of double quotes; the skip
                    // covers GetProperty(, the name and 3 more characters for the two quotes and
                    // the closing parenthesis, so it assumes the exact form GetProperty("Name")
                    // with no spaces. Example: GetProperty("Age") > 5 gives name Age, rest " > 5"
                    // and result [profile].Age > 5.
                    string lastPart = sExpr.Substring(indexOfGetProperty + "GetProperty(".Length + propertyName.Length + 3);
                    sExpr = firstPart + "[profile]." + propertyName + lastPart;
                    indexOfGetProperty = sExpr.IndexOf("GetProperty(", StringComparison.OrdinalIgnoreCase);
                }

                // DateTime.Now becomes [NOW], but SExprToCSharp maps [NOW] to
                // DateTime.Now.ToString(), so a round trip does not return the same text.
                sExpr = sExpr.Replace("DateTime.Now", "[NOW]");
                sExpr = sExpr.Replace("DateTime.Today", "[TODAY]");                
                return sExpr;
            }

            public static string SExprToCSharp(string sExpr)
            {
                string csharpExpr = sExpr;

                // Tokens match ignoring case. [case].[x] must be handled before [case], or it
                // would become currentCase.[x] instead of customData.
                if (csharpExpr.IndexOf("[status]", StringComparison.OrdinalIgnoreCase) >= 0)
                    csharpExpr = ReplaceIgnoreCase(csharpExpr,"[status]", "currentCase.CaseStatus");
                if (csharpExpr.IndexOf("[case].[x]", StringComparison.OrdinalIgnoreCase) >= 0)
                    csharpExpr = ReplaceIgnoreCase(csharpExpr, "[case].[x]", "customData");
                if (csharpExpr.IndexOf("[case]", StringComparison.OrdinalIgnoreCase) >= 0)
                    csharpExpr = ReplaceIgnoreCase(csharpExpr, "[case]", "currentCase");
                if (csharpExpr.IndexOf("[profile]", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    int indexOfProfile = csharpExpr.IndexOf("[profile]", StringComparison.OrdinalIgnoreCase);
                    while(indexOfProfile >= 0)
                    {
                        // Example: [profile].Age > 18 gives name Age and the result
                        // GetProperty("Age") > 18. Each pass searches again from the start, and
                        // the loop ends because the inserted text contains no [profile].
                        string propertyName = GetPropertyName(indexOfProfile, csharpExpr);
                        string firstPart = csharpExpr.Substring(0, indexOfProfile);
                        string lastPart = csharpExpr.Substring(indexOfProfile + "[profile].".Length + propertyName.Length);
                        csharpExpr = firstPart + "GetProperty(\"" + propertyName + "\")" + lastPart;
                        indexOfProfile = csharpExpr.IndexOf("[profile]", StringComparison.OrdinalIgnoreCase);
                    }
                }
                // Date tokens are turned into strings through ToString(), so the C# expression
                // gets string values, not DateTime values.
                if (csharpExpr.IndexOf("[now]", StringComparison.OrdinalIgnoreCase) >= 0)
                    csharpExpr = ReplaceIgnoreCase(csharpExpr, "[now]", "DateTime.Now.ToString()");
                if (csharpExpr.IndexOf("[today]", StringComparison.OrdinalIgnoreCase) >= 0)
                    csharpExpr = ReplaceIgnoreCase(csharpExpr, "[today]", "DateTime.Today.ToString()");
                return csharpExpr;
            }

            public static string ReplaceIgnoreCase(string text, string oldString, string newString)
            {
                string result = text;
                int index = result.IndexOf(oldString, StringComparison.OrdinalIgnoreCase);
                // Each pass searches from the start of the updated text, so newString must not
                // contain oldString, ignoring case, or the loop never ends; the calls in this
                // class meet that rule.
                while (index >= 0)
                {
                    string firstPart = result.Substring(0, index);
                    string lastPart = result.Substring(index + oldString.Length);
                    result = firstPart + newString + lastPart;
                    index = result.IndexOf(oldString, StringComparison.OrdinalIgnoreCase);
                }
                return result;
            }

            public static string GetPropertyName(int indexOfProfile, string text)
            {
                string profileString = "[profile].";
                string propertyWithRestOfString = text.Substring(indexOfProfile + profileString.Length);

                // The name ends at the first space, dot, plus, minus or semicolon, so
                // [profile].Age+1 yields Age. The index must point at [profile] followed by a dot,
                // since the dot is counted in the skipped length.
                char[] delimiters = new char[] { ' ', '.', '+', '-', ';' };
                string[] propertyWithRestOfStringParts = propertyWithRestOfString.Split(delimiters);

                return propertyWithRestOfStringParts[0];
            }

            public static string GenerateValidatorSourceCode(
                string visibleExpr,
                string requiredExpr,
                string readOnlyExpr,
                string defaultExpr,
                DsCaseType.CaseTypesRow caseType,
                string datatypeTemplatePath,
                string gardabexExpressionValidatorTemplate)
            {                
                try
                {
                    string expressionValidatorCode = FileToString(gardabexExpressionValidatorTemplate);
                    expressionValidatorCode = expressionValidatorCode.Replace("<#=ExtensionDataClassName#>", Utils.DatatypeEngine.CreateDatatypeClassName(caseType));
                    // Passing false asks for the class without using statements, so it can sit
                    // inside the validator template.
                    expressionValidatorCode = expressionValidatorCode.Replace("<#=ExtensionDataClass#>", Utils.DatatypeEngine.CreateDatatypeSourceCode(caseType,datatypeTemplatePath, false));
                    expressionValidatorCode = expressionValidatorCode.Replace("<#=VisibleExpression#>", ExpressionTranslator.SExprToCSharp(visibleExpr));
                    expressionValidatorCode = expressionValidatorCode.Replace("<#=RequiredExpression#>", ExpressionTranslator.SExprToCSharp(requiredExpr));
                    expressionValidatorCode = expressionValidatorCode.Replace("<#=ReadOnlyExpression#>", ExpressionTranslator.SExprToCSharp(readOnlyExpr));
                    expressionValidatorCode = expressionValidatorCode.Replace("<#=DefaultExpression#>", ExpressionTranslator.SExprToCSharp(defaultExpr));

                    return expressionValidatorCode;
                }
                catch (Exception ex)
                {
                    // Failures reading the template or translating are reported with the message
                    // only.
                    throw new GardabexException("Problems generating ExpressionValidator temp class file. Message:" + ex.Message);
                }
            }
            public static CompilerErrorCollection CompileCode(string sourcecode, string libDir)
            {
                Microsoft.CSharp.CSharpCodeProvider cscp = new Microsoft.CSharp.CSharpCodeProvider();
                ICodeCompiler icc = cscp.CreateCompiler();
                CompilerParameters compilerParams = new CompilerParameters();
                compilerParams.ReferencedAssemblies.Add("System.dll");
                compilerParams.ReferencedAssemblies.Add("System.Data.dll");
                compilerParams.ReferencedAssemblies.Add("System.Xml.dll");
                compilerParams.ReferencedAssemblies.Add("System.Web.dll");
                compilerParams.ReferencedAssemblies.Add("mscorlib.dll");
                compilerParams.ReferencedAssemblies.Add("Gardabex.Exceptions.dll");
                compilerParams.ReferencedAssemblies.Add("Gardabex.Datatypes.dll");
                compilerParams.WarningLevel = 3;
                // /lib adds libDir to the assembly search path so Gardabex.Exceptions.dll and
                // Gardabex.Datatypes.dll can be resolved; the output is a library built in memory.
                compilerParams.CompilerOptions = "/target:library /optimize /lib:\"" + libDir + "\"";
                compilerParams.GenerateExecutable = false;
                compilerParams.GenerateInMemory = true;
                compilerParams.TreatWarningsAsErrors = false;

                CompilerResults cr = icc.CompileAssemblyFromSource(compilerParams, sourcecode);
                // Only the messages are returned and the built assembly is not kept. Warnings also
                // appear here, marked with IsWarning, because TreatWarningsAsErrors is false, so a
                // non-empty collection does not by itself mean the build failed.
                return cr.Errors;
            }


            #region FileUtils Methods
            public static string FileToString(string filePath)
            {
                string fileString;

                // Reads the whole template as text; StreamReader picks the encoding from a byte
                // order mark and otherwise uses UTF-8.
                System.IO.StreamReader lReader = new System.IO.StreamReader(filePath);
                fileString = lReader.ReadToEnd();
                lReader.Close();

                return fileString;
            }
            #endregion FileUtils Methods
        }
    }
}
