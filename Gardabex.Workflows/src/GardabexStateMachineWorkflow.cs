/*
 * Defines a Windows Workflow Foundation state machine whose single empty state is its initial
 * state; it names no completed state.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.Runtime;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using Gardabex.Workflows.ActivityLibrary;


namespace Gardabex.Workflows
{
    public sealed class GardabexStateMachineWorkflow : StateMachineWorkflowActivity
    {
        /// <summary>
        /// The only state. InitializeComponent adds it to Activities and sets InitialStateName to
        /// the same string as its Name, so those two strings must stay equal.
        /// </summary>
        private StateActivity GardabexStateMachineWorkflowInitialState;

        /// <summary>
        /// Public so bindings in the workflow can read the received event data.
        /// </summary>
        public CaseEventArgs caseEvent;
        public string userName;

        #region Construction

        /// <summary>
        /// The constructor
        /// </summary>
        public GardabexStateMachineWorkflow()
        {
            InitializeComponent();
        }
        #endregion

        #region Designer generated code

        /// <summary>
        /// The activity tree is built only between setting CanModifyActivities to true and setting
        /// it back to false.
        /// </summary>
        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            this.GardabexStateMachineWorkflowInitialState = new StateActivity();
            this.GardabexStateMachineWorkflowInitialState.Name = "GardabexStateMachineWorkflowInitialState";
            this.Activities.Add(this.GardabexStateMachineWorkflowInitialState);
            this.CompletedStateName = null;
            this.DynamicUpdateCondition = null;
            this.InitialStateName = "GardabexStateMachineWorkflowInitialState";
            this.Name = "GardabexStateMachineWorkflow";
            this.CanModifyActivities = false;
        }
        #endregion
    }
}
