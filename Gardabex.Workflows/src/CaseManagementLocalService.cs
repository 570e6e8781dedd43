using System;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using Gardabex.Datatypes;

namespace Gardabex.Workflows
{
    public class CaseManagementLocalService : ICaseManagementLocalService
    {
        // WorkflowRuntime instance
        private WorkflowRuntime workflowRuntime;

        // This constructor receives the workflow runtime
        public CaseManagementLocalService(WorkflowRuntime workflowRuntime)
        {
            this.workflowRuntime = workflowRuntime;
        }

        /// <summary>
        /// Raised on the host's calling thread; WaitForIdle makes delivery wait until the target
        /// instance is idle.
        /// </summary>
        public event EventHandler<CaseEventArgs> CaseCreated;
        public event EventHandler<CaseEventArgs> CaseUpdated;

        // This method raises the CaseCreated event
        // The activity listening for this event will receive it
        public void RaiseCaseCreatedEvent(Guid instanceId, CaseData caseData)
        {
            // Sender is null, so handlers must not rely on it; with no subscribers the call does
            // nothing and the signal is dropped.
            if (CaseCreated != null)
                CaseCreated(null, new CaseEventArgs(instanceId, caseData) { WaitForIdle = true });
        }

        // This method raises the CaseUpdated event
        // The activity listening for this event will receive it
        public void RaiseCaseUpdatedEvent(Guid instanceId, CaseData caseData, string userName)
        {
            // The userName may be null or empty when the update has no acting user.
            if (CaseUpdated != null)
                CaseUpdated(null, new CaseEventArgs(instanceId, caseData, userName) { WaitForIdle = true });
        }
    }
}
