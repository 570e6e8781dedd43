using System;
using System.ServiceModel;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using Gardabex.Workflows;

namespace Gardabex.BackEnd
{
    /// <summary>
    /// The back end: hosts the case workflows in a WorkflowRuntime and offers them through the
    /// case and tracking services configured in App.config.
    /// </summary>
    public class Program
    {
        public static WorkflowRuntime Runtime;
        public static CaseManagementLocalService LocalService;

        public static void Main(string[] args)
        {
            Runtime = new WorkflowRuntime();
            ExternalDataExchangeService dataExchange = new ExternalDataExchangeService();
            Runtime.AddService(dataExchange);
            LocalService = new CaseManagementLocalService(Runtime);
            dataExchange.AddService(LocalService);
            Runtime.WorkflowTerminated += delegate(object sender, WorkflowTerminatedEventArgs e)
            {
                Console.WriteLine("Workflow " + e.WorkflowInstance.InstanceId + " terminated: " + e.Exception.Message);
            };
            Runtime.StartRuntime();

            ServiceHost caseHost = new ServiceHost(typeof(CaseServices));
            ServiceHost trackingHost = new ServiceHost(typeof(TrackingServices));
            caseHost.Open();
            trackingHost.Open();
            foreach (ServiceHost host in new ServiceHost[] { caseHost, trackingHost })
                foreach (System.ServiceModel.Description.ServiceEndpoint endpoint in host.Description.Endpoints)
                    Console.WriteLine("Listening on " + endpoint.Address);
            Console.WriteLine("Gardabex back end started. Press Enter to stop.");

            // Without a console (started in the background) it runs until it is killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);

            caseHost.Close();
            trackingHost.Close();
            Runtime.StopRuntime();
        }
    }
}
