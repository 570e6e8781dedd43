/*
 * Each adapter takes a fresh typed table from DsCaseType and reads the table's name, columns and
 * primary key from it. From these it builds SELECT, INSERT, UPDATE and DELETE commands for one
 * SqlDataAdapter. Fill loads rows into a table, and Update sends a DsCaseType table's pending
 * changes back. Every adapter instance opens its own SqlConnection on the "Gardabex" connection
 * string. All four of its commands share that connection. CaseTypesTableAdapter adds
 * DeleteCaseType, which deletes one version directly on the database and bypasses any loaded
 * DataSet.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Gardabex.Datatypes.DsCaseTypeTableAdapters
{
    /// <summary>
    /// Shared part of the DsCaseType table adapters: one SqlDataAdapter on the "Gardabex"
    /// connection string, with select, insert, update and delete commands over the table's
    /// columns; update and delete find the row by its primary key.
    /// </summary>
    public abstract class DsCaseTypeTableAdapter
    {
        private SqlDataAdapter adapter;
        /// <summary>
        /// The field initializer runs before the constructor body, so Connection is ready when the
        /// adapter is created. A missing "Gardabex" entry makes this throw NullReferenceException.
        /// </summary>
        private SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["Gardabex"].ConnectionString);
        private string tableName;
        private bool clearBeforeFill = true;

        protected DsCaseTypeTableAdapter(DataTable table)
        {
            tableName = table.TableName;
            string columns = "", values = "", sets = "", keys = "";
            SqlCommand insert = new SqlCommand(), update = new SqlCommand(), delete = new SqlCommand();
            foreach (DataColumn column in table.Columns)
            {
                string name = column.ColumnName;
                bool isKey = Array.IndexOf(table.PrimaryKey, column) >= 0;
                // For CaseTypes this gives columns "[IDCaseType], [VersionNumber], [Name]" and
                // keys "[IDCaseType] = @Original_IDCaseType AND [VersionNumber] =
                // @Original_VersionNumber".
                columns += (columns.Length > 0 ? ", " : "") + "[" + name + "]";
                values += (values.Length > 0 ? ", " : "") + "@" + name;
                insert.Parameters.Add(CreateParameter(name, column.DataType, DataRowVersion.Current));
                update.Parameters.Add(CreateParameter(name, column.DataType, DataRowVersion.Current));
                if (isKey)
                {
                    keys += (keys.Length > 0 ? " AND " : "") + "[" + name + "] = @Original_" + name;
                    // UPDATE sets the key columns too, from current values, but finds the row by
                    // the original values. A row whose key was changed in memory is still found.
                    update.Parameters.Add(CreateParameter(name, column.DataType, DataRowVersion.Original));
                    delete.Parameters.Add(CreateParameter(name, column.DataType, DataRowVersion.Original));
                }
                sets += (sets.Length > 0 ? ", " : "") + "[" + name + "] = @" + name;
            }
            insert.CommandText = "INSERT INTO [" + tableName + "] (" + columns + ") VALUES (" + values + ")";
            update.CommandText = "UPDATE [" + tableName + "] SET " + sets + " WHERE " + keys;
            delete.CommandText = "DELETE FROM [" + tableName + "] WHERE " + keys;

            adapter = new SqlDataAdapter("SELECT " + columns + " FROM [" + tableName + "]", Connection);
            adapter.TableMappings.Add("Table", tableName);
            adapter.InsertCommand = insert;
            adapter.UpdateCommand = update;
            adapter.DeleteCommand = delete;
            // When the shared connection is closed, the data adapter opens it and closes it again
            // around each Fill or Update.
            insert.Connection = update.Connection = delete.Connection = connection;
        }

        private static SqlParameter CreateParameter(string column, Type type, DataRowVersion version)
        {
            string prefix = version == DataRowVersion.Original ? "@Original_" : "@";
            // Only int columns map to Int; every other type, here the strings, becomes NVarChar.
            SqlParameter parameter = new SqlParameter(prefix + column, type == typeof(int) ? SqlDbType.Int : SqlDbType.NVarChar);
            parameter.SourceColumn = column;
            parameter.SourceVersion = version;
            return parameter;
        }

        protected SqlConnection Connection
        {
            get { return connection; }
        }

        public bool ClearBeforeFill
        {
            get { return clearBeforeFill; }
            set { clearBeforeFill = value; }
        }

        public int Fill(DataTable dataTable)
        {
            // ClearBeforeFill is true by default. Set it to false to keep existing rows: loaded
            // rows with a matching primary key then update those rows instead of being added.
            if (clearBeforeFill)
                dataTable.Clear();
            return adapter.Fill(dataTable);
        }

        public int Update(DsCaseType dataSet)
        {
            // Inserts, updates and deletes the changed rows of the dataSet table with this
            // adapter's table name. An UPDATE or DELETE that affects no row throws
            // DBConcurrencyException.
            return adapter.Update(dataSet, tableName);
        }
    }

    public class CaseTypesTableAdapter : DsCaseTypeTableAdapter
    {
        public CaseTypesTableAdapter() : base(new DsCaseType.CaseTypesDataTable()) { }

        /// <summary>
        /// Deletes one version of a case type; the database deletes its groups and fields.
        /// </summary>
        public int DeleteCaseType(string IDCaseType, int VersionNumber)
        {
            SqlCommand command = new SqlCommand("DELETE FROM [CaseTypes] WHERE [IDCaseType] = @IDCaseType AND [VersionNumber] = @VersionNumber", Connection);
            command.Parameters.Add("@IDCaseType", SqlDbType.NVarChar).Value = IDCaseType;
            command.Parameters.Add("@VersionNumber", SqlDbType.Int).Value = VersionNumber;
            command.Connection.Open();
            try
            {
                // Returns the number of rows deleted, which is 0 when that version does not exist.
                return command.ExecuteNonQuery();
            }
            finally
            {
                // Runs even when the command throws, so the connection is not left open.
                command.Connection.Close();
            }
        }
    }

    public class CaseTypeGroupsTableAdapter : DsCaseTypeTableAdapter
    {
        public CaseTypeGroupsTableAdapter() : base(new DsCaseType.CaseTypeGroupsDataTable()) { }
    }

    public class CaseTypeFieldsTableAdapter : DsCaseTypeTableAdapter
    {
        public CaseTypeFieldsTableAdapter() : base(new DsCaseType.CaseTypeFieldsDataTable()) { }
    }
}
