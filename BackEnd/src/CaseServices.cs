/*
 * Lets service callers open and update cases and read workflow states. OpenCase creates and starts
 * a CaseManagementWorkflow, writes its instance id into the case, raises the case-created event
 * for that instance and returns the id; UpdateCase later reaches the same instance through that
 * id. TrackingServices looks the instance up again from the id and lists state names. Both classes
 * use the static Program.Runtime and Program.LocalService, which Program.Main sets and starts
 * before it opens the service hosts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using Gardabex.Datatypes;
using Gardabex.ServiceContracts;
using Gardabex.Workflows;

namespace Gardabex.BackEnd
{
    /// <summary>
    /// Opens a case in a new CaseManagementWorkflow and hands its updates to that workflow.
    /// </summary>
    public class CaseServices : ICaseServices
    {
        public string OpenCase(CaseData newCase)
        {
            WorkflowInstance instance = Program.Runtime.CreateWorkflow(typeof(CaseManagementWorkflow));
            instance.Start();
            // The id goes into the case before the event is raised, so the event's case data
            // already carries it.
            newCase.WorkflowInstanceId = instance.InstanceId.ToString();
            Program.LocalService.RaiseCaseCreatedEvent(instance.InstanceId, newCase);
            return newCase.WorkflowInstanceId;
        }

        public void UpdateCase(CaseData caseData, string userName)
        {
            // The id string is parsed back into the instance Guid; a malformed id makes new Guid
            // throw before any event is raised.
            Program.LocalService.RaiseCaseUpdatedEvent(new Guid(caseData.WorkflowInstanceId), caseData, userName);
        }
    }

    /// <summary>
    /// A case workflow's possible next states and all its states, as tables of value,label.
    /// </summary>
    public class TrackingServices : ITrackingServices
    {
        public DataTable GetPossibleTransitions(string workflowInstanceId)
        {
            StateMachineWorkflowInstance instance = new StateMachineWorkflowInstance(Program.Runtime, new Guid(workflowInstanceId));
            // PossibleStateTransitions holds the names of the states reachable from the instance's
            // current state.
            return CreateStatusTable("PossibleTransitions", instance.PossibleStateTransitions);
        }

        public DataTable GetAllTransitions(string workflowInstanceId)
        {
            StateMachineWorkflowInstance instance = new StateMachineWorkflowInstance(Program.Runtime, new Guid(workflowInstanceId));
            List<string> states = new List<string>();
            // instance.States includes every state of the workflow, whatever the current one is.
            foreach (StateActivity state in instance.States)
                states.Add(state.Name);
            return CreateStatusTable("CaseStatuses", states);
        }

        private static DataTable CreateStatusTable(string name, IEnumerable<string> states)
        {
            DataTable table = new DataTable(name);
            table.Columns.Add("value", typeof(string));
            table.Columns.Add("label", typeof(string));
            foreach (string state in states)
                table.Rows.Add(state, state);
            return table;
        }
    }
}
