namespace Gardabex.Datatypes
{
    /// <summary>
    /// A case type field as a lookup control sees it: its name and .NET type, the custom
    /// enumeration that fills it and up to two values for that enumeration's parameters.
    /// </summary>
    public class CaseFieldType
    {
        public string Name;
        public string NetType;
        public int CustomEnumerationId;
        public bool IsCustomEnumeration;
        public string Param1;
        public string Param2;
    }
}
