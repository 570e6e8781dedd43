/*
 * Holds the settings of one custom enumeration as private fields behind plain get/set properties,
 * with no checks or derived values, so each property reads back exactly what was last assigned.
 */
namespace Gardabex.Datatypes
{
    public class CustomEnumeration
    {
        #region Variables
        private int _id;
        private string _name;
        private string _desc;
        /// <summary>
        /// Kept as a raw int; no mapping of its values is defined here, and an unset instance reads
        /// 0.
        /// </summary>
        private int _dataSourceType;
        private string _expression;
        /// <summary>
        /// Two fixed name/type slots hold up to two parameters as strings; an unused slot stays
        /// null.
        /// </summary>
        private string _parameterName1;
        private string _parameterType1;
        private string _parameterName2;
        private string _parameterType2;
        #endregion
        #region Properties
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Description
        {
            get { return _desc; }
            set { _desc = value; }
        }

        public int DataSourceType
        {
            get { return _dataSourceType; }
            set { _dataSourceType = value; }
        }

        public string Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        public string ParameterName1
        {
            get { return _parameterName1; }
            set { _parameterName1 = value; }
        }

        public string ParameterName2
        {
            get { return _parameterName2; }
            set { _parameterName2 = value; }
        }

        /// <summary>
        /// ParameterType2 is declared before ParameterType1, but declaration order has no effect on
        /// how names and types pair.
        /// </summary>
        public string ParameterType2
        {
            get { return _parameterType2; }
            set { _parameterType2 = value; }
        }

        public string ParameterType1
        {
            get { return _parameterType1; }
            set { _parameterType1 = value; }
        }

        #endregion

    }
}
