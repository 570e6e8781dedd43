/*
 * Holds case types, their groups and their fields in three typed tables. All three tables share
 * the key columns IDCaseType and VersionNumber, which AddCaseTypeColumns adds. Three relations
 * link the tables: type to groups and type to fields over that key pair, and group to fields over
 * IDCaseGroup. Each relation's delete rule is set to cascade. Typed rows read their columns
 * through Get<T>, which refuses DBNull. Rows have IsXNull methods only for some nullable columns.
 * The constructor has to add the tables to the DataSet before it creates the relations between
 * them.
 */
using System;
using System.Data;

namespace Gardabex.Datatypes
{
    /// <summary>
    /// Typed DataSet of the case types: CaseTypes, their CaseTypeGroups and CaseTypeFields.
    /// Deleting or removing a case type (or a group) deletes its children too.
    /// </summary>
    public class DsCaseType : DataSet
    {
        private CaseTypesDataTable tableCaseTypes;
        private CaseTypeGroupsDataTable tableCaseTypeGroups;
        private CaseTypeFieldsDataTable tableCaseTypeFields;

        public DsCaseType()
        {
            DataSetName = "DsCaseType";
            tableCaseTypes = new CaseTypesDataTable();
            tableCaseTypeGroups = new CaseTypeGroupsDataTable();
            tableCaseTypeFields = new CaseTypeFieldsDataTable();
            // Relations.Add needs the tables of both column sets to be in this DataSet already, so
            // these additions must come first.
            Tables.Add(tableCaseTypes);
            Tables.Add(tableCaseTypeGroups);
            Tables.Add(tableCaseTypeFields);
            // The two key columns are matched pairwise in order, so the groups' IDCaseType and
            // VersionNumber must point at a case type row with the same pair.
            AddRelation("FK_CaseTypes_CaseTypeGroups", tableCaseTypes.KeyColumns, tableCaseTypeGroups.CaseTypeColumns);
            AddRelation("FK_CaseTypes_CaseTypeFields", tableCaseTypes.KeyColumns, tableCaseTypeFields.CaseTypeColumns);
            // A field whose IDCaseGroup is DBNull is not checked against any group, so ungrouped
            // fields are allowed.
            AddRelation("FK_CaseTypeGroups_CaseTypeFields", tableCaseTypeGroups.PrimaryKey, new DataColumn[] { tableCaseTypeFields.Columns["IDCaseGroup"] });
        }

        private void AddRelation(string name, DataColumn[] parent, DataColumn[] child)
        {
            // Relations.Add also creates a unique constraint on the parent columns and a foreign
            // key constraint on the child columns. Cascade makes Delete on a parent row delete its
            // child rows in this DataSet.
            DataRelation relation = Relations.Add(name, parent, child);
            relation.ChildKeyConstraint.DeleteRule = Rule.Cascade;
        }

        public CaseTypesDataTable CaseTypes { get { return tableCaseTypes; } }
        public CaseTypeGroupsDataTable CaseTypeGroups { get { return tableCaseTypeGroups; } }
        public CaseTypeFieldsDataTable CaseTypeFields { get { return tableCaseTypeFields; } }

        /// <summary>
        /// Typed access to a column value; a null value throws StrongTypingException.
        /// </summary>
        private static T Get<T>(DataRow row, string column)
        {
            // Reading a DBNull column throws StrongTypingException instead of failing in the cast
            // below. For nullable columns, call the row's IsXNull method first.
            if (row.IsNull(column))
                throw new StrongTypingException("The value for column '" + column + "' in table '" + row.Table.TableName + "' is DBNull.", null);
            // The cast unboxes the stored value, so T must be the column's exact DataType. An int
            // column read as Get<int> works.
            return (T)row[column];
        }

        private static DataColumn[] AddCaseTypeColumns(DataTable table)
        {
            // Returns the new columns in key order, IDCaseType then VersionNumber. Each table gets
            // its own column objects, which serve as its key or relation columns.
            return new DataColumn[] { table.Columns.Add("IDCaseType", typeof(string)), table.Columns.Add("VersionNumber", typeof(int)) };
        }

        public class CaseTypesDataTable : DataTable
        {
            internal DataColumn[] KeyColumns;

            public CaseTypesDataTable() : base("CaseTypes")
            {
                KeyColumns = AddCaseTypeColumns(this);
                Columns.Add("Name", typeof(string));
                // The pair becomes unique and non-null. Adding a second row for ("Incident", 1)
                // throws ConstraintException.
                PrimaryKey = KeyColumns;
            }

            public CaseTypesRow FindByIDCaseTypeVersionNumber(string IDCaseType, int VersionNumber)
            {
                // Values must follow the key order. Find returns null when no row has that pair.
                return (CaseTypesRow)Rows.Find(new object[] { IDCaseType, VersionNumber });
            }

            /// <summary>
            /// Rows.Remove acts as Delete followed by AcceptChanges on this row, so an adapter's
            /// Update sends no DELETE for it.
            /// </summary>
            public void RemoveCaseTypesRow(CaseTypesRow row) { Rows.Remove(row); }
            protected override Type GetRowType() { return typeof(CaseTypesRow); }
            /// <summary>
            /// With these overrides, NewRow and Fill create CaseTypesRow objects, and Clone and
            /// Copy produce a CaseTypesDataTable.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CaseTypesRow(builder); }
            protected override DataTable CreateInstance() { return new CaseTypesDataTable(); }
        }

        public class CaseTypeGroupsDataTable : DataTable
        {
            internal DataColumn[] CaseTypeColumns;

            public CaseTypeGroupsDataTable() : base("CaseTypeGroups")
            {
                DataColumn id = Columns.Add("IDCaseGroup", typeof(int));
                CaseTypeColumns = AddCaseTypeColumns(this);
                foreach (string name in new string[] { "Name", "Label", "Tooltip", "Visible", "ReadOnly" })
                    Columns.Add(name, typeof(string));
                // Only IDCaseGroup is the key, so a group id is unique across all case types and
                // versions.
                PrimaryKey = new DataColumn[] { id };
            }

            protected override Type GetRowType() { return typeof(CaseTypeGroupsRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CaseTypeGroupsRow(builder); }
            protected override DataTable CreateInstance() { return new CaseTypeGroupsDataTable(); }
        }

        public class CaseTypeFieldsDataTable : DataTable
        {
            internal DataColumn[] CaseTypeColumns;

            public CaseTypeFieldsDataTable() : base("CaseTypeFields")
            {
                CaseTypeColumns = AddCaseTypeColumns(this);
                DataColumn name = Columns.Add("Name", typeof(string));
                Columns.Add("IDCaseGroup", typeof(int));
                Columns.Add("Label", typeof(string));
                Columns.Add("NETType", typeof(string));
                Columns.Add("NETControlType", typeof(int));
                Columns.Add("IDCustomEnumeration", typeof(int));
                foreach (string column in new string[] { "Tooltip", "Visible", "ReadOnly", "Required", "DefaultValue" })
                    Columns.Add(column, typeof(string));
                // A field name is unique within one case type version. ("Incident", 1, "Street")
                // and ("Incident", 2, "Street") can both exist.
                PrimaryKey = new DataColumn[] { CaseTypeColumns[0], CaseTypeColumns[1], name };
            }

            protected override Type GetRowType() { return typeof(CaseTypeFieldsRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CaseTypeFieldsRow(builder); }
            protected override DataTable CreateInstance() { return new CaseTypeFieldsDataTable(); }
        }

        public class CaseTypesRow : DataRow
        {
            internal CaseTypesRow(DataRowBuilder rb) : base(rb) { }

            public string IDCaseType { get { return Get<string>(this, "IDCaseType"); } }
            public int VersionNumber { get { return Get<int>(this, "VersionNumber"); } }
            public string Name { get { return Get<string>(this, "Name"); } }

            public CaseTypeGroupsRow[] GetCaseTypeGroupsRows()
            {
                // GetChildRows builds its array with the child table's row type from GetRowType,
                // which is why the cast to CaseTypeGroupsRow[] succeeds.
                return (CaseTypeGroupsRow[])GetChildRows("FK_CaseTypes_CaseTypeGroups");
            }

            public CaseTypeFieldsRow[] GetCaseTypeFieldsRows()
            {
                return (CaseTypeFieldsRow[])GetChildRows("FK_CaseTypes_CaseTypeFields");
            }
        }

        public class CaseTypeGroupsRow : DataRow
        {
            internal CaseTypeGroupsRow(DataRowBuilder rb) : base(rb) { }

            public int IDCaseGroup { get { return Get<int>(this, "IDCaseGroup"); } }
            public string Name { get { return Get<string>(this, "Name"); } }
            public string Label { get { return Get<string>(this, "Label"); } }
            public string Tooltip { get { return Get<string>(this, "Tooltip"); } }
            public string Visible { get { return Get<string>(this, "Visible"); } }
            public string ReadOnly { get { return Get<string>(this, "ReadOnly"); } }
            /// <summary>
            /// Tooltip, Visible and ReadOnly throw on DBNull, so test these first.
            /// </summary>
            public bool IsTooltipNull() { return IsNull("Tooltip"); }
            public bool IsVisibleNull() { return IsNull("Visible"); }
            public bool IsReadOnlyNull() { return IsNull("ReadOnly"); }

            public CaseTypeFieldsRow[] GetCaseTypeFieldsRows()
            {
                // Only the fields whose IDCaseGroup equals this group's id are returned, in
                // whichever case type they are.
                return (CaseTypeFieldsRow[])GetChildRows("FK_CaseTypeGroups_CaseTypeFields");
            }
        }

        public class CaseTypeFieldsRow : DataRow
        {
            internal CaseTypeFieldsRow(DataRowBuilder rb) : base(rb) { }

            public string Name { get { return Get<string>(this, "Name"); } }
            public int IDCaseGroup { get { return Get<int>(this, "IDCaseGroup"); } }
            public string Label { get { return Get<string>(this, "Label"); } }
            public string NETType { get { return Get<string>(this, "NETType"); } }
            public int NETControlType { get { return Get<int>(this, "NETControlType"); } }
            /// <summary>
            /// This column has no IsNull method, so reading it on a row where it is DBNull throws
            /// StrongTypingException.
            /// </summary>
            public int IDCustomEnumeration { get { return Get<int>(this, "IDCustomEnumeration"); } }
            public string Tooltip { get { return Get<string>(this, "Tooltip"); } }
            public string Visible { get { return Get<string>(this, "Visible"); } }
            public string ReadOnly { get { return Get<string>(this, "ReadOnly"); } }
            public string Required { get { return Get<string>(this, "Required"); } }
            public string DefaultValue { get { return Get<string>(this, "DefaultValue"); } }
            /// <summary>
            /// True for a field that belongs to no group; CaseTypeGroupsRowParent then returns
            /// null.
            /// </summary>
            public bool IsIDCaseGroupNull() { return IsNull("IDCaseGroup"); }
            public bool IsTooltipNull() { return IsNull("Tooltip"); }
            public bool IsVisibleNull() { return IsNull("Visible"); }
            public bool IsReadOnlyNull() { return IsNull("ReadOnly"); }
            public bool IsRequiredNull() { return IsNull("Required"); }
            public bool IsDefaultValueNull() { return IsNull("DefaultValue"); }

            public CaseTypeGroupsRow CaseTypeGroupsRowParent
            {
                get { return (CaseTypeGroupsRow)GetParentRow("FK_CaseTypeGroups_CaseTypeFields"); }
            }
        }
    }
}
