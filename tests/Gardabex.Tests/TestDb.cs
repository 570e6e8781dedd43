using System;
using System.Configuration;
using System.Data.SqlClient;
using Gardabex.DataAccess;
using Gardabex.Datatypes;

namespace Gardabex.Tests
{
    /// <summary>
    /// Test data in the database that scripts/start-db.sh loads: rows that no job of the code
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
