namespace Gardabex.Datatypes {
    /// <summary>
    /// Tipos de origen de datos para un control extendido.
    /// </summary>
    public enum DataSourceType {
        /// <summary>
        /// Fuente de datos de tipo SQL.
        /// </summary>
        SQL = 1,
        /// <summary>
        /// Fuente de datos desde un servicio web.
        /// </summary>
        WebServices = 2,
        /// <summary>
        /// Fuente de datos desde entrada manual.
        /// </summary>
        DataEntry = 3
    }
}
