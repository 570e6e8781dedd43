namespace Gardabex.Datatypes {
    public partial class Constants {
    /// <summary>
    /// Tipos de origen de datos para un control extendido.
    /// </summary>
    public enum DataSourceType {
        /// <summary>
        /// Fuente de datos de tipo SQL.
        /// </summary>
        SQLQuery = 1,
        /// <summary>
        /// Fuente de datos desde un servicio web.
        /// </summary>
        WebService = 2,
        /// <summary>
        /// Fuente de datos desde entrada manual.
        /// </summary>
        Xml = 3
    }
    }
}
