/*
 * Checks that the C# and S-expression forms of case, status, profile and date references translate
 * in both directions.
 */
using Gardabex.Logic.Utils;
using Xunit;

namespace Gardabex.Tests
{
    public class ExpressionTranslatorTests
    {
        [Fact]
        public void CSharpToSExprTranslatesCaseStatusProfileAndDates()
        {
            string sExpr = ExpressionTranslator.CSharpToSExpr(
                "currentCase.CaseStatus == \"Open\" && customData.Zone > 2 && GetProperty(\"Role\") == currentCase.Requester && DateTime.Now > DateTime.Today");
            // Profile references come out lowercase, as [profile].
            Assert.Equal("[STATUS] == \"Open\" && [CASE].[X].Zone > 2 && [profile].Role == [CASE].Requester && [NOW] > [TODAY]", sExpr);
        }

        [Fact]
        public void SExprToCSharpTranslatesStatusCaseDataProfileAndDates()
        {
            string cSharp = ExpressionTranslator.SExprToCSharp(
                "[STATUS] == \"Open\" && [CASE].[X].Zone == [PROFILE].Zone && [case].Requester != \"\" && [NOW] != [TODAY]");
            Assert.Equal("currentCase.CaseStatus == \"Open\" && customData.Zone == GetProperty(\"Zone\") && currentCase.Requester != \"\" && DateTime.Now.ToString() != DateTime.Today.ToString()", cSharp);
        }
    }
}
