/*
 * Drives workflows through a workflow runtime set up in the constructor, where an external data
 * exchange service carries a local case service. Tests raise case events on that service to push
 * data into running workflow instances. The mail workflow is checked in two places: in the
 * database through CaseManager, and in the mail files collected in a folder. A second test checks
 * that a malformed address makes the update call throw and also terminates the instance. The last
 * test only starts the state machine workflow and inspects where it rests.
 */
using System;
using System.IO;
using System.Linq;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using Gardabex.Datatypes;
using Gardabex.Examples;
using Gardabex.Logic;
using Gardabex.Workflows;
using Xunit;

namespace Gardabex.Tests
{
    public class ActivityLibraryTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own runtime and
        /// local service.
        /// </summary>
        private WorkflowRuntime runtime = new WorkflowRuntime();
        private CaseManagementLocalService localService;

        public ActivityLibraryTests()
        {
            // The local service is registered through the exchange service so workflows can
            // receive its events, and the runtime is started only after both services are in
            // place.
            ExternalDataExchangeService dataExchange = new ExternalDataExchangeService();
            runtime.AddService(dataExchange);
            localService = new CaseManagementLocalService(runtime);
            dataExchange.AddService(localService);
            runtime.StartRuntime();
        }

        /// <summary>
        /// Builds a Proposed case with a unique subject, ties it to the instance by id and raises
        /// the created event for it. The same object is then reused for later update events.
        /// </summary>
        private CaseData OpenCase(WorkflowInstance instance, string requester)
        {
            CaseData data = TestDb.NewCase(requester, TestDb.Unique("Mail case "), "Proposed");
            data.WorkflowInstanceId = instance.InstanceId.ToString();
            localService.RaiseCaseCreatedEvent(instance.InstanceId, data);
            return data;
        }

        [Fact]
        public void OpenedAndUpdatedCasesAreStoredAndTheUpdateIsMailed()
        {
            WorkflowInstance instance = runtime.CreateWorkflow(typeof(CaseMailWorkflow));
            instance.Start();
            string requester = TestDb.Unique("req") + "@localhost";
            CaseData data = OpenCase(instance, requester);
            CaseManager manager = new CaseManager();
            // Finding the ticket by instance id shows the workflow stored the case it received.
            Assert.Equal(data.IdTicket, manager.GetCaseTicket(data.WorkflowInstanceId));

            data.CaseStatus = "Assigned";
            localService.RaiseCaseUpdatedEvent(instance.InstanceId, data, "dispatcher");
            Assert.Equal("Assigned", manager.GetCase(data.IdTicket).CaseStatus);
            // Row 0 is taken as the latest history entry, so the responsible named in the update
            // must appear there.
            Assert.Equal("dispatcher", manager.ListCaseHistory(data.IdTicket).Rows[0]["Responsible"]);

            // scripts/start.sh runs smtp-sink, which writes each mail it takes into this folder.
            string mail = null;
            // Mail arrives asynchronously, so this polls up to 50 times with a 100 ms sleep after
            // each miss, about five seconds in all. Each pass reads every file and keeps the first
            // whose text has the requester in a To header.
            for (int i = 0; i < 50 && mail == null; i++, System.Threading.Thread.Sleep(100))
                mail = Directory.GetFiles("/tmp/gardabex-mail").Select(f => File.ReadAllText(f)).FirstOrDefault(m => m.Contains("To: " + requester));
            Assert.NotNull(mail);
            Assert.Contains("From: gardabex@localhost", mail);
            Assert.Contains("Subject: Case " + data.IdTicket + " updated", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.Contains("<p>Case <b>" + data.Subject + "</b> is now Assigned.</p>", mail);
        }

        [Fact]
        public void MailToSomethingThatIsNoAddressFaultsTheWorkflow()
        {
            Exception terminatedBy = null;
            // The handler is attached before the instance starts, so a termination during the
            // update event is captured.
            runtime.WorkflowTerminated += delegate(object sender, WorkflowTerminatedEventArgs e) { terminatedBy = e.Exception; };
            WorkflowInstance instance = runtime.CreateWorkflow(typeof(CaseMailWorkflow));
            instance.Start();
            CaseData data = OpenCase(instance, "not an address");

            // Creating the case with the malformed address succeeded, so the failure appears only
            // when the update is mailed.
            Assert.Throws<FormatException>(() => localService.RaiseCaseUpdatedEvent(instance.InstanceId, data, "dispatcher"));
            Assert.IsType<FormatException>(terminatedBy);
        }

        [Fact]
        public void GardabexStateMachineWorkflowRestsInItsInitialState()
        {
            WorkflowInstance instance = runtime.CreateWorkflow(typeof(GardabexStateMachineWorkflow));
            instance.Start();
            StateMachineWorkflowInstance stateMachine = new StateMachineWorkflowInstance(runtime, instance.InstanceId);
            // With no event raised, the machine stays in its initial state and offers no
            // transitions.
            Assert.Equal("GardabexStateMachineWorkflowInitialState", stateMachine.CurrentStateName);
            Assert.Empty(stateMachine.PossibleStateTransitions);
        }
    }
}
