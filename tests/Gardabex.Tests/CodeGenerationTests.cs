/*
 * Checks the code generators by feeding them an in-memory "Road Damage" version 2 case type and
 * inspecting what they produce, both as text and by compiling it. DatatypeEngine,
 * CustomControlsEngine and ExpressionTranslator write their output into a per-test temporary
 * folder, which the constructor creates and Dispose deletes. Templates are read from the Templates
 * folder under the test binary directory. One test compiles the generated code-behind together
 * with the datatype and a declaration of the controls the .ascx names. It then drives SaveControls
 * and LoadControls through reflection under the en-US culture.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.UI.WebControls;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using Gardabex.Logic.Utils;
using Xunit;

namespace Gardabex.Tests
{
    public class CodeGenerationTests : IDisposable
    {
        /// <summary>
        /// Test output directory: templates and the Gardabex assemblies are found here, and
        /// CompileCode is given it as its base.
        /// </summary>
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A GUID-named folder per test instance keeps generated files of different tests apart;
        /// the trailing separator is needed because tests build paths by plain concatenation, as in
        /// dir + "Road_Damage2Data.cs".
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "gbx" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public CodeGenerationTests() { Directory.CreateDirectory(dir); }
        /// <summary>
        /// Recursive delete removes every file the engines wrote.
        /// </summary>
        public void Dispose() { Directory.Delete(dir, true); }

        private static string Template(string name) { return Path.Combine(Bin, "Templates", name); }

        // "Road Damage" v2: a multi-line text and a number outside any group, a drop-down list in group 7.
        private static DsCaseType.CaseTypesRow CaseType(int extraControlType = 0)
        {
            // A fresh dataset on every call, so the optional extra field added below never carries
            // over into another test.
            DsCaseType ds = new DsCaseType();
            ds.CaseTypes.Rows.Add("RD", 2, "Road Damage");
            ds.CaseTypeGroups.Rows.Add(7, "RD", 2, "Location", "Where", "Place of the damage", "currentCase.CaseStatus != \"Solved\"", null);
            // The "true" column is what makes the generated code set
            // txtNotesValidator.Enabled=true.
            ds.CaseTypeFields.Rows.Add("RD", 2, "Notes", null, "Notes", "System.String", (int)Constants.NetControlType.MultiLineTextbox, null, null, null, null, "true", null);
            // The default is written as "\"0\"" with its own quotes so it lands in generated code
            // as a string literal, checked later as txtDepth.Text="0"; the Priority condition
            // becomes txtDepth.Visible.
            ds.CaseTypeFields.Rows.Add("RD", 2, "Depth", null, "Depth (cm)", "System.Int32", (int)Constants.NetControlType.TextBox, null, "In cm", "currentCase.Priority == \"High\"", null, null, "\"0\"");
            // Zone belongs to group 7 and uses custom enumeration 3; its condition comes out
            // negated in the code-behind as cmbZone.Enabled= !(customData.Depth > 10).
            ds.CaseTypeFields.Rows.Add("RD", 2, "Zone", 7, "Zone", "System.String", (int)Constants.NetControlType.DropDownList, 3, null, null, "customData.Depth > 10", null, null);
            // Zero means no extra field; otherwise a DateTime field "Since" is added with the
            // given control type, a TextBox for the date test and a CalendarControl for the
            // rejection test.
            if (extraControlType != 0)
                ds.CaseTypeFields.Rows.Add("RD", 2, "Since", null, "Since", "System.DateTime", extraControlType, null, null, null, null, null, null);
            return (DsCaseType.CaseTypesRow)ds.CaseTypes.Rows[0];
        }

        [Fact]
        public void GenerateDatatypeWritesTheClassWithFieldsAndGroupClasses()
        {
            DatatypeEngine engine = new DatatypeEngine();
            engine.SrcOutputPath = dir;
            engine.DatatypeTemplatePath = Template("Datatype.cs.tpl");
            engine.GenerateDatatype(CaseType());

            // The file name is the caption with spaces turned into underscores, followed by the
            // version: "Road Damage" and 2 give Road_Damage2Data.cs.
            string code = File.ReadAllText(dir + "Road_Damage2Data.cs");
            Assert.Contains("public class Road_Damage2Data", code);
            Assert.Contains("public System.Int32 Depth;", code);
            Assert.Contains("public LocationGroup Location= new LocationGroup();", code);
            // Grouped fields go into a nested class named after the group plus "Group", each with
            // an XmlElement attribute carrying the field name.
            Assert.Matches(@"class LocationGroup\s*\{\s*\[XmlElement\(""Zone""\)\]\s*public System.String Zone;", code);
            // Compiling the whole file proves the template output is valid C#.
            Assert.False(ExpressionTranslator.CompileCode(code, Bin).HasErrors);

            // With false the result is only the class itself, with no using directives or
            // namespace; the date test passes true to get a unit it can compile alongside other
            // sources.
            string alone = DatatypeEngine.CreateDatatypeSourceCode(CaseType(), engine.DatatypeTemplatePath, false);
            Assert.StartsWith("[Serializable]", alone);
            Assert.DoesNotContain("using", alone);
            Assert.DoesNotContain("namespace", alone);
            Assert.EndsWith("public LocationGroup() {}\n\t}", alone.TrimEnd());
        }

        private CustomControlsEngine ControlsEngine()
        {
            CustomControlsEngine engine = new CustomControlsEngine();
            // The .ascx template is named as a "~/" path under BasePath, while the code-behind
            // template is a full file path.
            engine.BasePath = Path.Combine(Bin, "Templates");
            engine.OutputDir = dir;
            engine.AscxTemplatePath = "~/CustomControl.ascx.tpl";
            engine.CsTemplatePath = Template("CustomControl.ascx.cs.tpl");
            return engine;
        }

        [Fact]
        public void GenerateCustomUserControlWritesAscxAndCodeFile()
        {
            ControlsEngine().GenerateCustomUserControl(CaseType());

            // Control file names put an underscore before the version: Road_Damage_2.
            string ascx = File.ReadAllText(dir + "Road_Damage_2.ascx");
            Assert.StartsWith("<%@ Control Language=\"C#\" AutoEventWireup=\"true\" CodeFile=\"Road_Damage_2.ascx.cs\"  Inherits=\"Road_Damage_2\" %>", ascx);
            Assert.Contains("<td><asp:Label ID=\"lblNotes\" runat=\"server\" Text=\"Notes\"></asp:Label></td><td><asp:TextBox ID=\"txtNotes\" runat=\"server\" TextMode=\"MultiLine\"", ascx);
            Assert.Contains("<asp:TextBox ID=\"txtDepth\" runat=\"server\"  Tooltip=\"In cm\" ></asp:TextBox> <asp:RequiredFieldValidator ID=\"txtDepthValidator\"", ascx);
            int panel = ascx.IndexOf("<asp:Panel ID=\"pnlGrp7\" runat=\"server\" GroupingText=\"Where\" ToolTip=\"Place of the damage\">");
            // Ungrouped fields come first and the group panel follows them, so the panel starts
            // after txtDepth and before Zone's label.
            Assert.True(panel > ascx.IndexOf("txtDepth") && panel < ascx.IndexOf("lblZone"));
            // Zone's drop-down must sit inside the panel, that is, before its closing tag.
            Assert.True(ascx.IndexOf("<asp:DropDownList ID=\"cmbZone\"") < ascx.IndexOf("</asp:Panel>"));
            Assert.DoesNotContain("ssf", ascx);

            string cs = File.ReadAllText(dir + "Road_Damage_2.ascx.cs");
            Assert.Contains("public partial class Road_Damage_2 : System.Web.UI.UserControl", cs);
            Assert.Contains("public Road_Damage2Data customData", cs);
            // Together these statements cover enumeration binding, defaults, saving, loading, and
            // the visibility, validator and enabled expressions.
            foreach (string statement in new[] {
                "type.CustomEnumerationId=3;", "DataTable dtZone = adm.ListEnumerationValues(type);", "cmbZone.DataBind();",
                "txtDepth.Text=\"0\";", "obj.Depth=int.Parse(txtDepth.Text);", "obj.Location.Zone=cmbZone.SelectedValue;",
                "txtDepth.Text= obj.Depth.ToString();", "cmbZone.SelectedValue= obj.Location.Zone.ToString();",
                "txtDepth.Visible=currentCase.Priority == \"High\";", "txtNotesValidator.Enabled=true;",
                "cmbZone.Enabled= !(customData.Depth > 10);", "pnlGrp7.Visible=currentCase.CaseStatus != \"Solved\";" })
                Assert.Contains(statement, cs);
            // No "<#" marker may remain, showing every template placeholder was replaced.
            Assert.DoesNotContain("<#", cs);
        }

        private static TextBox TextBoxOf(object control, string name)
        {
            // The control fields are non-public instance fields of the compiled class, so they can
            // only be reached by reflection.
            return (TextBox)control.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
        }

        [Fact]
        public void GeneratedControlReadsDatesDayFirstAndRefusesANonNumericNumber()
        {
            DsCaseType.CaseTypesRow caseType = CaseType((int)Constants.NetControlType.TextBox);
            ControlsEngine().GenerateCustomUserControl(caseType);
            // The controls that the .ascx declares, as ASP.NET adds them to the partial class.
            string controls = "using System.Web.UI.WebControls; public partial class Road_Damage_2 { TextBox txtNotes = new TextBox(), txtDepth = new TextBox(), txtSince = new TextBox();"
                + " DropDownList cmbZone = new DropDownList(); RequiredFieldValidator txtNotesValidator, txtDepthValidator; Panel pnlGrp7; }";
            // One in-memory assembly is built from three sources: the code-behind, the datatype
            // compiled with the full-unit option, and the controls declaration; the references
            // cover the framework and Gardabex types that code uses.
            CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", "System.Data.dll", "System.Xml.dll", "System.Web.dll",
                Path.Combine(Bin, "Gardabex.dll"), Path.Combine(Bin, "Gardabex.Datatypes.dll"), Path.Combine(Bin, "Gardabex.Exceptions.dll") });
            parameters.GenerateInMemory = true;
            CompilerResults compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                File.ReadAllText(dir + "Road_Damage_2.ascx.cs"), DatatypeEngine.CreateDatatypeSourceCode(caseType, Template("Datatype.cs.tpl"), true), controls);
            // Joining the error texts makes a failed compile show the compiler's messages.
            Assert.False(compiled.Errors.HasErrors, string.Join("\n", compiled.Errors.Cast<CompilerError>().Select(x => x.ErrorText)));
            object control = compiled.CompiledAssembly.CreateInstance("Road_Damage_2");
            MethodInfo save = control.GetType().GetMethod("SaveControls");

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // en-US reads dates month-first, so getting 14 December back from "14/12/2026" shows
            // the generated code parses dates day-first regardless of culture; the finally block
            // restores the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                TextBoxOf(control, "txtSince").Text = "14/12/2026";
                TextBoxOf(control, "txtDepth").Text = "12";
                // SaveControls returns the datatype object filled from the controls.
                object data = save.Invoke(control, null);
                Assert.Equal(new DateTime(2026, 12, 14), data.GetType().GetField("Since").GetValue(data));
                Assert.Equal(12, data.GetType().GetField("Depth").GetValue(data));
                TextBoxOf(control, "txtSince").Text = "";
                // After the box is cleared, LoadControls writes the date back from the saved data,
                // formatted day-first again.
                control.GetType().GetMethod("LoadControls").Invoke(control, null);
                Assert.Equal("14/12/2026", TextBoxOf(control, "txtSince").Text);

                TextBoxOf(control, "txtDepth").Text = "";
                // An empty number box does not fail: Depth in the returned data is still 12, the
                // value from the previous save.
                Assert.Equal(12, data.GetType().GetField("Depth").GetValue(save.Invoke(control, null)));
                TextBoxOf(control, "txtDepth").Text = "twelve";
                // Text that is not a number is refused; because the call goes through reflection,
                // the GardabexException arrives wrapped in TargetInvocationException, and its
                // message names the field.
                TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() => save.Invoke(control, null));
                Assert.IsType<GardabexException>(refused.InnerException);
                Assert.Contains("Depth", refused.InnerException.Message);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GenerateCustomUserControlRejectsAControlTypeWithoutUIProperties()
        {
            GardabexException e = Assert.Throws<GardabexException>(
                () => ControlsEngine().GenerateCustomUserControl(CaseType((int)Constants.NetControlType.CalendarControl)));
            Assert.Contains("CreateSetUIProperties This control type is not supported yet", e.Message);
            // The error comes before anything is written, so the output folder stays empty.
            Assert.Empty(Directory.GetFiles(dir));
        }

        private static string Validator(string visible)
        {
            // The visibility expression varies per test; the other three S-expressions are fixed
            // and cover profile, case-data and date translation.
            return ExpressionTranslator.GenerateValidatorSourceCode(visible, "[PROFILE].Role == \"Admin\"",
                "[CASE].[X].Location.Zone != [CASE].Village", "[TODAY]", CaseType(), Template("Datatype.cs.tpl"),
                Template("ExpressionValidator.cs.tpl"));
        }

        [Fact]
        public void ValidatorSourceIsFilledFromSExpressionsAndCompiles()
        {
            string code = Validator("[STATUS] == \"Open\" && [CASE].[X].Depth > 2");
            // [STATUS] becomes currentCase.CaseStatus and [CASE].[X] becomes customData.
            Assert.Contains("public bool Visible() { return currentCase.CaseStatus == \"Open\" && customData.Depth > 2; }", code);
            Assert.Contains("return GetProperty(\"Role\") == \"Admin\";", code);
            Assert.Contains("return customData.Location.Zone != currentCase.Village;", code);
            Assert.Contains("return DateTime.Today.ToString();", code);
            // The datatype class and its group class are embedded in the validator source, so
            // customData resolves when it is compiled.
            Assert.Contains("public Road_Damage2Data customData", code);
            Assert.Contains("public class LocationGroup", code);
            CompilerErrorCollection errors = ExpressionTranslator.CompileCode(code, Bin);
            Assert.False(errors.HasErrors, string.Join("\n", errors.Cast<CompilerError>().Select(x => x.ErrorText)));
        }

        [Fact]
        public void CompileCodeReportsABrokenExpression()
        {
            // Width is not a field of the case type, so compilation yields an error whose text
            // names it.
            CompilerErrorCollection errors = ExpressionTranslator.CompileCode(Validator("[CASE].[X].Width > 2"), Bin);
            Assert.Contains(errors.Cast<CompilerError>(), x => !x.IsWarning && x.ErrorText.Contains("Width"));
        }
    }
}
