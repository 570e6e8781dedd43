using System;
using System.Xml.Serialization;
using Gardabex.Datatypes;

namespace Gardabex.ExpressionValidation
{
    <#=ExtensionDataClass#>

    // Compiled only to check a field's expressions against the case, its extension data and the profile.
    public class ExpressionValidator
    {
        public CaseData currentCase = new CaseData();
        public <#=ExtensionDataClassName#> customData = new <#=ExtensionDataClassName#>();
        public System.Web.Profile.ProfileBase Profile;

        public string GetProperty(string name) { return Convert.ToString(Profile.GetPropertyValue(name)); }

        public bool Visible() { return <#=VisibleExpression#>; }
        public bool Required() { return <#=RequiredExpression#>; }
        public bool ReadOnly() { return <#=ReadOnlyExpression#>; }
        public string Default() { return <#=DefaultExpression#>; }
    }
}
