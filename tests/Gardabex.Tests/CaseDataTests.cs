/*
 * Checks CaseManager and CaseDataAccess against cases written straight to the test database by
 * TestDb.CreateCase. The tests cover filtered listing, reading a case by ticket and by workflow
 * instance, updating a case together with its history, and case notes. Unique requester names keep
 * the listing test's filter to rows that test created.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Gardabex.DataAccess;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using Gardabex.Logic;
using Xunit;

namespace Gardabex.Tests
{
    public class CaseDataTests
    {
        private CaseManager manager = new CaseManager();

        private static int[] Tickets(DataTable table)
        {
            // Sorted ticket numbers make the comparison independent of row order.
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idticket"])).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void ListCasesAppliesTheFilterFieldsAndAllStatuses()
        {
            string requester = TestDb.Unique("req");
            CaseData jam = TestDb.CreateCase(requester, "Printer jam", "Proposed");
            CaseData toner = TestDb.CreateCase(requester, "Printer toner", "Assigned");
            TestDb.CreateCase(requester, "Network down", "Proposed");

            CaseDataFilter filter = new CaseDataFilter();
            filter.requester = requester;
            filter.subjectLike = "Printer";
            // Created cases read back with the village Springfield, so this value only passes if
            // the village filter matches part of a name.
            filter.village = "field";
            // With [all], status is not filtered, which lets the Assigned case through alongside
            // the Proposed one.
            filter.caseStatus = "[all]";
            filter.dateOpenedFrom = DateTime.Now.AddHours(-1);
            Assert.Equal(new int[] { jam.IdTicket, toner.IdTicket }, Tickets(manager.ListCases(filter)));

            filter.caseStatus = "Assigned";
            DataTable assigned = manager.ListCases(filter);
            Assert.Equal(new int[] { toner.IdTicket }, Tickets(assigned));
            Assert.Equal("Assigned", assigned.Rows[0]["status"]);

            // A start an hour ahead excludes every case just created, so the result is empty.
            filter.dateOpenedFrom = DateTime.Now.AddHours(1);
            Assert.Empty(Tickets(manager.ListCases(filter)));
        }

        [Fact]
        public void GetCaseReadsTheStoredCaseAndRejectsAnUnknownTicket()
        {
            CaseData stored = TestDb.CreateCase(TestDb.Unique("req"), "Broken chair", "Proposed");

            CaseData read = manager.GetCase(stored.IdTicket);
            Assert.Equal(stored.WorkflowInstanceId, read.WorkflowInstanceId);
            Assert.Equal("Broken chair", read.Subject);
            Assert.Equal("Springfield", read.Village);
            // Empty text fields read back as empty strings. An unset assignee reads back as null,
            // and an unset closed date as DateTime.MinValue.
            Assert.Equal("", read.Description);
            Assert.Equal("", read.Solution);
            Assert.Null(read.AssignedTo);
            Assert.Equal(DateTime.MinValue, read.ClosedDate);
            Assert.True((DateTime.Now - read.OpenedDate).TotalMinutes < 5);

            // An unknown ticket gives ArgumentException here, unlike GetCaseTicket, which has its
            // own not-found exception.
            Assert.Throws<ArgumentException>(() => manager.GetCase(-1));
        }

        [Fact]
        public void GetCaseTicketFindsTheCaseOfAnInstanceOrThrowsNotFound()
        {
            CaseData stored = TestDb.CreateCase(TestDb.Unique("req"), "Lamp", "Proposed");
            Assert.Equal(stored.IdTicket, manager.GetCaseTicket(stored.WorkflowInstanceId));
            Assert.Throws<GardabexTicketNotFoundException>(() => manager.GetCaseTicket(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void UpdateCaseDataStoresTheCaseAndItsHistory()
        {
            CaseData data = TestDb.CreateCase(TestDb.Unique("req"), "Leak", "Proposed");
            data.CaseStatus = "Assigned";
            data.AssignedTo = "ann";
            data.PostponedDate = new DateTime(2030, 1, 2, 3, 4, 5);
            new CaseDataAccess().UpdateCaseData(data, "boss");

            CaseData read = manager.GetCase(data.IdTicket);
            Assert.Equal("Assigned", read.CaseStatus);
            Assert.Equal("ann", read.AssignedTo);
            Assert.Equal(data.PostponedDate, read.PostponedDate);

            DataTable history = manager.ListCaseHistory(data.IdTicket);
            // History lists newest first: the update row, then the creation row.
            Assert.Equal(2, history.Rows.Count);
            Assert.Equal("Case Updated", history.Rows[0]["EventName"]);
            Assert.Equal("boss", history.Rows[0]["Responsible"]);
            Assert.Equal("Proposed", history.Rows[0]["IDOldCaseStatus"]);
            Assert.Equal("Assigned", history.Rows[0]["IDNewCaseStatus"]);
            Assert.Equal("Case Created", history.Rows[1]["EventName"]);
        }

        [Fact]
        public void CaseNotesAreAddedAndListedNewestFirst()
        {
            CaseData data = TestDb.CreateCase(TestDb.Unique("req"), "Noise", "Proposed");
            manager.AddCaseNote(data.IdTicket, 1, "Called the requester", "ann");
            // The pause keeps the two notes' times apart so their newest-first order cannot tie.
            System.Threading.Thread.Sleep(20);
            manager.AddCaseNote(data.IdTicket, 2, "Sent a technician", "bob");

            DataTable notes = manager.ListCaseNotes(data.IdTicket);
            Assert.Equal(new object[] { 2, 1 }, notes.Rows.Cast<DataRow>().Select(r => r["IDNote"]).ToArray());
            Assert.Equal("Sent a technician", notes.Rows[0]["Text"]);
            Assert.Equal("ann", notes.Rows[1]["From"]);

            // A second note with id 2 on the same ticket is refused by the database as a
            // SqlException.
            Assert.Throws<SqlException>(() => manager.AddCaseNote(data.IdTicket, 2, "again", "bob"));
        }
    }
}
