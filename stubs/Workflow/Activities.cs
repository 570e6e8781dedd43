// Stand-in for Windows Workflow Foundation 3, System.Workflow.Activities: the state machine
// activities (StateMachineWorkflowActivity, StateActivity, EventDriven, StateInitialization and
// StateFinalization, SetState), CodeActivity, IfElse, Delay, HandleExternalEventActivity, the
// external data exchange (ExternalDataExchangeService, ExternalDataEventArgs) and
// StateMachineWorkflowInstance. The engine that runs them is in Runtime.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;

namespace System.Workflow.Activities {
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute { }

    [Serializable]
    public class ExternalDataEventArgs : EventArgs {
        public ExternalDataEventArgs(Guid instanceId) { InstanceId = instanceId; }
        public Guid InstanceId { get; set; }
        /// <summary>Kept for callers; the stand-in always delivers synchronously.</summary>
        public bool WaitForIdle { get; set; }
    }

    /// <summary>Thrown to the raiser of an event that no waiting activity of the instance can take.</summary>
    public class EventDeliveryFailedException : SystemException {
        public EventDeliveryFailedException(string message) : base(message) { }
    }

    public class SequenceActivity : CompositeActivity {
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) {
            foreach (Activity a in Activities) executionContext.Run(a);
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Its first activity (HandleExternalEventActivity or DelayActivity) starts it; the engine runs the rest.</summary>
    public sealed class EventDrivenActivity : SequenceActivity { }
    public sealed class StateInitializationActivity : SequenceActivity { }
    public sealed class StateFinalizationActivity : SequenceActivity { }

    public sealed class IfElseBranchActivity : SequenceActivity {
        public ActivityCondition Condition { get; set; }
    }

    /// <summary>Runs the first branch whose Condition holds; a branch without Condition is the else.</summary>
    public sealed class IfElseActivity : CompositeActivity {
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) {
            foreach (IfElseBranchActivity branch in Activities)
                if (branch.Condition == null || branch.Condition.Evaluate(branch, executionContext)) {
                    executionContext.Run(branch);
                    break;
                }
            return ActivityExecutionStatus.Closed;
        }
    }

    public sealed class CodeActivity : Activity {
        public event EventHandler ExecuteCode;
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) {
            if (ExecuteCode != null) ExecuteCode(this, EventArgs.Empty);
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>The state moves when the running sequence (event branch or initialization) ends.</summary>
    public sealed class SetStateActivity : Activity {
        public string TargetStateName { get; set; }
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) {
            executionContext.TargetStateName = TargetStateName;
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>Only as the first activity of an EventDrivenActivity: the engine arms a timer on entering the state.</summary>
    public sealed class DelayActivity : Activity {
        public TimeSpan TimeoutDuration { get; set; }
        public event EventHandler InitializeTimeoutDuration;
        internal TimeSpan Initialize() {
            if (InitializeTimeoutDuration != null) InitializeTimeoutDuration(this, EventArgs.Empty);
            return TimeoutDuration;
        }
    }

    /// <summary>Only as the first activity of an EventDrivenActivity: the engine delivers the event to it.</summary>
    public class HandleExternalEventActivity : Activity {
        private readonly WorkflowParameterBindingCollection parameterBindings = new WorkflowParameterBindingCollection();

        public virtual string EventName { get; set; }
        public virtual Type InterfaceType { get; set; }
        public WorkflowParameterBindingCollection ParameterBindings { get { return parameterBindings; } }
        public event EventHandler<ExternalDataEventArgs> Invoked;

        protected virtual void OnInvoked(EventArgs e) {
            if (Invoked != null) Invoked(this, e as ExternalDataEventArgs);
        }

        /// <summary>Binds "sender" and "e" to the members their ActivityBinds name, then OnInvoked.</summary>
        internal void Deliver(object sender, ExternalDataEventArgs e) {
            foreach (WorkflowParameterBinding binding in parameterBindings) {
                ActivityBind bind = binding.GetBinding(WorkflowParameterBinding.ValueProperty);
                if (bind != null) bind.SetRuntimeValue(this, binding.ParameterName == "sender" ? sender : e);
            }
            OnInvoked(e);
        }
    }

    public class StateActivity : CompositeActivity {
        internal bool IsLeaf {
            get { foreach (Activity a in Activities) if (a is StateActivity) return false; return true; }
        }
        internal T Find<T>() where T : Activity {
            foreach (Activity a in Activities) if (a is T) return (T)a;
            return null;
        }
    }

    public class StateMachineWorkflowActivity : StateActivity {
        public string InitialStateName { get; set; }
        public string CompletedStateName { get; set; }
        public ActivityCondition DynamicUpdateCondition { get; set; }
        /// <summary>The current leaf state's name.</summary>
        public string CurrentStateName { get; internal set; }
    }

    /// <summary>
    /// Subscribes to every event of the [ExternalDataExchange] interfaces a local service implements;
    /// a raised event goes, synchronously, to the instance named by e.InstanceId. Add this service
    /// to the WorkflowRuntime before adding local services to it.
    /// </summary>
    public class ExternalDataExchangeService {
        internal WorkflowRuntime Runtime;

        public virtual void AddService(object service) {
            if (service == null) throw new ArgumentNullException("service");
            MethodInfo handle = typeof(Sink).GetMethod("Handle");
            foreach (Type contract in service.GetType().GetInterfaces()) {
                if (!contract.IsDefined(typeof(ExternalDataExchangeAttribute), false)) continue;
                foreach (EventInfo ev in contract.GetEvents())
                    ev.AddEventHandler(service, Delegate.CreateDelegate(ev.EventHandlerType, new Sink(this, contract, ev.Name), handle));
            }
        }

        private sealed class Sink {
            private readonly ExternalDataExchangeService owner;
            private readonly Type contract;
            private readonly string eventName;
            internal Sink(ExternalDataExchangeService owner, Type contract, string eventName) {
                this.owner = owner; this.contract = contract; this.eventName = eventName;
            }
            public void Handle(object sender, ExternalDataEventArgs e) {
                if (owner.Runtime == null) throw new InvalidOperationException("ExternalDataExchangeService was not added to a WorkflowRuntime.");
                if (e == null) throw new ArgumentNullException("e");
                owner.Runtime.DeliverEvent(contract, eventName, sender, e);
            }
        }
    }

    /// <summary>Reads a running state machine instance; each member throws InvalidOperationException once it is gone.</summary>
    public sealed class StateMachineWorkflowInstance {
        private readonly WorkflowRuntime runtime;
        private readonly Guid instanceId;

        public StateMachineWorkflowInstance(WorkflowRuntime runtime, Guid instanceId) {
            if (runtime == null) throw new ArgumentNullException("runtime");
            this.runtime = runtime;
            this.instanceId = instanceId;
            runtime.GetWorkflow(instanceId);
        }

        public WorkflowInstance WorkflowInstance { get { return runtime.GetWorkflow(instanceId); } }
        public StateMachineWorkflowActivity StateMachineWorkflow { get { return WorkflowInstance.Root; } }
        public StateActivity CurrentState { get { return WorkflowInstance.CurrentState; } }
        public string CurrentStateName { get { StateActivity s = CurrentState; return s == null ? null : s.Name; } }

        /// <summary>Targets of the SetStates in the event branches of the current state and its enclosing states.</summary>
        public ReadOnlyCollection<string> PossibleStateTransitions {
            get {
                List<string> targets = new List<string>();
                for (StateActivity s = CurrentState; s != null; s = s.Parent as StateActivity)
                    foreach (Activity a in s.Activities)
                        if (a is EventDrivenActivity)
                            foreach (Activity d in ((EventDrivenActivity)a).Descendants()) {
                                SetStateActivity set = d as SetStateActivity;
                                if (set != null && !targets.Contains(set.TargetStateName)) targets.Add(set.TargetStateName);
                            }
                return targets.AsReadOnly();
            }
        }

        /// <summary>The leaf states, in declaration order.</summary>
        public ReadOnlyCollection<StateActivity> States {
            get {
                List<StateActivity> states = new List<StateActivity>();
                foreach (Activity a in StateMachineWorkflow.Descendants()) {
                    StateActivity s = a as StateActivity;
                    if (s != null && s.IsLeaf) states.Add(s);
                }
                return states.AsReadOnly();
            }
        }
    }
}
