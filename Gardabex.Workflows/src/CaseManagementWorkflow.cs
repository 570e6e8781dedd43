/*
 * Drives a support case through a Windows Workflow state machine: a CaseCreated event stores the
 * new case, then CaseUpdated events and timers move it among Proposed, Assigned, Postponed and
 * WaitForUserConfirmation until it reaches Solved or Rejected and then ClosedState, which
 * completes the instance. Each external event binds its arguments into the shared caseEvent field,
 * and the code activities that follow in the same branch read the case from there and persist it
 * through CaseDataAccess. Each state except WaitingForNewCase and ClosedState writes its own name
 * as the case status on entry, keyed by workflow instance id, and leaving Solved or Rejected
 * stamps the closing date. In each CaseUpdated branch the update is stored before a named rule
 * condition picks the next state.
 */
namespace Gardabex.Workflows {
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Workflow.Activities;
    using System.Workflow.Activities.Rules;
    using System.Workflow.Runtime;
    using Gardabex.Workflows.ActivityLibrary;
    using Gardabex.DataAccess;
    using System.Workflow.ComponentModel;
	using Gardabex.Datatypes;
    using Gardabex.Exceptions;

    /// <summary>
    /// Transitions as wired in InitializeComponent: CaseCreated moves WaitingForNewCase to
    /// Proposed. After a CaseUpdated, Proposed goes to Assigned when rule "State Equals Assigned"
    /// holds, else to Rejected. Assigned goes to WaitForUserConfirmation under "State Equals Wait 4
    /// Confirmation", else to Postponed, and it returns to Proposed after 4 hours without an
    /// update. Postponed returns to Proposed when its computed delay ends. WaitForUserConfirmation
    /// goes to Solved under "Status Equals Solved", else back to Assigned, and it goes to Solved
    /// after 4 hours with no update. Solved and Rejected move on to ClosedState at once.
    /// </summary>
    public sealed class CaseManagementWorkflow : StateMachineWorkflowActivity {
        #region Activities

        private CodeActivity SetClosedDate2;
        private StateFinalizationActivity stateFinalizationActivity2;
        private CodeActivity setClosedState;
        private StateFinalizationActivity stateFinalizationActivity1;
        private CodeActivity traceEvaluation2;
        private CodeActivity traceEvaluation1;
        private CodeActivity codeActivity6;
        private StateInitializationActivity stateInitializationActivity6;
        private SetStateActivity setStateActivity7;
        private IfElseBranchActivity ifElseBranchActivity6;
        private IfElseBranchActivity ifElseBranchActivity5;
        private IfElseActivity ifElseActivity3;
        private StateActivity Rejected;
        private EventDrivenActivity eventDrivenActivity1;
        private EventDrivenActivity eventDrivenActivity2;
        private StateActivity Solved;
        private StateActivity FinalState;
        private SetStateActivity setStateActivity11;
        private DelayActivity delayActivity4;
        private SetStateActivity setStateActivity12;
        private DelayActivity delayActivity5;
        private CodeActivity codeActivity5;
        private StateInitializationActivity stateInitializationActivity5;
        private HandleExternalEventActivity handleExternalEventActivity2;
        private CodeActivity codeActivity8;
        private CodeActivity codeActivity7;
        private CodeActivity updateCaseDataActivity;
        private SetStateActivity setStateActivity10;
        private SetStateActivity setStateActivity9;
        private IfElseBranchActivity ifElseBranchActivity4;
        private IfElseBranchActivity ifElseBranchActivity3;
        private CodeActivity stateInitialization3;
        private IfElseActivity ifElseActivity2;
        private HandleExternalEventActivity handleExternalEventActivity5;
        private SetStateActivity setStateActivity8;
        private DelayActivity delayActivity3;
        private StateInitializationActivity stateInitializationActivity4;
        private EventDrivenActivity UpdateCaseEvent4;
        private EventDrivenActivity ConfirmationTimeExpiredEvent;
        private StateActivity WaitForUserConfirmation;
        private CodeActivity stateInitializationPostponedState;
        private StateInitializationActivity stateInitializationActivity3;
        private CodeActivity stateInitialization2;
        private StateInitializationActivity stateInitializationActivity2;
        private CodeActivity codeActivity1;
        private StateInitializationActivity stateInitializationActivity1;
        private SetStateActivity setStateActivity1;
        private HandleExternalEventActivity handleExternalEventActivity4;
        private EventDrivenActivity UpdatedCaseEvent2;
        private SetStateActivity setStateActivity3;
        private IfElseBranchActivity ifElseBranchActivity2;
        private IfElseBranchActivity ifElseBranchActivity1;
        private IfElseActivity ifElseActivity1;
        private SetStateActivity setStateActivity2;
        private SetStateActivity setStateActivity4;
        private SetStateActivity setStateActivity5;
        private SetStateActivity setStateActivity6;
        private StateActivity Postponed;
        private EventDrivenActivity TimeElapsedEvent;
        private DelayActivity delayActivity2;
        private StateActivity Assigned;
        private EventDrivenActivity TimeExpirationEvent;
        private DelayActivity delayActivity1;
        private HandleExternalEventActivity handleExternalEventActivity1;
        private StateActivity ClosedState;
        private StateActivity Proposed;
        private EventDrivenActivity NewCaseEvent;
        private EventDrivenActivity UpdateCaseEvent;
        private CodeActivity PersistCaseData;
        private StateActivity WaitingForNewCase;

        #endregion

        #region ParameterInitialization

        /// <summary>
        /// Shared by all branches: every HandleExternalEventActivity binds its "e" argument to this
        /// field, so each CaseCreated or CaseUpdated replaces it. The code activities that follow
        /// read the latest case and user name from it. The postponed delay also reads it, so the
        /// Postponed duration comes from the update that led into that state.
        /// </summary>
        public CaseEventArgs caseEvent;
        public string userName;

        #endregion

        #region Designer generated code

        /// <summary>
        /// Builds the activity tree for each instance: leaf activities first, then branches, states
        /// and finally the workflow itself. Children can only be added while CanModifyActivities is
        /// true, so it is set first and reset last. Target states are given as name strings, so
        /// renaming a state means changing every TargetStateName, InitialStateName and
        /// CompletedStateName that uses it, and the stored status text changes with it. The zero
        /// delays in Solved and Rejected make those states pass straight to ClosedState right after
        /// their initialization.
        /// </summary>
        [DebuggerNonUserCode]
        private void InitializeComponent() {
            this.CanModifyActivities = true;
            RuleConditionReference ruleConditionReference1 = new RuleConditionReference();
            RuleConditionReference ruleConditionReference2 = new RuleConditionReference();
            RuleConditionReference ruleConditionReference3 = new RuleConditionReference();
            ActivityBind activityBind1 = new ActivityBind();
            WorkflowParameterBinding workflowParameterBinding1 = new WorkflowParameterBinding();
            ActivityBind activityBind2 = new ActivityBind();
            WorkflowParameterBinding workflowParameterBinding2 = new WorkflowParameterBinding();
            ActivityBind activityBind3 = new ActivityBind();
            WorkflowParameterBinding workflowParameterBinding3 = new WorkflowParameterBinding();
            WorkflowParameterBinding workflowParameterBinding4 = new WorkflowParameterBinding();
            ActivityBind activityBind4 = new ActivityBind();
            WorkflowParameterBinding workflowParameterBinding5 = new WorkflowParameterBinding();
            this.setStateActivity10 = new SetStateActivity();
            this.setStateActivity9 = new SetStateActivity();
            this.setStateActivity1 = new SetStateActivity();
            this.setStateActivity3 = new SetStateActivity();
            this.setStateActivity5 = new SetStateActivity();
            this.traceEvaluation2 = new CodeActivity();
            this.setStateActivity7 = new SetStateActivity();
            this.traceEvaluation1 = new CodeActivity();
            this.SetClosedDate2 = new CodeActivity();
            this.codeActivity6 = new CodeActivity();
            this.setStateActivity12 = new SetStateActivity();
            this.delayActivity5 = new DelayActivity();
            this.setClosedState = new CodeActivity();
            this.codeActivity5 = new CodeActivity();
            this.setStateActivity11 = new SetStateActivity();
            this.delayActivity4 = new DelayActivity();
            this.ifElseBranchActivity4 = new IfElseBranchActivity();
            this.ifElseBranchActivity3 = new IfElseBranchActivity();
            this.ifElseBranchActivity2 = new IfElseBranchActivity();
            this.ifElseBranchActivity1 = new IfElseBranchActivity();
            this.ifElseBranchActivity6 = new IfElseBranchActivity();
            this.ifElseBranchActivity5 = new IfElseBranchActivity();
            this.stateFinalizationActivity2 = new StateFinalizationActivity();
            this.stateInitializationActivity6 = new StateInitializationActivity();
            this.eventDrivenActivity2 = new EventDrivenActivity();
            this.stateFinalizationActivity1 = new StateFinalizationActivity();
            this.stateInitializationActivity5 = new StateInitializationActivity();
            this.eventDrivenActivity1 = new EventDrivenActivity();
            this.stateInitialization3 = new CodeActivity();
            this.ifElseActivity2 = new IfElseActivity();
            this.codeActivity8 = new CodeActivity();
            this.handleExternalEventActivity5 = new HandleExternalEventActivity();
            this.setStateActivity8 = new SetStateActivity();
            this.delayActivity3 = new DelayActivity();
            this.stateInitializationPostponedState = new CodeActivity();
            this.setStateActivity4 = new SetStateActivity();
            this.delayActivity2 = new DelayActivity();
            this.stateInitialization2 = new CodeActivity();
            this.ifElseActivity1 = new IfElseActivity();
            this.codeActivity7 = new CodeActivity();
            this.handleExternalEventActivity4 = new HandleExternalEventActivity();
            this.setStateActivity2 = new SetStateActivity();
            this.delayActivity1 = new DelayActivity();
            this.codeActivity1 = new CodeActivity();
            this.ifElseActivity3 = new IfElseActivity();
            this.updateCaseDataActivity = new CodeActivity();
            this.handleExternalEventActivity2 = new HandleExternalEventActivity();
            this.setStateActivity6 = new SetStateActivity();
            this.PersistCaseData = new CodeActivity();
            this.handleExternalEventActivity1 = new HandleExternalEventActivity();
            this.Rejected = new StateActivity();
            this.Solved = new StateActivity();
            this.ClosedState = new StateActivity();
            this.stateInitializationActivity4 = new StateInitializationActivity();
            this.UpdateCaseEvent4 = new EventDrivenActivity();
            this.ConfirmationTimeExpiredEvent = new EventDrivenActivity();
            this.stateInitializationActivity3 = new StateInitializationActivity();
            this.TimeElapsedEvent = new EventDrivenActivity();
            this.stateInitializationActivity2 = new StateInitializationActivity();
            this.UpdatedCaseEvent2 = new EventDrivenActivity();
            this.TimeExpirationEvent = new EventDrivenActivity();
            this.stateInitializationActivity1 = new StateInitializationActivity();
            this.UpdateCaseEvent = new EventDrivenActivity();
            this.NewCaseEvent = new EventDrivenActivity();
            this.FinalState = new StateActivity();
            this.WaitForUserConfirmation = new StateActivity();
            this.Postponed = new StateActivity();
            this.Assigned = new StateActivity();
            this.Proposed = new StateActivity();
            this.WaitingForNewCase = new StateActivity();
            // 
            // setStateActivity10
            // 
            this.setStateActivity10.Name = "setStateActivity10";
            this.setStateActivity10.TargetStateName = "Assigned";
            // 
            // setStateActivity9
            // 
            this.setStateActivity9.Name = "setStateActivity9";
            this.setStateActivity9.TargetStateName = "Solved";
            // 
            // setStateActivity1
            // 
            this.setStateActivity1.Name = "setStateActivity1";
            this.setStateActivity1.TargetStateName = "Postponed";
            // 
            // setStateActivity3
            // 
            this.setStateActivity3.Name = "setStateActivity3";
            this.setStateActivity3.TargetStateName = "WaitForUserConfirmation";
            // 
            // setStateActivity5
            // 
            this.setStateActivity5.Name = "setStateActivity5";
            this.setStateActivity5.TargetStateName = "Rejected";
            // 
            // traceEvaluation2
            // 
            this.traceEvaluation2.Name = "traceEvaluation2";
            this.traceEvaluation2.ExecuteCode += new EventHandler(this.traceEvaluation2_ExecuteCode);
            // 
            // setStateActivity7
            // 
            this.setStateActivity7.Name = "setStateActivity7";
            this.setStateActivity7.TargetStateName = "Assigned";
            // 
            // traceEvaluation1
            // 
            this.traceEvaluation1.Name = "traceEvaluation1";
            this.traceEvaluation1.ExecuteCode += new EventHandler(this.traceEvaluation1_ExecuteCode);
            // 
            // SetClosedDate2
            // 
            this.SetClosedDate2.Name = "SetClosedDate2";
            this.SetClosedDate2.ExecuteCode += new EventHandler(this.SetClosedDate2_ExecuteCode);
            // 
            // codeActivity6
            // 
            this.codeActivity6.Name = "codeActivity6";
            this.codeActivity6.ExecuteCode += new EventHandler(this.codeActivity6_ExecuteCode_1);
            // 
            // setStateActivity12
            // 
            this.setStateActivity12.Name = "setStateActivity12";
            this.setStateActivity12.TargetStateName = "ClosedState";
            // 
            // delayActivity5
            // 
            this.delayActivity5.Name = "delayActivity5";
            this.delayActivity5.TimeoutDuration = TimeSpan.Parse("00:00:00");
            // 
            // setClosedState
            // 
            this.setClosedState.Name = "setClosedState";
            this.setClosedState.ExecuteCode += new EventHandler(this.setClosedDate_ExecuteCode);
            // 
            // codeActivity5
            // 
            this.codeActivity5.Name = "codeActivity5";
            this.codeActivity5.ExecuteCode += new EventHandler(this.codeActivity5_ExecuteCode_1);
            // 
            // setStateActivity11
            // 
            this.setStateActivity11.Name = "setStateActivity11";
            this.setStateActivity11.TargetStateName = "ClosedState";
            // 
            // delayActivity4
            // 
            this.delayActivity4.Name = "delayActivity4";
            this.delayActivity4.TimeoutDuration = TimeSpan.Parse("00:00:00");
            // 
            // ifElseBranchActivity4
            // 
            this.ifElseBranchActivity4.Activities.Add(this.setStateActivity10);
            this.ifElseBranchActivity4.Name = "ifElseBranchActivity4";
            // 
            // ifElseBranchActivity3
            // 
            this.ifElseBranchActivity3.Activities.Add(this.setStateActivity9);
            ruleConditionReference1.ConditionName = "Status Equals Solved";
            this.ifElseBranchActivity3.Condition = ruleConditionReference1;
            this.ifElseBranchActivity3.Name = "ifElseBranchActivity3";
            // 
            // ifElseBranchActivity2
            // 
            this.ifElseBranchActivity2.Activities.Add(this.setStateActivity1);
            this.ifElseBranchActivity2.Name = "ifElseBranchActivity2";
            // 
            // ifElseBranchActivity1
            // 
            this.ifElseBranchActivity1.Activities.Add(this.setStateActivity3);
            ruleConditionReference2.ConditionName = "State Equals Wait 4 Confirmation";
            this.ifElseBranchActivity1.Condition = ruleConditionReference2;
            this.ifElseBranchActivity1.Name = "ifElseBranchActivity1";
            // 
            // ifElseBranchActivity6
            // 
            this.ifElseBranchActivity6.Activities.Add(this.traceEvaluation2);
            this.ifElseBranchActivity6.Activities.Add(this.setStateActivity5);
            this.ifElseBranchActivity6.Name = "ifElseBranchActivity6";
            // 
            // ifElseBranchActivity5
            // 
            this.ifElseBranchActivity5.Activities.Add(this.traceEvaluation1);
            this.ifElseBranchActivity5.Activities.Add(this.setStateActivity7);
            ruleConditionReference3.ConditionName = "State Equals Assigned";
            this.ifElseBranchActivity5.Condition = ruleConditionReference3;
            this.ifElseBranchActivity5.Name = "ifElseBranchActivity5";
            // 
            // stateFinalizationActivity2
            // 
            this.stateFinalizationActivity2.Activities.Add(this.SetClosedDate2);
            this.stateFinalizationActivity2.Name = "stateFinalizationActivity2";
            // 
            // stateInitializationActivity6
            // 
            this.stateInitializationActivity6.Activities.Add(this.codeActivity6);
            this.stateInitializationActivity6.Name = "stateInitializationActivity6";
            // 
            // eventDrivenActivity2
            // 
            this.eventDrivenActivity2.Activities.Add(this.delayActivity5);
            this.eventDrivenActivity2.Activities.Add(this.setStateActivity12);
            this.eventDrivenActivity2.Name = "eventDrivenActivity2";
            // 
            // stateFinalizationActivity1
            // 
            this.stateFinalizationActivity1.Activities.Add(this.setClosedState);
            this.stateFinalizationActivity1.Name = "stateFinalizationActivity1";
            // 
            // stateInitializationActivity5
            // 
            this.stateInitializationActivity5.Activities.Add(this.codeActivity5);
            this.stateInitializationActivity5.Name = "stateInitializationActivity5";
            // 
            // eventDrivenActivity1
            // 
            this.eventDrivenActivity1.Activities.Add(this.delayActivity4);
            this.eventDrivenActivity1.Activities.Add(this.setStateActivity11);
            this.eventDrivenActivity1.Name = "eventDrivenActivity1";
            // 
            // stateInitialization3
            // 
            this.stateInitialization3.Name = "stateInitialization3";
            this.stateInitialization3.ExecuteCode += new EventHandler(this.stateInitialization3_ExecuteCode);
            // 
            // ifElseActivity2
            // 
            this.ifElseActivity2.Activities.Add(this.ifElseBranchActivity3);
            this.ifElseActivity2.Activities.Add(this.ifElseBranchActivity4);
            this.ifElseActivity2.Name = "ifElseActivity2";
            // 
            // codeActivity8
            // 
            this.codeActivity8.Name = "codeActivity8";
            this.codeActivity8.ExecuteCode += new EventHandler(this.codeActivity8_ExecuteCode);
            // 
            // handleExternalEventActivity5
            // 
            this.handleExternalEventActivity5.EventName = "CaseUpdated";
            this.handleExternalEventActivity5.InterfaceType = typeof(ICaseManagementLocalService);
            this.handleExternalEventActivity5.Name = "handleExternalEventActivity5";
            activityBind1.Name = "CaseManagementWorkflow";
            activityBind1.Path = "caseEvent";
            workflowParameterBinding1.ParameterName = "e";
            workflowParameterBinding1.SetBinding(WorkflowParameterBinding.ValueProperty, activityBind1);
            this.handleExternalEventActivity5.ParameterBindings.Add(workflowParameterBinding1);
            // 
            // setStateActivity8
            // 
            this.setStateActivity8.Name = "setStateActivity8";
            this.setStateActivity8.TargetStateName = "Solved";
            // 
            // delayActivity3
            // 
            this.delayActivity3.Name = "delayActivity3";
            this.delayActivity3.TimeoutDuration = TimeSpan.Parse("04:00:00");
            // 
            // stateInitializationPostponedState
            // 
            this.stateInitializationPostponedState.Name = "stateInitializationPostponedState";
            this.stateInitializationPostponedState.ExecuteCode += new EventHandler(this.stateInitializationPostponedState_ExecuteCode);
            // 
            // setStateActivity4
            // 
            this.setStateActivity4.Name = "setStateActivity4";
            this.setStateActivity4.TargetStateName = "Proposed";
            // 
            // delayActivity2
            // 
            this.delayActivity2.Name = "delayActivity2";
            this.delayActivity2.TimeoutDuration = TimeSpan.Parse("00:00:00");
            this.delayActivity2.InitializeTimeoutDuration += new EventHandler(this.delayActivity2_InitializeTimeoutDuration);
            // 
            // stateInitialization2
            // 
            this.stateInitialization2.Name = "stateInitialization2";
            this.stateInitialization2.ExecuteCode += new EventHandler(this.stateInitialization2_ExecuteCode);
            // 
            // ifElseActivity1
            // 
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity1);
            this.ifElseActivity1.Activities.Add(this.ifElseBranchActivity2);
            this.ifElseActivity1.Name = "ifElseActivity1";
            // 
            // codeActivity7
            // 
            this.codeActivity7.Name = "codeActivity7";
            this.codeActivity7.ExecuteCode += new EventHandler(this.codeActivity7_ExecuteCode);
            // 
            // handleExternalEventActivity4
            // 
            this.handleExternalEventActivity4.EventName = "CaseUpdated";
            this.handleExternalEventActivity4.InterfaceType = typeof(ICaseManagementLocalService);
            this.handleExternalEventActivity4.Name = "handleExternalEventActivity4";
            activityBind2.Name = "CaseManagementWorkflow";
            activityBind2.Path = "caseEvent";
            workflowParameterBinding2.ParameterName = "e";
            workflowParameterBinding2.SetBinding(WorkflowParameterBinding.ValueProperty, activityBind2);
            this.handleExternalEventActivity4.ParameterBindings.Add(workflowParameterBinding2);
            // 
            // setStateActivity2
            // 
            this.setStateActivity2.Name = "setStateActivity2";
            this.setStateActivity2.TargetStateName = "Proposed";
            // 
            // delayActivity1
            // 
            this.delayActivity1.Name = "delayActivity1";
            this.delayActivity1.TimeoutDuration = TimeSpan.Parse("04:00:00");
            // 
            // codeActivity1
            // 
            this.codeActivity1.Name = "codeActivity1";
            this.codeActivity1.ExecuteCode += new EventHandler(this.codeActivity1_ExecuteCode);
            // 
            // ifElseActivity3
            // 
            this.ifElseActivity3.Activities.Add(this.ifElseBranchActivity5);
            this.ifElseActivity3.Activities.Add(this.ifElseBranchActivity6);
            this.ifElseActivity3.Name = "ifElseActivity3";
            // 
            // updateCaseDataActivity
            // 
            this.updateCaseDataActivity.Name = "updateCaseDataActivity";
            this.updateCaseDataActivity.ExecuteCode += new EventHandler(this.codeActivity6_ExecuteCode);
            // 
            // handleExternalEventActivity2
            // 
            this.handleExternalEventActivity2.EventName = "CaseUpdated";
            this.handleExternalEventActivity2.InterfaceType = typeof(ICaseManagementLocalService);
            this.handleExternalEventActivity2.Name = "handleExternalEventActivity2";
            activityBind3.Name = "CaseManagementWorkflow";
            activityBind3.Path = "caseEvent";
            workflowParameterBinding3.ParameterName = "e";
            workflowParameterBinding3.SetBinding(WorkflowParameterBinding.ValueProperty, activityBind3);
            workflowParameterBinding4.ParameterName = "sender";
            this.handleExternalEventActivity2.ParameterBindings.Add(workflowParameterBinding3);
            this.handleExternalEventActivity2.ParameterBindings.Add(workflowParameterBinding4);
            // 
            // setStateActivity6
            // 
            this.setStateActivity6.Name = "setStateActivity6";
            this.setStateActivity6.TargetStateName = "Proposed";
            // 
            // PersistCaseData
            // 
            this.PersistCaseData.Name = "PersistCaseData";
            this.PersistCaseData.ExecuteCode += new EventHandler(this.PersistCaseData_ExecuteCode);
            // 
            // handleExternalEventActivity1
            // 
            this.handleExternalEventActivity1.EventName = "CaseCreated";
            this.handleExternalEventActivity1.InterfaceType = typeof(ICaseManagementLocalService);
            this.handleExternalEventActivity1.Name = "handleExternalEventActivity1";
            activityBind4.Name = "CaseManagementWorkflow";
            activityBind4.Path = "caseEvent";
            workflowParameterBinding5.ParameterName = "e";
            workflowParameterBinding5.SetBinding(WorkflowParameterBinding.ValueProperty, activityBind4);
            this.handleExternalEventActivity1.ParameterBindings.Add(workflowParameterBinding5);
            this.handleExternalEventActivity1.Invoked += new EventHandler<ExternalDataEventArgs>(this.handleExternalEventActivity1_Invoked);
            // 
            // Rejected
            // 
            this.Rejected.Activities.Add(this.eventDrivenActivity2);
            this.Rejected.Activities.Add(this.stateInitializationActivity6);
            this.Rejected.Activities.Add(this.stateFinalizationActivity2);
            this.Rejected.Description = "Proposed case is rejected for some reason";
            this.Rejected.Name = "Rejected";
            // 
            // Solved
            // 
            this.Solved.Activities.Add(this.eventDrivenActivity1);
            this.Solved.Activities.Add(this.stateInitializationActivity5);
            this.Solved.Activities.Add(this.stateFinalizationActivity1);
            this.Solved.Name = "Solved";
            // 
            // ClosedState
            // 
            this.ClosedState.Name = "ClosedState";
            // 
            // stateInitializationActivity4
            // 
            this.stateInitializationActivity4.Activities.Add(this.stateInitialization3);
            this.stateInitializationActivity4.Name = "stateInitializationActivity4";
            // 
            // UpdateCaseEvent4
            // 
            this.UpdateCaseEvent4.Activities.Add(this.handleExternalEventActivity5);
            this.UpdateCaseEvent4.Activities.Add(this.codeActivity8);
            this.UpdateCaseEvent4.Activities.Add(this.ifElseActivity2);
            this.UpdateCaseEvent4.Name = "UpdateCaseEvent4";
            // 
            // ConfirmationTimeExpiredEvent
            // 
            this.ConfirmationTimeExpiredEvent.Activities.Add(this.delayActivity3);
            this.ConfirmationTimeExpiredEvent.Activities.Add(this.setStateActivity8);
            this.ConfirmationTimeExpiredEvent.Name = "ConfirmationTimeExpiredEvent";
            // 
            // stateInitializationActivity3
            // 
            this.stateInitializationActivity3.Activities.Add(this.stateInitializationPostponedState);
            this.stateInitializationActivity3.Name = "stateInitializationActivity3";
            // 
            // TimeElapsedEvent
            // 
            this.TimeElapsedEvent.Activities.Add(this.delayActivity2);
            this.TimeElapsedEvent.Activities.Add(this.setStateActivity4);
            this.TimeElapsedEvent.Name = "TimeElapsedEvent";
            // 
            // stateInitializationActivity2
            // 
            this.stateInitializationActivity2.Activities.Add(this.stateInitialization2);
            this.stateInitializationActivity2.Name = "stateInitializationActivity2";
            // 
            // UpdatedCaseEvent2
            // 
            this.UpdatedCaseEvent2.Activities.Add(this.handleExternalEventActivity4);
            this.UpdatedCaseEvent2.Activities.Add(this.codeActivity7);
            this.UpdatedCaseEvent2.Activities.Add(this.ifElseActivity1);
            this.UpdatedCaseEvent2.Name = "UpdatedCaseEvent2";
            // 
            // TimeExpirationEvent
            // 
            this.TimeExpirationEvent.Activities.Add(this.delayActivity1);
            this.TimeExpirationEvent.Activities.Add(this.setStateActivity2);
            this.TimeExpirationEvent.Name = "TimeExpirationEvent";
            // 
            // stateInitializationActivity1
            // 
            this.stateInitializationActivity1.Activities.Add(this.codeActivity1);
            this.stateInitializationActivity1.Name = "stateInitializationActivity1";
            // 
            // UpdateCaseEvent
            // 
            this.UpdateCaseEvent.Activities.Add(this.handleExternalEventActivity2);
            this.UpdateCaseEvent.Activities.Add(this.updateCaseDataActivity);
            this.UpdateCaseEvent.Activities.Add(this.ifElseActivity3);
            this.UpdateCaseEvent.Description = "Updated Case event process flow";
            this.UpdateCaseEvent.Name = "UpdateCaseEvent";
            // 
            // NewCaseEvent
            // 
            this.NewCaseEvent.Activities.Add(this.handleExternalEventActivity1);
            this.NewCaseEvent.Activities.Add(this.PersistCaseData);
            this.NewCaseEvent.Activities.Add(this.setStateActivity6);
            this.NewCaseEvent.Name = "NewCaseEvent";
            // 
            // FinalState
            // 
            this.FinalState.Activities.Add(this.ClosedState);
            this.FinalState.Activities.Add(this.Solved);
            this.FinalState.Activities.Add(this.Rejected);
            this.FinalState.Name = "FinalState";
            // 
            // WaitForUserConfirmation
            // 
            this.WaitForUserConfirmation.Activities.Add(this.ConfirmationTimeExpiredEvent);
            this.WaitForUserConfirmation.Activities.Add(this.UpdateCaseEvent4);
            this.WaitForUserConfirmation.Activities.Add(this.stateInitializationActivity4);
            this.WaitForUserConfirmation.Name = "WaitForUserConfirmation";
            // 
            // Postponed
            // 
            this.Postponed.Activities.Add(this.TimeElapsedEvent);
            this.Postponed.Activities.Add(this.stateInitializationActivity3);
            this.Postponed.Name = "Postponed";
            // 
            // Assigned
            // 
            this.Assigned.Activities.Add(this.TimeExpirationEvent);
            this.Assigned.Activities.Add(this.UpdatedCaseEvent2);
            this.Assigned.Activities.Add(this.stateInitializationActivity2);
            this.Assigned.Name = "Assigned";
            // 
            // Proposed
            // 
            this.Proposed.Activities.Add(this.UpdateCaseEvent);
            this.Proposed.Activities.Add(this.stateInitializationActivity1);
            this.Proposed.Name = "Proposed";
            // 
            // WaitingForNewCase
            // 
            this.WaitingForNewCase.Activities.Add(this.NewCaseEvent);
            this.WaitingForNewCase.Name = "WaitingForNewCase";
            // 
            // CaseManagementWorkflow
            // 
            this.Activities.Add(this.WaitingForNewCase);
            this.Activities.Add(this.Proposed);
            this.Activities.Add(this.Assigned);
            this.Activities.Add(this.Postponed);
            this.Activities.Add(this.WaitForUserConfirmation);
            this.Activities.Add(this.FinalState);
            this.CompletedStateName = "ClosedState";
            this.DynamicUpdateCondition = null;
            this.InitialStateName = "WaitingForNewCase";
            this.Name = "CaseManagementWorkflow";
            this.CanModifyActivities = false;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The tree must exist before the runtime schedules the instance, so InitializeComponent
        /// runs here, and the instance then starts in WaitingForNewCase.
        /// </summary>
        public CaseManagementWorkflow() {
					InitializeComponent();
				}

        #endregion
        
        //PersistNewCase
        private void PersistCaseData_ExecuteCode(object sender, EventArgs e) {
            // The new id is written back onto the event's case object, so later steps in this
            // instance see the stored id. A failure is logged and rethrown, which stops the move
            // to Proposed.
            try {
                Console.WriteLine("PersistCaseData_ExecuteCode");
                CaseDataAccess ca = new CaseDataAccess();
                CaseData cd = caseEvent.Case;
                int newCaseId = ca.CreateCaseData(cd);
                cd.IdTicket = newCaseId;
            }
            catch (Exception ex) {
                String exceptionMessage = "Persistence Problems on CreateCaseData, inner exception message: " + ex.Message + "\n StackTrace: " + ex.StackTrace.ToString();
                Console.WriteLine(exceptionMessage);
                EventLog.WriteEntry("Gardabex", exceptionMessage, EventLogEntryType.Error);
                throw new Gardabex.Exceptions.GardabexException(exceptionMessage, ex);
            }

        }

        //OpenStateInit
        private void OpenStateInit_ExecuteCode(object sender, EventArgs e) {
            Console.WriteLine("Initialize Open state");
            EventLog.WriteEntry("Gardabex", "Initialize Open State for instance: " + this.WorkflowInstanceId);
        }

        //ProcessDataHandler
        private void ProcessDataHandler_ExecuteCode(object sender, EventArgs e) {
            Console.WriteLine("Initialize Processing state");
            EventLog.WriteEntry("Gardabex", "Initialize Process Data State for instance: " + this.WorkflowInstanceId);
        }

        //stateInitialization1
        private void codeActivity1_ExecuteCode(object sender, EventArgs e) {
            Console.WriteLine("codeActivity1_ExecuteCode");
            Console.WriteLine("State initialization proposed");
            // Every state initialization records CurrentStateName against the workflow instance
            // id, so the stored status name is the state name as declared in the designer code.
            // Renaming a state changes the stored value.
            UpdateCaseStatus(this.WorkflowInstanceId.ToString(), CurrentStateName);
        }

        private void codeActivity2_ExecuteCode(object sender, EventArgs e) {
            Console.WriteLine("codeActivity2_ExecuteCode");
            Console.WriteLine("State initialization assigned");
            UpdateCaseStatus(this.WorkflowInstanceId.ToString(), CurrentStateName);
        }

        private void codeActivity3_ExecuteCode(object sender, EventArgs e) {
            Console.WriteLine("codeActivity3_ExecuteCode");
            UpdateCaseStatus(this.WorkflowInstanceId.ToString(), CurrentStateName);
        }

        //NewCaseEvent
        private void handleExternalEventActivity1_Invoked(object sender, ExternalDataEventArgs e) {
            // Logs receipt of CaseCreated under the instance id. Storing the case is left to the
            // PersistCaseData activity that follows in the same branch.
            Console.WriteLine("handleExternalEventActivity1_Invoked");
            EventLog.WriteEntry("Gardabex", "Case: " + this.WorkflowInstanceId + " handle activity en Waiting4NewCase");
        }

        //UpdateCaseEvent
        private void handleExternalEventActivity2_Invoked(object sender, ExternalDataEventArgs e) {
            Console.WriteLine("handleExternalEventActivity2_Invoked");
        }

        private void handleExternalEventActivity3_Invoked(object sender, ExternalDataEventArgs e) {
            Console.WriteLine("handleExternalEventActivity3_Invoked");
        }

        //delayActivity2
        //Control activity, set postponed duration time
        private void delayActivity2_InitializeTimeoutDuration(object sender, EventArgs e) {
            DateTime?assignedDate; 
            // Runs each time Postponed is entered, so the delay always uses the case data from the
            // latest CaseUpdated event. With no case attached, the state cannot be given a
            // duration and the delay setup throws.
            if (this.caseEvent.Case != null) {
                assignedDate = this.caseEvent.Case.PostponedDate;
            }
            else {
                EventLog.WriteEntry("Gardabex", "Postponed state, Delay initialization time, failed. Case postponed date is null", EventLogEntryType.Error);
                throw new ArgumentException("Postponed state, Delay initialization time, failed");
            }

            // The wait is the time left until the postponed date, clamped to zero, so a date
            // already in the past fires the delay at once and the case goes back to Proposed.
            // Example: postponed for 10:00 and entered at 09:30 gives a 30 minute delay; entered
            // at 10:15 gives zero.
            long elapsedTicks = caseEvent.Case.PostponedDate.Ticks - DateTime.Now.Ticks;
            if (elapsedTicks < 0) elapsedTicks = 0;
            TimeSpan delayTime = new TimeSpan(elapsedTicks);

            DelayActivity delay = sender as DelayActivity;

            // The handler sets the timeout on the delay instance that raised the event, replacing
            // the zero duration set at design time.
            delay.TimeoutDuration = delayTime;
        }

        //codeActivity6 (UpdateCaseData)
        private void codeActivity6_ExecuteCode(object sender, EventArgs e) {
            // Despite its name, this handler is attached to updateCaseDataActivity in Proposed,
            // not to codeActivity6, which belongs to Rejected.
            Console.WriteLine("codeActivity6_ExecuteCode");

            // Data is written before the if/else reads the status, so the update is stored
            // whichever state comes next.
            UpdateCaseData(this.caseEvent.Case, caseEvent.UserName);
        }

        /// <summary>
        /// Creates a new CaseDataAccess for each call and writes the status for the row keyed by
        /// the instance id. It has no try/catch, unlike UpdateCaseData and SetClosedDate, so a data
        /// access exception reaches the workflow unwrapped and unlogged.
        /// </summary>
        private void UpdateCaseStatus(string wid, string status) {
            CaseDataAccess ca = new CaseDataAccess();
            ca.UpdateCaseStatus(wid, status);
        }

        //codeActivity7 confirm
        private void codeActivity7_ExecuteCode(object sender, EventArgs e) {
            // Runs in Assigned after CaseUpdated. It stores the update before the rule check
            // chooses between WaitForUserConfirmation and Postponed, so the Postponed delay sees
            // the case that was just stored.
            Console.WriteLine("codeActivity7_ExecuteCode");
            UpdateCaseData(this.caseEvent.Case, caseEvent.UserName);
        }

        //codeActivity8 confirm
        private void codeActivity8_ExecuteCode(object sender, EventArgs e) {
            // Runs in WaitForUserConfirmation after CaseUpdated. It stores the update before the
            // rule check sends the case to Solved or back to Assigned.
            Console.WriteLine("codeActivity8_ExecuteCode");
            UpdateCaseData(this.caseEvent.Case, caseEvent.UserName);
        }

        //UpdateCaseData
        private void UpdateCaseData(CaseData data, String userId) {
            // Any persistence failure is written to the event log and rethrown wrapped in
            // GardabexException, which faults the running activity.
            try {
                // The user id passed in is caseEvent.UserName from the latest event, not the
                // userName field.
                CaseDataAccess ca = new CaseDataAccess();
                ca.UpdateCaseData(data, userId);
            }
            catch (Exception ex) {
                String exceptionMessage = "Persistence Problems on UpdateCaseData, inner exception message: " + ex.Message + "\n " + ex.StackTrace.ToString();
                Console.WriteLine(exceptionMessage);
                EventLog.WriteEntry("Gardabex", exceptionMessage);
                throw new Gardabex.Exceptions.GardabexException(exceptionMessage, ex);
            }
        }

        //codeActivity6
        void codeActivity6_ExecuteCode_1(object sender, EventArgs e) {
            // Initialization of Rejected, so the status written is "Rejected". Because ClosedState
            // has no initialization of its own, this remains the last status stored when the
            // instance completes.
            Console.WriteLine("codeActivity5_ExecuteCode");
            Console.WriteLine("state initialization rejected");
            UpdateCaseStatus(this.WorkflowInstanceId.ToString(), CurrentStateName);
        }

        //codeActivity5
        void codeActivity5_ExecuteCode_1(object sender, EventArgs e) {
            // Initialization of Solved. As with Rejected, the zero delay then moves to ClosedState
            // and this stays the final stored status.
            Console.WriteLine("codeActivity5_ExecuteCode");
            Console.WriteLine("state initialization solved");
            UpdateCaseStatus(this.WorkflowInstanceId.ToString(), CurrentStateName);
        }

        //traceEvaluation1
        private void traceEvaluation1_ExecuteCode(object sender, EventArgs e) {
            // Console trace only. It runs in the Proposed branch that leads to Assigned, before
            // the transition.
            Console.WriteLine("traceEvaluation1_ExecuteCode");
        }

        //traceEvaluation2
        private void traceEvaluation2_ExecuteCode(object sender, EventArgs e) {
            // Console trace only. It runs in the else branch of Proposed that leads to Rejected.
            Console.WriteLine("traceEvaluation2_ExecuteCode");
        }

        //stateInitialization3
        private void stateInitialization3_ExecuteCode(object sender, System.EventArgs e) {
            // Runs on each entry to WaitForUserConfirmation, including re-entries. Entering the
            // state again rearms its 4 hour delay.
            Console.WriteLine("State initialization waiting4confirmation");
            UpdateCaseStatus(this.WorkflowInstanceId.ToString(), CurrentStateName);
        }
        
        // stateInitialization2
        private void stateInitialization2_ExecuteCode(object sender, System.EventArgs e) {
            // Runs on each entry to Assigned, whether the case comes from Proposed or back from
            // WaitForUserConfirmation. Entering the state again rearms its 4 hour delay.
            Console.WriteLine("State initialization assigned");
            UpdateCaseStatus(this.WorkflowInstanceId.ToString(), CurrentStateName);
        }

        //stateInitializationPostponed
        private void stateInitializationPostponedState_ExecuteCode(object sender, System.EventArgs e) {
            // Runs on entry to Postponed. The delay that returns the case to Proposed has its
            // duration set separately by delayActivity2_InitializeTimeoutDuration.
            Console.WriteLine("State initialization postponed");
            UpdateCaseStatus(this.WorkflowInstanceId.ToString(), CurrentStateName);
        }

        private void setClosedDate_ExecuteCode(object sender, System.EventArgs e)
        {
            // Finalization of Solved. It runs when the zero delay takes the case to ClosedState,
            // so the closed date is stamped just before the instance completes.
            SetClosedDate(this.WorkflowInstanceId.ToString());
        }

        /// <summary>
        /// The closing date row is looked up by workflow instance id, the same key used for status
        /// updates.
        /// </summary>
        private void SetClosedDate(string wid)
        {
            // A new CaseDataAccess is created per call. Any failure is logged to the event log and
            // rethrown as GardabexException, so the instance faults without reaching ClosedState.
            try {
                CaseDataAccess ca = new CaseDataAccess();
                ca.UpdateCaseClosedDate(wid);
            }
            catch (Exception ex) {
                String exceptionMessage = "Persistence Problems on UpdateCaseClosedDate, inner exception message: " + ex.Message + "\n " + ex.StackTrace.ToString();
                Console.WriteLine(exceptionMessage);
                EventLog.WriteEntry("Gardabex", exceptionMessage);
                throw new Gardabex.Exceptions.GardabexException(exceptionMessage, ex);
            }
        }

        private void SetClosedDate2_ExecuteCode(object sender, System.EventArgs e)
        {
            // Finalization of Rejected. It does the same closing-date update as Solved, keyed by
            // the same instance id.
            SetClosedDate(this.WorkflowInstanceId.ToString());
        }
    }
}
