/*
 * Reads and writes the CustomEnumerations, LookupTables, LookupValues and SystemParameters tables
 * of the database configured under the name "Gardabex". It also runs caller-supplied select text,
 * either there or against a given connection string. Every method gets its own Database from
 * DatabaseFactory, builds a command and runs it, so no state is kept between calls and they can
 * come in any order. Reads that expect one row throw ArgumentException when none is found. Writes
 * check the affected-row count and throw GardabexException unless it is exactly 1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Gardabex.Datatypes;
using Gardabex.Exceptions;


namespace Gardabex.DataAccess
{
    /// <summary>
    /// Has no fields; each method resolves the configured database on its own, so one instance can
    /// be shared or a new one made per call.
    /// </summary>
    public class AdminDataAccess
    {
        /// <summary>
        /// List defined custom enumerations values.
        /// </summary>
        /// <returns>Datatable with [value,label] pair.</returns>
        public DataTable ListEnumerationTypes()
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            string sqlCommand = "select IDCustomEnumeration as [value], Name as [label]  from CustomEnumerations";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);

            DataSet ds = db.ExecuteDataSet(dbCommand);
            // The query yields one result set, so Tables[0] holds its rows; an empty
            // CustomEnumerations table gives an empty DataTable that still has the value and label
            // columns.
            return ds.Tables[0];
        }

        public CustomEnumeration GetCustomEnumeration(int CustomEnumerationId)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            string sqlCommand = "select * from CustomEnumerations where IDCustomEnumeration=@IDCustomEnumeration";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
            db.AddInParameter(dbCommand, "@IDCustomEnumeration", DbType.Int32, CustomEnumerationId);
           
            IDataReader reader = db.ExecuteReader(dbCommand);
            CustomEnumeration res = new CustomEnumeration();
            try
            {
                if (reader.Read())
                {
                    // The ordinals assume the table's column order from select *: Id, Name,
                    // Description, DataSourceType, Expression, the two parameter names, then the
                    // two parameter types; reordering the table's columns changes what lands in
                    // each property.
                    res.Id = reader.GetInt32(0);
                    res.Name = reader.GetString(1);
                    // Only Description and the four parameter columns are checked for DBNull;
                    // Name, DataSourceType and Expression are read as required values.
                    res.Description = (reader.IsDBNull(2)) ? null : reader.GetString(2);
                    res.DataSourceType = reader.GetInt32(3);
                    res.Expression = reader.GetString(4);
                    res.ParameterName1 = (reader.IsDBNull(5)) ? null : reader.GetString(5);
                    res.ParameterName2 = (reader.IsDBNull(6)) ? null : reader.GetString(6);
                    res.ParameterType1 = (reader.IsDBNull(7)) ? null : reader.GetString(7);
                    res.ParameterType2 = (reader.IsDBNull(8)) ? null : reader.GetString(8);
                }
                else
                {
                    // Thrown inside try so the finally still closes the reader; an id with no row
                    // never yields an empty CustomEnumeration.
                    throw new ArgumentException("There is no CustomEnumeration with ID: " + CustomEnumerationId);
                }
            }
            finally
            {
                reader.Close();
            }
            return res;
        }

        /// <summary>
        /// Creates CustomEnumeration.
        /// </summary>
        public void CreateCustomEnumeration(CustomEnumeration data)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            // IDCustomEnumeration is not in the column list, so data.Id is not used when
            // inserting.
            string sqlCommand = " INSERT INTO [CustomEnumerations] ([Name],[Description],[DatasourceType],[Expression],[ParameterName1],[ParameterName2],[ParameterType1],[ParameterType2]) " +
                                " VALUES (@Name,@Description,@DatasourceType,@Expression,@ParameterName1,@ParameterName2,@ParameterType1,@ParameterType2) ";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
            db.AddInParameter(dbCommand, "@Name", DbType.String, data.Name);
            db.AddInParameter(dbCommand, "@Description", DbType.String, data.Description);
            db.AddInParameter(dbCommand, "@DatasourceType", DbType.Int32, data.DataSourceType);
            db.AddInParameter(dbCommand, "@Expression", DbType.String, data.Expression);
            db.AddInParameter(dbCommand, "@ParameterName1", DbType.String, data.ParameterName1);
            db.AddInParameter(dbCommand, "@ParameterName2", DbType.String, data.ParameterName2);
            db.AddInParameter(dbCommand, "@ParameterType1", DbType.String, data.ParameterType1);
            db.AddInParameter(dbCommand, "@ParameterType2", DbType.String, data.ParameterType2);

            int rows = db.ExecuteNonQuery(dbCommand); //rows affected
            // A single-row INSERT reports 1; any other count is treated as failure.
            if (rows != 1)
            {
                throw new GardabexException("Problems creating CustomEnumeration, affected rows != 1");
            }
        }

        /// <summary>
        /// Update CustomEnumeration data.
        /// </summary>
        public void UpdateCustomEnumeration(CustomEnumeration data)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            // Every column is overwritten, so the caller must pass a fully populated object, not
            // just the changed fields.
            string sqlCommand = " UPDATE [CustomEnumerations] " +
                                " SET Name=@Name, Description=@Description, DatasourceType=@DatasourceType, Expression=@Expression" +
                                    ",ParameterName1=@ParameterName1,ParameterName2=@ParameterName2,ParameterType1=@ParameterType1,ParameterType2=@ParameterType2" +
                                " WHERE IDCustomEnumeration=@CustomEnumerationId ";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
            db.AddInParameter(dbCommand, "@CustomEnumerationId", DbType.Int32, data.Id);
            db.AddInParameter(dbCommand, "@Name", DbType.String, data.Name);
            db.AddInParameter(dbCommand, "@Description", DbType.String, data.Description);
            db.AddInParameter(dbCommand, "@DatasourceType", DbType.Int32, data.DataSourceType);
            db.AddInParameter(dbCommand, "@Expression", DbType.String, data.Expression);
            db.AddInParameter(dbCommand, "@ParameterName1", DbType.String, data.ParameterName1);
            db.AddInParameter(dbCommand, "@ParameterName2", DbType.String, data.ParameterName2);
            db.AddInParameter(dbCommand, "@ParameterType1", DbType.String, data.ParameterType1);
            db.AddInParameter(dbCommand, "@ParameterType2", DbType.String, data.ParameterType2);

            int rows = db.ExecuteNonQuery(dbCommand); //rows affected
            // A count of 0 means no row has data.Id; the exception comes after the statement has
            // already run.
            if (rows != 1)
            {
                throw new GardabexException("Problems updating CustomEnumeration, affected rows != 1");
            }
        }


        public void DeleteCustomEnumeration(int CustomEnumerationId)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            string sqlCommand = " DELETE FROM [CustomEnumerations] " +
                                " WHERE IDCustomEnumeration=@CustomEnumerationId ";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
            db.AddInParameter(dbCommand, "@CustomEnumerationId", DbType.Int32, CustomEnumerationId);

            int rows = db.ExecuteNonQuery(dbCommand); //rows affected
            // Deleting an id that does not exist affects 0 rows and throws here.
            if (rows != 1)
            {
                throw new GardabexException("Problems deleting CustomEnumeration, affected rows != 1");
            }
        }

        /// <summary>
        /// Runs the select on the given connection string instead of the configured database and
        /// copies only its first one or two columns into a table named CustomEnumeration; any
        /// further columns are ignored.
        /// </summary>
        public DataTable ExecuteParameterlessSelect(string connectionString, string select)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand command = new SqlCommand(select, conn);
            try
            {
                
                conn.Open();
                SqlDataReader reader = command.ExecuteReader();
                DataTable tbl = new DataTable("CustomEnumeration");
                using (reader)
                {
                    // Column types come from GetNetTypeForSqlType, which returns System.String for
                    // every SQL type name, so both columns are created as string columns.
                    string clr = GetNetTypeForSqlType(reader.GetDataTypeName(0));
                    tbl.Columns.Add(reader.GetName(0), Type.GetType(clr));
                    if (reader.FieldCount > 1)
                    {
                        clr = GetNetTypeForSqlType(reader.GetDataTypeName(1));
                        tbl.Columns.Add(reader.GetName(1), Type.GetType(clr));
                    }
                    while (reader.Read())
                    {
                        DataRow row = tbl.NewRow();
                        // Values are copied as read; the second column is filled only when the
                        // schema step above created it.
                        row[0] = reader.GetValue(0);
                        if (reader.FieldCount > 1)
                        {
                            row[1] = reader.GetValue(1);
                        }
                        tbl.Rows.Add(row);
                    }
                }
                return tbl;
            }
            finally
            {
                // The finally closes the connection even when Open or the query throws; on success
                // the using block has already disposed the reader.
                conn.Close();
            }
        }

        /// <summary>
        /// Both branches return the same name, so the result does not depend on sqltype; for
        /// example "int" falls to default and yields System.String.
        /// </summary>
        private string GetNetTypeForSqlType(string sqltype)
        {
            switch (sqltype)
            {
                case "varchar":
                case "ntext":
                    return "System.String";
                default:
                    return "System.String";
            }
        }

        /// <summary>
        /// Same idea as the overload above, but it runs on the Gardabex database and returns every
        /// column of the first result set, typed by ExecuteDataSet rather than by
        /// GetNetTypeForSqlType.
        /// </summary>
        public DataTable ExecuteParameterlessSelect(string select)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(select);

            DataSet ds = db.ExecuteDataSet(dbCommand);
            return ds.Tables[0];
        }

        #region LOOKUP TABLES

        public DataTable ListLookupTables()
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            // Returns all columns of LookupTables as stored, with no filter or ordering.
            string sqlCommand = "select * from LookupTables";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);

            DataSet ds = db.ExecuteDataSet(dbCommand);
            return ds.Tables[0];
        }

        public DataTable ListLookupTablesValues(int lookupTable)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            // Filtering by id means an unknown lookup table returns an empty table rather than
            // throwing.
            string sqlCommand = "SELECT [Value], [Label], [Description] FROM LookupValues WHERE (IDLookupTable = @IDLookupTable)";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
            db.AddInParameter(dbCommand, "@IDLookupTable", DbType.Int32, lookupTable);

            DataSet ds = db.ExecuteDataSet(dbCommand);
            return ds.Tables[0];
        }
        #endregion

        #region SYSTEM PARAMETERS
        /// <summary>
        /// Gets the value for a key in the system parameters.
        /// </summary>
        public string GetSystemParameterStringValue(string key)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            // Only the first matching row is read, so if a name appears twice, whichever row the
            // database yields first wins.
            string sqlCommand = "select [ParameterValue] from [SystemParameters] where ParameterName=@Key";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
            db.AddInParameter(dbCommand, "@Key", DbType.String, key);

            IDataReader reader = db.ExecuteReader(dbCommand);
            try{
                if (reader.Read())
                {
                    // The string is taken before the finally runs, so closing the reader does not
                    // affect the returned value.
                    return reader.GetString(0);
                }
                else
                {
                    throw new ArgumentException("There is no configuration value with key: " + key);
                }
            }
            finally
            {
                reader.Close();
            }
        }


        public void SetSystemParameterStringValue(string key, string value)
        {
            Database db = DatabaseFactory.CreateDatabase("Gardabex");
            // Only updates an existing row; a key not yet in SystemParameters is not created here.
            string sqlCommand = "UPDATE [SystemParameters] SET [ParameterValue]=@PValue WHERE ParameterName=@PName";
            System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);

            db.AddInParameter(dbCommand, "@PValue", DbType.String, value);
            db.AddInParameter(dbCommand, "@PName", DbType.String, key);
            int rows = db.ExecuteNonQuery(dbCommand);
            // 0 means the key was absent; more than 1 means duplicate names, and those rows have
            // already been updated when this throws.
            if (rows != 1)
            {
                throw new GardabexException("[SetSystemParameterStringValue] Update statement affected " + rows + " rows. Expected is 1.");
            }
        }
        #endregion

    }
}
