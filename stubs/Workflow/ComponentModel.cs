// Stand-in for Windows Workflow Foundation 3, System.Workflow.ComponentModel: the activity tree
// (Activity, CompositeActivity), dependency properties and bindings, conditions, and the execution
// context that the stand-in engine (Runtime.cs) passes to Activity.Execute.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Workflow.Runtime;

namespace System.Workflow.ComponentModel {
    public enum ActivityExecutionStatus { Initialized, Executing, Canceling, Closed, Compensating, Faulting }

    public sealed class DependencyProperty {
        private DependencyProperty(string name, Type propertyType, Type ownerType) {
            Name = name; PropertyType = propertyType; OwnerType = ownerType;
        }
        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }

        /// <summary>
        /// WF keeps a static registry of dependency properties and refuses to register the same
        /// name twice for one owner type. This stub checks nothing and returns a new object on each
        /// call, so two registrations of one name become two separate keys in a DependencyObject's
        /// value store.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType) {
            return new DependencyProperty(name, propertyType, ownerType);
        }
    }

    /// <summary>Holds dependency property values; a bound value is read through its ActivityBind.</summary>
    public abstract class DependencyObject {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty property) {
            object value;
            if (values.TryGetValue(property, out value)) {
                ActivityBind bind = value as ActivityBind;
                if (bind == null) return value;
                if (this is Activity) return bind.GetRuntimeValue((Activity)this);
            }
            return property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
        }
        public void SetValue(DependencyProperty property, object value) { values[property] = value; }
        public void SetBinding(DependencyProperty property, ActivityBind bind) { values[property] = bind; }
        public ActivityBind GetBinding(DependencyProperty property) {
            object value;
            values.TryGetValue(property, out value);
            return value as ActivityBind;
        }
    }

    /// <summary>Names a member (Path, dotted) of the activity called Name in the same workflow.</summary>
    public sealed class ActivityBind {
        public string Name { get; set; }
        public string Path { get; set; }

        public object GetRuntimeValue(Activity activity) { return Walk(activity, false, null); }
        public void SetRuntimeValue(Activity activity, object value) { Walk(activity, true, value); }

        private object Walk(Activity activity, bool set, object value) {
            object target = activity.RootActivity.GetActivityByName(Name);
            if (target == null) throw new InvalidOperationException("ActivityBind: no activity named '" + Name + "'.");
            string[] parts = Path.Split('.');
            for (int i = 0; i < parts.Length - 1; i++) target = Members.Get(target, parts[i]);
            if (!set) return Members.Get(target, parts[parts.Length - 1]);
            Members.Set(target, parts[parts.Length - 1], value);
            return null;
        }
    }

    /// <summary>Field-or-property access by name, for bindings and rule conditions.</summary>
    internal static class Members {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        internal static object Get(object target, string name) {
            if (target == null) throw new NullReferenceException("Cannot read '" + name + "' of a null reference.");
            FieldInfo field = target.GetType().GetField(name, Any);
            if (field != null) return field.GetValue(target);
            PropertyInfo property = target.GetType().GetProperty(name, Any);
            if (property != null) return property.GetValue(target, null);
            throw new MissingMemberException(target.GetType().FullName, name);
        }

        internal static void Set(object target, string name, object value) {
            if (target == null) throw new NullReferenceException("Cannot set '" + name + "' of a null reference.");
            FieldInfo field = target.GetType().GetField(name, Any);
            if (field != null) { field.SetValue(target, value); return; }
            PropertyInfo property = target.GetType().GetProperty(name, Any);
            if (property == null) throw new MissingMemberException(target.GetType().FullName, name);
            property.SetValue(target, value, null);
        }
    }

    public class Activity : DependencyObject {
        internal Guid instanceId;

        public string Name { get; set; }
        public string Description { get; set; }
        public CompositeActivity Parent { get; internal set; }
        public Guid WorkflowInstanceId { get { return RootActivity.instanceId; } }

        internal Activity RootActivity {
            get { Activity a = this; while (a.Parent != null) a = a.Parent; return a; }
        }

        /// <summary>This activity or the first descendant with that name.</summary>
        public Activity GetActivityByName(string activityQualifiedName) {
            if (Name == activityQualifiedName) return this;
            CompositeActivity composite = this as CompositeActivity;
            if (composite != null)
                foreach (Activity child in composite.Activities) {
                    Activity found = child.GetActivityByName(activityQualifiedName);
                    if (found != null) return found;
                }
            return null;
        }

        /// <summary>The stand-in runs activities synchronously: Execute must return Closed.</summary>
        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) {
            return ActivityExecutionStatus.Closed;
        }
    }

    public class CompositeActivity : Activity {
        private readonly ActivityCollection activities;

        public CompositeActivity() { activities = new ActivityCollection(this); }

        public ActivityCollection Activities { get { return activities; } }
        /// <summary>
        /// In WF, changing Activities while CanModifyActivities is false throws
        /// InvalidOperationException. In this stub the flag is a plain property that
        /// ActivityCollection never reads, so children can be added or replaced at any time.
        /// </summary>
        protected internal bool CanModifyActivities { get; set; }

        internal IEnumerable<Activity> Descendants() {
            foreach (Activity child in activities) {
                yield return child;
                CompositeActivity composite = child as CompositeActivity;
                if (composite != null) foreach (Activity a in composite.Descendants()) yield return a;
            }
        }
    }

    public sealed class ActivityCollection : Collection<Activity> {
        private readonly CompositeActivity owner;
        internal ActivityCollection(CompositeActivity owner) { this.owner = owner; }
        protected override void InsertItem(int index, Activity item) { item.Parent = owner; base.InsertItem(index, item); }
        protected override void SetItem(int index, Activity item) { item.Parent = owner; base.SetItem(index, item); }
    }

    public abstract class ActivityCondition : DependencyObject {
        public abstract bool Evaluate(Activity activity, IServiceProvider provider);
    }

    public sealed class WorkflowParameterBinding : DependencyObject {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(WorkflowParameterBinding));
        public string ParameterName { get; set; }
    }

    public sealed class WorkflowParameterBindingCollection : KeyedCollection<string, WorkflowParameterBinding> {
        protected override string GetKeyForItem(WorkflowParameterBinding item) { return item.ParameterName; }
    }

    /// <summary>One per run of a sequence in the stand-in engine; SetStateActivity records its target here.</summary>
    public sealed class ActivityExecutionContext : IServiceProvider {
        private readonly WorkflowInstance instance;
        internal string TargetStateName;

        internal ActivityExecutionContext(WorkflowInstance instance) { this.instance = instance; }

        public object GetService(Type serviceType) { return instance.WorkflowRuntime.GetService(serviceType); }

        internal void Run(Activity activity) {
            if (activity.Execute(this) != ActivityExecutionStatus.Closed)
                throw new NotSupportedException("The WF stand-in runs activities synchronously; '" + activity.Name + "' did not close.");
        }
    }
}

// Placeholders: the workflow sources import these WF namespaces but use no type from them.
namespace System.Workflow.ComponentModel.Compiler { internal sealed class NamespacePlaceholder { } }
namespace System.Workflow.ComponentModel.Serialization { internal sealed class NamespacePlaceholder { } }
namespace System.Workflow.ComponentModel.Design { internal sealed class NamespacePlaceholder { } }
