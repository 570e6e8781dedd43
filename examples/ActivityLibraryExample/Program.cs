/*
 * Hosts a WorkflowRuntime with the data exchange service and a CaseManagementLocalService, wired
 * the same way as the back end's Program.Main. It then drives one CaseMailWorkflow instance. The
 * instance is started before any event is raised. The case-created event gives it the case, and
 * the case-updated event with a new status and assignee triggers the mail. The runtime stops at
 * the end.
 */
using System;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using Gardabex.Datatypes;
using Gardabex.Workflows;

namespace Gardabex.Examples
{
    /// <summary>
    /// Runs CaseMailWorkflow once: opens a case for the requester given as argument, updates it
    /// and so mails the requester. Needs the database (scripts/start.sh starts it) and the mail
    /// settings of App.config.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            WorkflowRuntime runtime = new WorkflowRuntime();
            ExternalDataExchangeService dataExchange = new ExternalDataExchangeService();
            runtime.AddService(dataExchange);
            CaseManagementLocalService localService = new CaseManagementLocalService(runtime);
            // The local service is registered in the data exchange service only after that service
            // is added to the runtime, and both happen before StartRuntime.
            dataExchange.AddService(localService);
            runtime.StartRuntime();

            WorkflowInstance instance = runtime.CreateWorkflow(typeof(CaseMailWorkflow));
            instance.Start();
            CaseData newCase = new CaseData();
            newCase.WorkflowInstanceId = instance.InstanceId.ToString();
            // Without an argument the mail goes to a local address.
            newCase.Requester = args.Length > 0 ? args[0] : "requester@localhost";
            newCase.Subject = "Pothole in Main Street";
            newCase.CaseStatus = "Proposed";
            newCase.IDCaseType = "Incident";
            newCase.CaseTypeVersion = 1;
            localService.RaiseCaseCreatedEvent(instance.InstanceId, newCase);
            Console.WriteLine("Case " + newCase.IdTicket + " stored");

            newCase.CaseStatus = "Assigned";
            newCase.AssignedTo = "roads team";
            // The same CaseData object is changed and raised again as the update, with
            // "dispatcher" as the user name.
            localService.RaiseCaseUpdatedEvent(instance.InstanceId, newCase, "dispatcher");
            Console.WriteLine("Case " + newCase.IdTicket + " updated and mailed to " + newCase.Requester);
            runtime.StopRuntime();
        }
    }
}
