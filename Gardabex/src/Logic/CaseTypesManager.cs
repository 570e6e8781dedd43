/*
 * Moves case types in and out of XML: ImportCaseType parses a serialized DsCaseType and stores it
 * through CaseManager.CreateCaseType, and GetCaseTypeString loads the case-type DataSet through
 * CaseManager, keeps only the requested id and version in its CaseTypes table and writes the
 * DataSet as XML without schema.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using Gardabex.DataAccess;
using Gardabex.Datatypes;
using Gardabex.Logic;
using Gardabex.Exceptions;
using Gardabex.WebServicesAccess;
using System.ServiceModel;
using Gardabex.ServiceContracts;


namespace Gardabex
{
    namespace Logic
    {
        /// <summary>
        ///Class that offers methods to manipulate CaseTypes.
        /// </summary>
        public class CaseTypesManager
        {

            /// <summary>
            /// No parameters constructor.
            /// </summary>
            public CaseTypesManager() { }


            /// <summary>
            ///  Imports a CaseType from its serialization.
            /// </summary>
            public void ImportCaseType(string rawxml)
            {                
                DsCaseType newType = new DsCaseType();
                StringReader reader = new StringReader(rawxml);
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are rejected and, with no resolver, no external resources are fetched while
                // reading; XmlReadMode.Auto lets ReadXml choose how to read from the content and
                // the typed DataSet's schema.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(reader, settings);
                newType.ReadXml(xmlReader, XmlReadMode.Auto);
                CaseManager manager = new CaseManager();
                manager.CreateCaseType(newType);
            }


            /// <returns>String with serialization of casetype</returns>
            public string GetCaseTypeString(string idcasetype, int version)
            {
                CaseManager manager = new CaseManager();
                DsCaseType.CaseTypesRow row = manager.GetCaseType(idcasetype, version);                
                if (row == null)
                    throw new ArgumentException("Invalid IDCaseType,Version, there is no Case Type with id: " + idcasetype + " and version " + version);
                DsCaseType.CaseTypesDataTable table = (DsCaseType.CaseTypesDataTable)row.Table;
                // Rows to drop are collected first and removed in a second loop, because removing
                // rows while enumerating the table's Rows would break the enumeration. The id
                // comparison is case-sensitive.
                List<DsCaseType.CaseTypesRow> rowsToRemove = new List<DsCaseType.CaseTypesRow>();
                foreach (DataRow tmp in table.Rows)
                {
                    int tmpVersion = (int)tmp["VersionNumber"];
                    if (!idcasetype.Equals(tmp["IDCaseType"].ToString()) || tmpVersion != version)
                        rowsToRemove.Add((DsCaseType.CaseTypesRow)tmp);
                }
                foreach (DsCaseType.CaseTypesRow tmp in rowsToRemove)
                    table.RemoveCaseTypesRow(tmp);

                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                // The whole DataSet is written, so tables other than CaseTypes are included as
                // they stand after the removal.
                row.Table.DataSet.WriteXml(sw, XmlWriteMode.IgnoreSchema);

                return sb.ToString();
            }
        }

    }

}
