/*
 * Exercises the administration layer against the test database. Custom enumerations are created,
 * read, updated and deleted, and their values are listed from each kind of source: inline XML, an
 * SQL query prefixed by a connection string, a stored enumeration referenced by a case field, and
 * a web service. Helpers seed a three-row lookup table so SQL results can be compared exactly.
 * They also recover a created enumeration's id by searching the type list for its unique name.
 * System parameters are covered too, along with the data access classes that bind typed query
 * parameters and list lookup tables.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using Gardabex.DataAccess;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using Gardabex.Logic;
using Xunit;

namespace Gardabex.Tests
{
    public class AdministrationTests
    {
        private AdministrationManager admin = new AdministrationManager();

        /// <summary>
        /// A lookup table with the rows (A, Alpha), (B, Beta), (C, Gamma).
        /// </summary>
        private static int NewLookupTable()
        {
            // Reuses the random group id source so each test's lookup table id is unlikely to
            // clash with rows already in the database.
            int id = CaseTypeTests.NewGroupId();
            TestDb.Execute("INSERT INTO LookupTables (IDLookupTable, Name) VALUES (@p0, @p1)", id, "Letters" + id);
            // The single bound @p0 is referenced three times, so all three rows belong to the same
            // table.
            TestDb.Execute("INSERT INTO LookupValues (IDLookupTable, Value, Label) VALUES (@p0, 'A', 'Alpha'), (@p0, 'B', 'Beta'), (@p0, 'C', 'Gamma')", id);
            return id;
        }

        /// <summary>
        /// Builds an unsaved enumeration with a unique name, storing the source kind as its int
        /// value.
        /// </summary>
        private static CustomEnumeration NewEnumeration(Constants.DataSourceType source, string expression)
        {
            CustomEnumeration enumeration = new CustomEnumeration();
            enumeration.Name = TestDb.Unique("enum");
            enumeration.DataSourceType = (int)source;
            enumeration.Expression = expression;
            return enumeration;
        }

        private static string[] Column(DataTable table, int column)
        {
            // Converts every cell to a string so numeric and text columns compare alike against
            // string arrays; a database null becomes an empty string.
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
        }

        private int Create(CustomEnumeration enumeration)
        {
            admin.CreateCustomEnumeration(enumeration);
            // The id is read back from the type list, where label holds the name and value the id.
            // Single fails the test if the name matches no row or several.
            return Convert.ToInt32(admin.ListEnumerationTypes().Select("label='" + enumeration.Name + "'").Single()["value"]);
        }

        [Fact]
        public void CustomEnumerationsAreCreatedListedReadUpdatedAndDeleted()
        {
            CustomEnumeration enumeration = NewEnumeration(Constants.DataSourceType.SQLQuery, "select 1");
            enumeration.ParameterName1 = "@zone";
            enumeration.ParameterType1 = "System.Int32";
            int id = Create(enumeration);

            CustomEnumeration read = admin.GetCustomEnumeration(id);
            Assert.Equal(enumeration.Name, read.Name);
            Assert.Equal("@zone", read.ParameterName1);
            Assert.Equal("System.Int32", read.ParameterType1);
            Assert.Null(read.ParameterName2);

            read.Description = "Zones";
            read.Expression = "select 2";
            admin.UpdateCustomEnumeration(read);
            Assert.Equal("select 2", admin.GetCustomEnumeration(id).Expression);
            Assert.Equal("Zones", admin.GetCustomEnumeration(id).Description);

            admin.DeleteCustomEnumeration(id);
            // After deletion, reading a missing id gives ArgumentException, while deleting it
            // again gives GardabexException.
            Assert.Throws<ArgumentException>(() => admin.GetCustomEnumeration(id));
            Assert.Throws<GardabexException>(() => admin.DeleteCustomEnumeration(id));
        }

        [Fact]
        public void XmlEnumerationValuesAreReadFromTheExpression()
        {
            DataTable options = new DataTable("Options");
            options.Columns.Add("Value");
            options.Columns.Add("Label");
            options.Rows.Add("N", "North");
            options.Rows.Add("S", "South");
            StringWriter xml = new StringWriter();
            // The schema is written together with the rows, and the whole XML text becomes the
            // expression; column 1 of the result holds the labels.
            options.WriteXml(xml, XmlWriteMode.WriteSchema);

            DataTable values = admin.ListEnumerationValues(NewEnumeration(Constants.DataSourceType.Xml, xml.ToString()));
            Assert.Equal(new string[] { "North", "South" }, Column(values, 1));
        }

        [Fact]
        public void SqlQueryEnumerationValuesComeFromItsConnectionOrGiveAnEnumerationError()
        {
            int table = NewLookupTable();
            string connection = ConfigurationManager.ConnectionStrings["Gardabex"].ConnectionString;
            // An SQL query source is the connection string and the query joined by a pipe.
            DataTable values = admin.ListEnumerationValues(NewEnumeration(Constants.DataSourceType.SQLQuery,
                connection + "|SELECT Value, Label FROM LookupValues WHERE IDLookupTable=" + table + " ORDER BY Value"));
            Assert.Equal(new string[] { "A", "B", "C" }, Column(values, 0));
            Assert.Equal(new string[] { "Alpha", "Beta", "Gamma" }, Column(values, 1));

            // A query against a missing table is reported as the enumeration-specific exception.
            Assert.Throws<GardabexSqlEnumerationException>(() => admin.ListEnumerationValues(
                NewEnumeration(Constants.DataSourceType.SQLQuery, connection + "|SELECT Value FROM NoSuchTable")));
        }

        [Fact]
        public void FieldEnumerationValuesComeFromItsStoredEnumeration()
        {
            int table = NewLookupTable();
            CaseFieldType field = new CaseFieldType();
            field.CustomEnumerationId = Create(NewEnumeration(Constants.DataSourceType.SQLQuery,
                ConfigurationManager.ConnectionStrings["Gardabex"].ConnectionString + "|SELECT Value, Label FROM LookupValues WHERE IDLookupTable=" + table));
            // While IsCustomEnumeration is unset the field yields null even though it names an
            // enumeration. Setting the flag brings the three lookup rows back.
            Assert.Null(admin.ListEnumerationValues(field));

            field.IsCustomEnumeration = true;
            Assert.Equal(3, admin.ListEnumerationValues(field).Rows.Count);
        }

        [Fact]
        public void WebServiceEnumerationValuesComeFromTheLookupService()
        {
            // Runs the lookup in a separate application domain with the same configuration file
            // and casts what it hands back to a string array.
            string[] values = (string[])TestDb.InNewDomain(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, ListLookupServiceValues);
            Assert.Equal(new string[] { "LOW", "MED", "HIGH", typeof(ArgumentException).FullName }, values);
        }

        private static void ListLookupServiceValues()
        {
            // The expression is a comma-separated list of settings. The first call adds a SOAPable
            // setting; the second omits it and is expected to throw ArgumentException.
            string wsdl = "WSDL=http://127.0.0.1:8732/LookupService.asmx?WSDL,OP=GetLookupValues";
            AdministrationManager admin = new AdministrationManager();
            string[] values = Column(admin.ListEnumerationValues(NewEnumeration(Constants.DataSourceType.WebService, wsdl + ",SOAPable=LookupService")), 0);
            try
            {
                admin.ListEnumerationValues(NewEnumeration(Constants.DataSourceType.WebService, wsdl));
            }
            catch (Exception ex)
            {
                // The exception type name is appended last, so one array assertion covers the
                // result of both calls.
                values = values.Concat(new string[] { ex.GetType().FullName }).ToArray();
            }
            // The result crosses back to the calling domain through this domain's data slot named
            // result.
            AppDomain.CurrentDomain.SetData("result", values);
        }

        [Fact]
        public void SystemParametersAreReadAndSetByKey()
        {
            string key = TestDb.Unique("param");
            TestDb.Execute("INSERT INTO SystemParameters (ParameterName, ParameterValue) VALUES (@p0, 'ten')", key);
            Assert.Equal("ten", admin.GetSystemParameterStringValue(key));
            admin.SetSystemParameterStringValue(key, "eleven");
            Assert.Equal("eleven", admin.GetSystemParameterStringValue(key));

            // Unknown keys fail on write as well as on read, so setting a value never adds a
            // parameter.
            Assert.Throws<GardabexException>(() => admin.GetSystemParameterStringValue(key + "x"));
            Assert.Throws<GardabexException>(() => admin.SetSystemParameterStringValue(key + "x", "1"));
        }

        [Fact]
        public void DynamicEnumerationsBindTheFieldsTypedParameters()
        {
            int table = NewLookupTable();
            CustomEnumeration enumeration = NewEnumeration(Constants.DataSourceType.SQLQuery,
                "SELECT Value, Label FROM LookupValues WHERE IDLookupTable=@table ORDER BY Value");
            enumeration.ParameterName1 = "@table";
            enumeration.ParameterType1 = "System.Int32";
            CaseFieldType field = new CaseFieldType();
            // Parameter values are held as text on the field and bound with the enumeration's
            // declared type; here the table id text is bound as System.Int32.
            field.Param1 = table.ToString();
            Assert.Equal(new string[] { "A", "B", "C" }, Column(new DynamicDataAccess().ListCustomEnumeration(field, enumeration), 0));

            enumeration.Expression = "SELECT Value, Label FROM LookupValues WHERE IDLookupTable=@table AND Label LIKE @label";
            enumeration.ParameterName2 = "@label";
            enumeration.ParameterType2 = "System.String";
            // The pattern keeps labels ending in ta, so of Alpha, Beta and Gamma only Beta
            // remains.
            field.Param2 = "%ta";
            Assert.Equal(new string[] { "Beta" }, Column(new DynamicDataAccess().ListCustomEnumeration(field, enumeration), 1));

            // All three rows return only if the date text is bound as a DateTime that YEAR can
            // read and that matches the year in the query.
            enumeration.Expression = "SELECT Value, Label FROM LookupValues WHERE IDLookupTable=@table AND YEAR(@since) = 2026";
            enumeration.ParameterName2 = "@since";
            enumeration.ParameterType2 = "System.DateTime";
            field.Param2 = "2026-12-14";
            Assert.Equal(3, new DynamicDataAccess().ListCustomEnumeration(field, enumeration).Rows.Count);
        }

        [Fact]
        public void LookupTablesTheirValuesAndPlainSelectsAreListed()
        {
            int table = NewLookupTable();
            AdminDataAccess data = new AdminDataAccess();
            Assert.Equal("Letters" + table, data.ListLookupTables().Select("IDLookupTable=" + table).Single()["Name"]);
            DataTable values = data.ListLookupTablesValues(table);
            // Exactly these three columns are expected, in this order, with Description present
            // even though the seed rows leave it unset.
            Assert.Equal(new string[] { "Value", "Label", "Description" }, values.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            Assert.Equal(3, values.Rows.Count);
            // Runs SQL text as given, with no parameters bound.
            Assert.Equal(new string[] { "Gamma" }, Column(data.ExecuteParameterlessSelect("SELECT Label FROM LookupValues WHERE Value='C' AND IDLookupTable=" + table), 0));
        }
    }
}
