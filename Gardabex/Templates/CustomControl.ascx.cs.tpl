using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using Gardabex.Logic;

public partial class <#=CsClassName#> : System.Web.UI.UserControl
{
    // Set by the page before Load: the case shown and its extension data.
    public CaseData currentCase = new CaseData();
    public <#=ExtensionDataClassName#> customData = new <#=ExtensionDataClassName#>();

    // The extension data as CaseData.ExtendedData keeps it (XML).
    public string ExtendedData
    {
        get
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(<#=ExtensionDataClassName#>)).Serialize(writer, SaveControls());
            return writer.ToString();
        }
        set { customData = (<#=ExtensionDataClassName#>)new XmlSerializer(typeof(<#=ExtensionDataClassName#>)).Deserialize(new StringReader(value)); }
    }

    protected string GetProperty(string name)
    {
        return Convert.ToString(Context.Profile.GetPropertyValue(name));
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            CaseFieldType type = null;
            AdministrationManager adm = new AdministrationManager();
<#=DataBindings#>
            LoadControls();
        }
        SetUIProperties();
    }

    // Shows customData in the controls.
    public void LoadControls()
    {
        <#=ExtensionDataClassName#> obj = customData;
<#=LoadExtensionDataControls#>
    }

    // Reads the controls into customData and returns it.
    public <#=ExtensionDataClassName#> SaveControls()
    {
        <#=ExtensionDataClassName#> obj = customData;
<#=LoadExtensionDataObject#>
        return obj;
    }

    private void SetUIProperties()
    {
<#=SetUIProperties#>
    }
}
