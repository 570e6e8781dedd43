// Stand-in for Windows Workflow Foundation 3, System.Workflow.Runtime: WorkflowRuntime (services,
// instances, WorkflowCompleted/WorkflowTerminated) and WorkflowInstance, which here is also the
// engine that runs a state machine the way WF does: initial state, state initialization and
// finalization, nested states, event branches started by HandleExternalEventActivity or
// DelayActivity (a System.Threading.Timer), SetState, completion at CompletedStateName. Work is
// synchronous under a per-instance lock: an event runs on the raising thread, a delay on a timer
// thread; an exception in a branch terminates the instance and reaches the event's raiser.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime {
    public class WorkflowEventArgs : EventArgs {
        internal WorkflowEventArgs(WorkflowInstance instance) { WorkflowInstance = instance; }
        public WorkflowInstance WorkflowInstance { get; private set; }
    }

    public class WorkflowCompletedEventArgs : WorkflowEventArgs {
        internal WorkflowCompletedEventArgs(WorkflowInstance instance) : base(instance) { }
    }

    public class WorkflowTerminatedEventArgs : WorkflowEventArgs {
        internal WorkflowTerminatedEventArgs(WorkflowInstance instance, Exception exception) : base(instance) { Exception = exception; }
        public Exception Exception { get; private set; }
    }

    public class WorkflowRuntime {
        private readonly List<object> services = new List<object>();
        private readonly Dictionary<Guid, WorkflowInstance> instances = new Dictionary<Guid, WorkflowInstance>();

        public event EventHandler<WorkflowCompletedEventArgs> WorkflowCompleted;
        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;

        public bool IsStarted { get; private set; }

        public void AddService(object service) {
            if (service == null) throw new ArgumentNullException("service");
            ExternalDataExchangeService exchange = service as ExternalDataExchangeService;
            if (exchange != null) exchange.Runtime = this;
            lock (services) services.Add(service);
        }

        public object GetService(Type serviceType) {
            lock (services) foreach (object s in services) if (serviceType.IsInstanceOfType(s)) return s;
            return null;
        }

        public void StartRuntime() { IsStarted = true; }

        /// <summary>Stops every instance's timers and forgets the instances.</summary>
        public void StopRuntime() {
            List<WorkflowInstance> all;
            // WF's StopRuntime unloads the running instances, persisting them when a persistence
            // service is registered. Here they are only forgotten and their timers stopped, no
            // event is raised, and a later event sent to one of them fails with
            // EventDeliveryFailedException.
            lock (instances) { all = new List<WorkflowInstance>(instances.Values); instances.Clear(); }
            foreach (WorkflowInstance wi in all) wi.Stop();
            IsStarted = false;
        }

        /// <summary>Creates an instance of a StateMachineWorkflowActivity type; Start enters its initial state.</summary>
        public WorkflowInstance CreateWorkflow(Type workflowType) {
            if (workflowType == null) throw new ArgumentNullException("workflowType");
            // WF's CreateWorkflow also accepts sequential and other workflow types. This stub
            // refuses anything that is not a StateMachineWorkflowActivity.
            if (!typeof(StateMachineWorkflowActivity).IsAssignableFrom(workflowType))
                throw new NotSupportedException("The WF stand-in runs state machine workflows only: " + workflowType.FullName);
            if (!IsStarted) StartRuntime();
            WorkflowInstance wi = new WorkflowInstance(this, (StateMachineWorkflowActivity)Activator.CreateInstance(workflowType));
            lock (instances) instances.Add(wi.InstanceId, wi);
            return wi;
        }

        public WorkflowInstance GetWorkflow(Guid instanceId) {
            WorkflowInstance wi = Find(instanceId);
            // Only instances held in memory are found. WF can also load an instance through a
            // persistence service.
            if (wi == null) throw new InvalidOperationException("Workflow instance " + instanceId + " is not running.");
            return wi;
        }

        private WorkflowInstance Find(Guid instanceId) {
            WorkflowInstance wi;
            lock (instances) instances.TryGetValue(instanceId, out wi);
            return wi;
        }

        internal void DeliverEvent(Type contract, string eventName, object sender, ExternalDataEventArgs e) {
            WorkflowInstance wi = Find(e.InstanceId);
            if (wi == null) throw new EventDeliveryFailedException("Event '" + eventName + "': workflow instance " + e.InstanceId + " is not running.");
            wi.Deliver(contract, eventName, sender, e);
        }

        internal void Closed(WorkflowInstance wi, Exception exception) {
            lock (instances) instances.Remove(wi.InstanceId);
            if (exception == null) {
                if (WorkflowCompleted != null) WorkflowCompleted(this, new WorkflowCompletedEventArgs(wi));
            } else if (WorkflowTerminated != null) WorkflowTerminated(this, new WorkflowTerminatedEventArgs(wi, exception));
        }
    }

    public sealed class WorkflowInstance {
        private readonly object sync = new object();
        private readonly List<Armed> timers = new List<Armed>();
        private StateActivity current;
        private bool started, closed;

        internal WorkflowInstance(WorkflowRuntime runtime, StateMachineWorkflowActivity root) {
            WorkflowRuntime = runtime;
            Root = root;
            InstanceId = root.instanceId = Guid.NewGuid();
        }

        public Guid InstanceId { get; private set; }
        public WorkflowRuntime WorkflowRuntime { get; private set; }
        internal StateMachineWorkflowActivity Root { get; private set; }
        internal StateActivity CurrentState { get { lock (sync) return current; } }

        /// <summary>Enters the initial state on the calling thread (running its initialization).</summary>
        public void Start() {
            lock (sync) {
                if (started) throw new InvalidOperationException("Workflow instance " + InstanceId + " is already started.");
                started = true;
                // With WF's default scheduler, Start only queues the work and returns at once, and
                // the initial state is entered on a pool thread. Here the state is entered before
                // Start returns, and an exception from a state initialization terminates the
                // instance and is rethrown to the caller.
                Guard(delegate { MoveTo(Root.InitialStateName); });
            }
        }

        internal void Deliver(Type contract, string eventName, object sender, ExternalDataEventArgs e) {
            lock (sync) {
                for (StateActivity s = closed ? null : current; s != null; s = s.Parent as StateActivity)
                    foreach (Activity a in s.Activities) {
                        EventDrivenActivity branch = a as EventDrivenActivity;
                        HandleExternalEventActivity handler = branch == null || branch.Activities.Count == 0 ? null : branch.Activities[0] as HandleExternalEventActivity;
                        if (handler == null || handler.InterfaceType != contract || handler.EventName != eventName) continue;
                        // In WF, raising the event only enqueues it for the instance, and the
                        // branch runs later on a scheduler thread. Here the branch runs to
                        // completion, state changes included, before the raiser's call returns.
                        Guard(delegate { handler.Deliver(sender, e); RunBranch(branch); });
                        return;
                    }
                throw new EventDeliveryFailedException("Event '" + eventName + "' cannot be taken by workflow instance " + InstanceId
                    + (current == null || closed ? " (not started or closed)." : " in state '" + current.Name + "'."));
            }
        }

        internal void Stop() {
            lock (sync) { closed = true; Disarm(null); }
        }

        private void Guard(Action action) {
            try {
                action();
            } catch (Exception ex) {
                if (!closed) {
                    closed = true;
                    Disarm(null);
                    WorkflowRuntime.Closed(this, ex);
                }
                throw;
            }
        }

        /// <summary>Runs a branch after its first activity; returns whether it moved the state.</summary>
        private bool RunBranch(EventDrivenActivity branch) {
            ActivityExecutionContext context = new ActivityExecutionContext(this);
            for (int i = 1; i < branch.Activities.Count; i++) context.Run(branch.Activities[i]);
            if (context.TargetStateName == null) return false;
            MoveTo(context.TargetStateName);
            return true;
        }

        /// <summary>Leaves the current states up to the common ancestor (finalizations), enters the target's (initializations).</summary>
        private void MoveTo(string name) {
            while (name != null) {
                StateActivity target = Root.GetActivityByName(name) as StateActivity;
                if (target == null || target == Root || !target.IsLeaf)
                    throw new InvalidOperationException("'" + name + "' is not a leaf state of " + Root.Name + ".");
                List<StateActivity> path = new List<StateActivity>();
                for (StateActivity s = target; s != Root; s = (StateActivity)s.Parent) path.Insert(0, s);
                StateActivity common = current;
                while (common != null && common != Root && (common == target || !path.Contains(common))) {
                    Disarm(common);
                    RunSequence(common.Find<StateFinalizationActivity>());
                    common = (StateActivity)common.Parent;
                }
                current = target;
                Root.CurrentStateName = target.Name;
                if (target.Name == Root.CompletedStateName) {
                    closed = true;
                    Disarm(null);
                    WorkflowRuntime.Closed(this, null);
                    return;
                }
                List<StateActivity> entered = path.GetRange(path.IndexOf(common) + 1, path.Count - path.IndexOf(common) - 1);
                name = null;
                foreach (StateActivity s in entered) name = RunSequence(s.Find<StateInitializationActivity>()) ?? name;
                if (name == null) foreach (StateActivity s in entered) Arm(s);
            }
        }

        private string RunSequence(CompositeActivity sequence) {
            if (sequence == null) return null;
            ActivityExecutionContext context = new ActivityExecutionContext(this);
            context.Run(sequence);
            return context.TargetStateName;
        }

        private sealed class Armed {
            internal StateActivity State;
            internal EventDrivenActivity Branch;
            internal DateTime Due;
            internal Timer Timer;
            internal bool Dead;
        }

        private void Arm(StateActivity state) {
            foreach (Activity a in state.Activities) {
                EventDrivenActivity branch = a as EventDrivenActivity;
                if (branch != null && branch.Activities.Count > 0 && branch.Activities[0] is DelayActivity) Arm(state, branch);
            }
        }

        private void Arm(StateActivity state, EventDrivenActivity branch) {
            Armed armed = new Armed();
            armed.State = state;
            armed.Branch = branch;
            armed.Due = DateTime.UtcNow + ((DelayActivity)branch.Activities[0]).Initialize();
            armed.Timer = new Timer(Fire, armed, Timeout.Infinite, Timeout.Infinite);
            timers.Add(armed);
            Schedule(armed);
        }

        private static void Schedule(Armed armed) {
            double ms = Math.Max(0, (armed.Due - DateTime.UtcNow).TotalMilliseconds);
            armed.Timer.Change((long)Math.Min(Math.Ceiling(ms), 4294967294.0), Timeout.Infinite);
        }

        /// <summary>Cancels the timers of one state, or all when state is null.</summary>
        private void Disarm(StateActivity state) {
            foreach (Armed armed in timers.ToArray()) if (state == null || armed.State == state) Kill(armed);
        }

        private void Kill(Armed armed) {
            armed.Dead = true;
            armed.Timer.Dispose();
            timers.Remove(armed);
        }

        private void Fire(object o) {
            Armed armed = (Armed)o;
            lock (sync) {
                if (armed.Dead || closed) return;
                if (DateTime.UtcNow < armed.Due) { Schedule(armed); return; }
                Kill(armed);
                try {
                    Guard(delegate { if (!RunBranch(armed.Branch) && !closed) Arm(armed.State, armed.Branch); });
                } catch (Exception) {
                    // Terminated (WorkflowTerminated carries the exception): a timer thread has no caller to tell.
                }
            }
        }
    }
}
