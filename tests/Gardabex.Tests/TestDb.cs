using System;
using System.Configuration;
using System.Data.SqlClient;
using Gardabex.DataAccess;
using Gardabex.Datatypes;

// The tests share one database; ListCaseStatuses reads its most recent case.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gardabex.Tests
{
    /// <summary>
    /// Test data in the database that scripts/start-db.sh loads: rows that no operation of the code
    /// writes, and cases stored the way the workflow stores them.
    /// </summary>
    internal static class TestDb
    {
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static int Execute(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["Gardabex"].ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs callback in a new AppDomain with the given configuration file and returns what it
        /// stored with SetData("result"). Mono's SOAP client switches the process to System.Web's
        /// configuration, so it runs apart, and so does a caller with another configuration.
        /// </summary>
        public static object InNewDomain(string configurationFile, CrossAppDomainDelegate callback)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = configurationFile;
            AppDomain domain = AppDomain.CreateDomain("Gardabex.Tests", null, setup);
            try
            {
                domain.DoCallBack(callback);
                return domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public static CaseData NewCase(string requester, string subject, string status)
        {
            CaseData data = new CaseData();
            data.WorkflowInstanceId = Guid.NewGuid().ToString();
            data.Requester = requester;
            data.Subject = subject;
            data.CaseStatus = status;
            data.Priority = "High";
            data.PriorityType = "SLA";
            data.IDCaseType = "Incident";
            data.CaseTypeVersion = 1;
            data.Village = "Springfield";
            return data;
        }

        public static CaseData CreateCase(string requester, string subject, string status)
        {
            CaseData data = NewCase(requester, subject, status);
            data.IdTicket = new CaseDataAccess().CreateCaseData(data);
            return data;
        }
    }
}
