using System;
using Gardabex.Datatypes;
using Gardabex.Logic;

namespace Gardabex.Examples
{
    /// <summary>
    /// Opens a case through CaseManager against the running back end (scripts/start.sh) and
    /// prints its ticket and status.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            CaseData newCase = new CaseData();
            newCase.Requester = "neighbour@localhost";
            newCase.Subject = args.Length > 0 ? args[0] : "Broken street light";
            newCase.Priority = "Normal";
            newCase.IDCaseType = "Incident";
            newCase.CaseTypeVersion = 1;

            CaseManager manager = new CaseManager();
            int ticket = manager.OpenNewCase(newCase);
            CaseData stored = manager.GetCase(ticket);
            Console.WriteLine("Ticket " + ticket + ": " + stored.Subject + " is " + stored.CaseStatus);
        }
    }
}
