/*
 * Builds a three-state machine in code. WaitingForCase waits for the case-created event and moves
 * to Open. Open waits for the case-updated event, runs prepareMail and then sendMail, and moves to
 * Mailed, the completed state. Both event handlers write their event argument into the caseEvent
 * field, so prepareMail sees the latest update. prepareMail fills the same sendMail instance that
 * runs right after it in the Open branch.
 */
using System;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using Gardabex.Workflow.ActivityLibrary;
using Gardabex.Workflows;
using Gardabex.Workflows.ActivityLibrary;

namespace Gardabex.Examples
{
    /// <summary>
    /// A small case workflow built from the activity library: HandleCaseOpenedEvent stores the
    /// new case, HandleCaseUpdatedEvent stores its update, and SendMailActivity mails the update
    /// to the case's requester.
    /// </summary>
    public sealed class CaseMailWorkflow : StateMachineWorkflowActivity
    {
        /// <summary>
        /// Written by each handler through its parameter binding. After the update event it holds
        /// the updated case.
        /// </summary>
        public CaseEventArgs caseEvent;
        /// <summary>
        /// Kept as a field so prepareMail_ExecuteCode can set the properties of the exact activity
        /// placed in the Open branch.
        /// </summary>
        private SendMailActivity sendMail = new SendMailActivity();

        public CaseMailWorkflow()
        {
            // Child activities can only be added while CanModifyActivities is true, so it is
            // switched off again only after every state is in place.
            this.CanModifyActivities = true;
            this.Name = "CaseMailWorkflow";
            CodeActivity prepareMail = new CodeActivity();
            prepareMail.Name = "prepareMail";
            prepareMail.ExecuteCode += new EventHandler(this.prepareMail_ExecuteCode);
            this.Activities.Add(CreateState("WaitingForCase", "Open", new HandleCaseOpenedEvent()));
            this.Activities.Add(CreateState("Open", "Mailed", new HandleCaseUpdatedEvent(), prepareMail, sendMail));
            StateActivity mailed = new StateActivity();
            mailed.Name = "Mailed";
            this.Activities.Add(mailed);
            this.InitialStateName = "WaitingForCase";
            // Mailed has no activities, so entering it completes the workflow.
            this.CompletedStateName = "Mailed";
            this.CanModifyActivities = false;
        }

        /// <summary>
        /// A state that waits for handler's event (bound to caseEvent), runs the activities
        /// and moves to next.
        /// </summary>
        private StateActivity CreateState(string name, string next, HandleExternalEventActivity handler, params Activity[] activities)
        {
            ActivityBind bind = new ActivityBind();
            // The bind name must equal this workflow's Name, "CaseMailWorkflow", for the path to
            // resolve to this instance's caseEvent.
            bind.Name = "CaseMailWorkflow";
            bind.Path = "caseEvent";
            WorkflowParameterBinding binding = new WorkflowParameterBinding();
            binding.ParameterName = "e";
            binding.SetBinding(WorkflowParameterBinding.ValueProperty, bind);
            handler.ParameterBindings.Add(binding);

            EventDrivenActivity branch = new EventDrivenActivity();
            branch.Name = name + "Event";
            branch.Activities.Add(handler);
            // The handler is added first because an EventDrivenActivity must start with its event
            // activity. The given activities follow, and SetState comes last so the state changes
            // only after they ran.
            foreach (Activity activity in activities)
                branch.Activities.Add(activity);
            SetStateActivity setState = new SetStateActivity();
            setState.Name = "setState" + next;
            setState.TargetStateName = next;
            branch.Activities.Add(setState);

            StateActivity state = new StateActivity();
            state.Name = name;
            state.Activities.Add(branch);
            return state;
        }

        private void prepareMail_ExecuteCode(object sender, EventArgs e)
        {
            sendMail.To = caseEvent.Case.Requester;
            sendMail.Subject = "Case " + caseEvent.Case.IdTicket + " updated";
            // IsBodyHtml is set because the body is built as HTML. For a ticket 42 the subject
            // reads "Case 42 updated".
            sendMail.Body = "<p>Case <b>" + caseEvent.Case.Subject + "</b> is now " + caseEvent.Case.CaseStatus + ".</p>";
            sendMail.IsBodyHtml = true;
        }
    }
}
