using System;
using System.Xml.Serialization;

namespace Gardabex.Datatypes
{
    [Serializable]
    public class <#DatatypeName#>
    {<#ExtensionDataProperties#>
        public <#DatatypeName#>() {}
    }<#ExtensionDataClasses#>
}
