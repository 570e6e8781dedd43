/*
 * Moves cases through the running back end by way of CaseManager and checks the state machine
 * rules it enforces. These include the transitions allowed from each status, a postponed case
 * returning to Proposed once its date passes, closing after Rejected or Solved, and refusing to
 * move a closed case. Move changes status and assignee on a freshly read case and reads it again,
 * so each assertion sees what the back end stored. Changes the back end applies later are awaited
 * by polling. The last test opens a case in a separate application domain whose configuration
 * sends the back end address elsewhere.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using Gardabex.Logic;
using Xunit;

namespace Gardabex.Tests
{
    /// <summary>
    /// The case operations that go through the back end (scripts/start.sh starts it).
    /// </summary>
    public class BackEndTests
    {
        private CaseManager manager = new CaseManager();

        /// <summary>
        /// Polls every 100 ms for up to about ten seconds, then checks once more so a condition
        /// that never held fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// The assignee is built from the status, so moving to Assigned gives tech-Assigned and
        /// each move leaves a visible trace.
        /// </summary>
        private CaseData Move(int ticket, string status)
        {
            CaseData data = manager.GetCase(ticket);
            data.CaseStatus = status;
            data.AssignedTo = "tech-" + status;
            manager.UpdateCase(data, "boss");
            return manager.GetCase(ticket);
        }

        private string[] Transitions(CaseData data)
        {
            // Sorting makes assertions independent of the order in which the back end lists
            // transitions.
            return manager.ListPossibleTransitions(data.WorkflowInstanceId).Rows.Cast<DataRow>().Select(r => (string)r["value"]).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void OpenNewCaseStoresAProposedCaseAndGivesItsTicketOrInstance()
        {
            int ticket = manager.OpenNewCase(TestDb.NewCase(TestDb.Unique("req"), "Flooded basement", null));
            CaseData stored = manager.GetCase(ticket);
            Assert.Equal("Proposed", stored.CaseStatus);
            Assert.Equal("Flooded basement", stored.Subject);

            // Passing true returns the workflow instance id instead of the ticket; GetCaseTicket
            // turns it back into the ticket.
            string instanceId = manager.OpenNewCase(TestDb.NewCase(TestDb.Unique("req"), "Broken window", null), true);
            Assert.Equal("Broken window", manager.GetCase(manager.GetCaseTicket(instanceId)).Subject);
        }

        [Fact]
        public void CaseMovesThroughAssignedConfirmationPostponedAndRejected()
        {
            int ticket = manager.OpenNewCase(TestDb.NewCase(TestDb.Unique("req"), "Gas smell", null));
            Assert.Equal(new string[] { "Assigned", "Rejected" }, Transitions(manager.GetCase(ticket)));

            CaseData assigned = Move(ticket, "Assigned");
            Assert.Equal("Assigned", assigned.CaseStatus);
            Assert.Equal("tech-Assigned", assigned.AssignedTo);
            Assert.Equal(new string[] { "Postponed", "Proposed", "WaitForUserConfirmation" }, Transitions(assigned));

            Assert.Equal("WaitForUserConfirmation", Move(ticket, "WaitForUserConfirmation").CaseStatus);
            Assert.Equal("Assigned", Move(ticket, "Assigned").CaseStatus);

            CaseData postpone = manager.GetCase(ticket);
            postpone.CaseStatus = "Postponed";
            // A postponed date two seconds ahead lets the wait below see the case return to
            // Proposed on its own.
            postpone.PostponedDate = DateTime.Now.AddSeconds(2);
            manager.UpdateCase(postpone, "boss");
            Assert.Equal("Postponed", manager.GetCase(ticket).CaseStatus);
            WaitFor(() => manager.GetCase(ticket).CaseStatus == "Proposed");

            Assert.Equal("Rejected", Move(ticket, "Rejected").CaseStatus);
            // Closing after Rejected happens later, so this polls until the closed date rises
            // above MinValue.
            WaitFor(() => manager.GetCase(ticket).ClosedDate > DateTime.MinValue);
            DataTable history = manager.ListCaseHistory(ticket);
            // History is newest first, and the trailing null is the creation entry, which has no
            // new status. The automatic return to Proposed adds no row.
            Assert.Equal(new string[] { "Rejected", "Postponed", "Assigned", "WaitForUserConfirmation", "Assigned", null },
                history.Rows.Cast<DataRow>().Select(r => r["IDNewCaseStatus"] as string).ToArray());

            // A closed case refuses any further move.
            Assert.Throws<GardabexException>(() => Move(ticket, "Assigned"));
        }

        [Fact]
        public void ConfirmedCaseIsSolvedAndClosed()
        {
            int ticket = manager.OpenNewCase(TestDb.NewCase(TestDb.Unique("req"), "No heating", null));
            Move(ticket, "Assigned");
            Assert.Equal(new string[] { "Assigned", "Solved" }, Transitions(Move(ticket, "WaitForUserConfirmation")));
            CaseData solved = Move(ticket, "Solved");
            Assert.Equal("Solved", solved.CaseStatus);
            Assert.Equal("tech-Solved", solved.AssignedTo);
            WaitFor(() => manager.GetCase(ticket).ClosedDate > DateTime.MinValue);
        }

        [Fact]
        public void CaseStatusesAreTheWorkflowsStates()
        {
            manager.OpenNewCase(TestDb.NewCase(TestDb.Unique("req"), "Street light", null));
            string[] statuses = manager.ListCaseStatuses().Rows.Cast<DataRow>().Select(r => (string)r["label"]).ToArray();
            // Only containment is checked, so extra statuses in the list do not fail the test.
            foreach (string state in new string[] { "Proposed", "Assigned", "Postponed", "WaitForUserConfirmation", "Solved", "Rejected" })
                Assert.Contains(state, statuses);
        }

        [Fact]
        public void OpenNewCaseWithTheBackEndStoppedGivesAGardabexException()
        {
            string config = Path.GetTempFileName();
            // Copies the configuration with the back end port changed, so the new domain's
            // CaseManager finds no back end at that address.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(":8731/", ":8739/"));
            try
            {
                Assert.Equal(typeof(GardabexException).FullName, TestDb.InNewDomain(config, OpenCaseInThisDomain));
            }
            finally
            {
                // The temporary configuration is removed even when the assertion fails.
                File.Delete(config);
            }
        }

        private static void OpenCaseInThisDomain()
        {
            try
            {
                new CaseManager().OpenNewCase(TestDb.NewCase("nobody", "No back end", null));
            }
            catch (Exception ex)
            {
                // Only the exception type name is passed back; if no exception is thrown, no
                // result is set and the assertion fails.
                AppDomain.CurrentDomain.SetData("result", ex.GetType().FullName);
            }
        }
    }
}
