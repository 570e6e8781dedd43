/*
 * Provides administration operations for custom enumerations and system parameters. Each operation
 * hands off to an AdminDataAccess created for that call, so no state is kept between calls.
 * ListEnumerationValues is the one place with its own logic: it turns a stored CustomEnumeration
 * into a DataTable of options by reading its Expression in one of three ways, chosen by
 * DataSourceType. Those ways are a web service lookup, a SQL query run on a connection named
 * inside the expression, or inline XML. The CaseFieldType overload reloads the enumeration by id
 * and then calls the CustomEnumeration overload.
 */
using System;
using Gardabex.Datatypes;
using System.Data;
using Gardabex.DataAccess;
using Gardabex.Exceptions;
using System.IO;
using Gardabex.WebServicesAccess;
using System.Data.SqlClient;
using System.Xml;

namespace Gardabex.Logic
{
    public class AdministrationManager
    {
        #region Administrate Custom Enumerations

        public DataTable ListEnumerationTypes()
        {
            AdminDataAccess d = new AdminDataAccess();
            return d.ListEnumerationTypes();
        }

        public void CreateCustomEnumeration(CustomEnumeration enumeration)
        {
            AdminDataAccess d = new AdminDataAccess();
            d.CreateCustomEnumeration(enumeration);
        }

        public void DeleteCustomEnumeration(int enumerationId)
        {
            AdminDataAccess d = new AdminDataAccess();
            d.DeleteCustomEnumeration(enumerationId);
        }

        public CustomEnumeration GetCustomEnumeration(int enumerationId)
        {
            AdminDataAccess d = new AdminDataAccess();
            return d.GetCustomEnumeration(enumerationId);
        }

        public void UpdateCustomEnumeration(CustomEnumeration enumeration)
        {
            AdminDataAccess d = new AdminDataAccess();
            d.UpdateCustomEnumeration(enumeration);
        }

        public DataTable ListEnumerationValues(CaseFieldType field)
        {
            // Fields that are not custom enumerations get null, not an empty table, so callers
            // must test the result before binding it.
            if (field.IsCustomEnumeration)
            {
                AdminDataAccess d = new AdminDataAccess();
                // we need to refresh the enum definition
                // to ensure changes in enumeration definition take place
                // dynamic inmediatly
                CustomEnumeration enumeration = d.GetCustomEnumeration(field.CustomEnumerationId);
                // The freshly loaded definition goes to the overload below, so an edited
                // Expression or DataSourceType takes effect on the next call with no cached copy
                // in between.
                return ListEnumerationValues(enumeration);
            }
            return null; //enumeration is not custom
        }

        /// <summary>
        /// This method evaluates the proper type of enumeration, and exposes a data table
        /// with the options available for control of type multivalidada single value
        /// </summary>
        /// <param name="enumeration"></param>
        /// <returns></returns>
        public DataTable ListEnumerationValues(CustomEnumeration enumeration)
        {          
            //webs service enumeration
            if (enumeration.DataSourceType == (int)Gardabex.Datatypes.Constants.DataSourceType.WebService)
            {
                IWebServicesAccess extractor = new WebServicesAccessImpl();
                //expected format for options
                // opt1=val1...
                //opt1=o1,opt2=o2,opt3=o3,opt4=o4
                string[] array = enumeration.Expression.Split(',');
                // At least three comma-separated parts are needed and only the first three are
                // read, so a value that itself holds a comma is cut at that comma.
                if (array.Length > 2)
                {

                    // Each value is the text after the first '=' of its part; with no '=', IndexOf
                    // gives -1 and the whole part is taken. For "a=Svc,b=Lookup,c=1" this yields
                    // WSDL "Svc", operation "Lookup" and "1" for SOAPable.
                    string WSDL = array[0].Substring(array[0].IndexOf("=") + 1);
                    string OP = array[1].Substring(array[1].IndexOf("=") + 1);

                    string SOAPable = array[2].Substring(array[2].IndexOf("=") + 1);

                    return extractor.InvokeLookupWebService(WSDL, OP, SOAPable);
                }
                else
                {
                    throw new ArgumentException("options length invalido");
                }
            }
            // retrieve the enumeration return it
            else if (enumeration.DataSourceType == (int)Gardabex.Datatypes.Constants.DataSourceType.SQLQuery)
            {
                // The expression is split at its first '|': connection text before it, query text
                // after it. With no '|', IndexOf gives -1 and Substring(0, -1) throws
                // ArgumentOutOfRangeException before any query runs.
                AdminDataAccess d = new AdminDataAccess();
               
                // At this point we could create multiple strategies to define 
                // how to extract value, represented by (Value and Text)

                int index = enumeration.Expression.IndexOf("|");
                //connection
                string connection = enumeration.Expression.Substring(0, index);

                //command
                string query = enumeration.Expression.Substring(index + 1);

                try
                {
                    // The query runs as written with no parameters, and its whole result set
                    // becomes the option table.
                    return d.ExecuteParameterlessSelect(connection, query);
                }
                catch (SqlException e)
                {
                    // Only SqlException is wrapped, with the query and connection text in the
                    // message and the original kept as inner exception; other failures pass
                    // through unchanged.
                    throw new GardabexSqlEnumerationException("Problems executing sql statement: " + query + " with connection: " + connection, e);
                }
            }
            // this is an xml description of data
            else if (enumeration.DataSourceType == (int)Gardabex.Datatypes.Constants.DataSourceType.Xml)
            {
                DataTable dt = new DataTable();
                StringReader reader = new StringReader(enumeration.Expression);
                XmlReaderSettings settings = new XmlReaderSettings();
                // With DTD processing prohibited, a document that carries a DTD makes the reader
                // throw XmlException, and the null resolver keeps it from loading external
                // resources.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                // The whole Expression string is the XML document, and the table is returned as
                // ReadXml fills it.
                dt.ReadXml(XmlReader.Create(reader, settings));

                return dt;
            }
            else
            {
                // Reached by any DataSourceType other than the web service, SQL query and XML
                // values tested above.
                throw new GardabexException("ListEnumerationValues, Invalid enumeration data source type");
            }

        }
        #endregion

        #region Administrate Parameters

        public string GetSystemParameterStringValue(string key)
        {
            try
            {
                AdminDataAccess d = new AdminDataAccess();
                return d.GetSystemParameterStringValue(key);
            }
            catch (Exception e)
            {
                // Every exception, not only data access ones, is rewrapped with the original kept
                // as inner exception.
                throw new GardabexException("Problem retrieving system parameter value", e);
            }
        }

        public void SetSystemParameterStringValue(string key, string value)
        {
            try
            {
                AdminDataAccess d = new AdminDataAccess();
                d.SetSystemParameterStringValue(key, value);
            }
            catch (Exception e)
            {
                // Same wrapping as the read above, so callers see GardabexException for any
                // failure while storing the value.
                throw new GardabexException("Problem setting system parameter value", e);
            }
        }

        #endregion

    }
}
