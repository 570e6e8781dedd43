// Stand-in for Windows Workflow Foundation 3, System.Workflow.Activities.Rules: RuleConditionReference,
// evaluated from the workflow's rules resource ("<workflow type full name>.rules" in its assembly,
// WF's .rules XML: RuleDefinitions.Conditions / RuleExpressionCondition with a CodeDom expression).
// Expressions read: this, field and property references, primitives, binary operators.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Workflow.ComponentModel;
using System.Xml;

namespace System.Workflow.Activities.Rules {
    public class RuleConditionReference : ActivityCondition {
        public string ConditionName { get; set; }

        public override bool Evaluate(Activity activity, IServiceProvider provider) {
            if (activity == null) throw new ArgumentNullException("activity");
            object root = activity.RootActivity;
            Func<object, object> condition;
            if (!RuleExpressions.For(root.GetType()).TryGetValue(ConditionName ?? "", out condition))
                throw new InvalidOperationException("Rule condition '" + ConditionName + "' is not in " + root.GetType().FullName + ".rules.");
            return (bool)condition(root);
        }
    }

    /// <summary>Reads a workflow type's .rules once into one delegate per condition name.</summary>
    internal static class RuleExpressions {
        private static readonly Dictionary<Type, Dictionary<string, Func<object, object>>> cache = new Dictionary<Type, Dictionary<string, Func<object, object>>>();

        internal static Dictionary<string, Func<object, object>> For(Type workflowType) {
            lock (cache) {
                Dictionary<string, Func<object, object>> conditions;
                if (cache.TryGetValue(workflowType, out conditions)) return conditions;
                conditions = new Dictionary<string, Func<object, object>>();
                using (Stream stream = workflowType.Assembly.GetManifestResourceStream(workflowType.FullName + ".rules")) {
                    if (stream == null) throw new InvalidOperationException("No resource " + workflowType.FullName + ".rules in " + workflowType.Assembly.GetName().Name + ".");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    foreach (XmlElement c in doc.GetElementsByTagName("RuleExpressionCondition", "*"))
                        conditions[c.GetAttribute("Name")] = Compile(Child(c, ".Expression"));
                }
                return cache[workflowType] = conditions;
            }
        }

        /// <summary>The first element inside e's property element whose name ends with suffix (e.g. ".Left").</summary>
        private static XmlElement Child(XmlElement e, string suffix) {
            foreach (XmlNode p in e.ChildNodes)
                if (p is XmlElement && p.LocalName.EndsWith(suffix))
                    foreach (XmlNode n in p.ChildNodes) if (n is XmlElement) return (XmlElement)n;
            return null;
        }

        private static Func<object, object> Compile(XmlElement e) {
            if (e == null) throw new InvalidOperationException("Rule expression missing in .rules.");
            switch (e.LocalName) {
                case "CodeThisReferenceExpression":
                    return delegate(object self) { return self; };
                case "CodeFieldReferenceExpression":
                case "CodePropertyReferenceExpression": {
                    Func<object, object> target = Compile(Child(e, ".TargetObject"));
                    string member = e.GetAttribute(e.LocalName == "CodeFieldReferenceExpression" ? "FieldName" : "PropertyName");
                    return delegate(object self) { return Members.Get(target(self), member); };
                }
                case "CodePrimitiveExpression": {
                    XmlElement v = Child(e, ".Value");
                    Type type = v == null ? null : Type.GetType("System." + v.LocalName);
                    object value = type == null ? null : Convert.ChangeType(v.InnerText, type, CultureInfo.InvariantCulture);
                    return delegate { return value; };
                }
                case "CodeBinaryOperatorExpression": {
                    Func<object, object> left = Compile(Child(e, ".Left")), right = Compile(Child(e, ".Right"));
                    string op = e.GetAttribute("Operator");
                    return delegate(object self) { return Binary(op, left, right, self); };
                }
            }
            // WF's rule engine also evaluates method invocations, casts, indexers and other
            // CodeDom nodes. This stub compiles only the four node kinds above and throws for any
            // other while the .rules resource is first read, so no condition of that workflow type
            // can be evaluated.
            throw new NotSupportedException("The WF stand-in does not evaluate rule expression " + e.LocalName + ".");
        }

        private static object Binary(string op, Func<object, object> left, Func<object, object> right, object self) {
            object l = left(self);
            if (op == "BooleanAnd") return (bool)l && (bool)right(self);
            if (op == "BooleanOr") return (bool)l || (bool)right(self);
            object r = right(self);
            switch (op) {
                case "ValueEquality": return Equals(l, r);
                case "ValueInequality": return !Equals(l, r);
                case "IdentityEquality": return ReferenceEquals(l, r) || (l is ValueType && Equals(l, r));
                case "IdentityInequality": return !(ReferenceEquals(l, r) || (l is ValueType && Equals(l, r)));
                case "LessThan": return Comparer.Default.Compare(l, r) < 0;
                case "LessThanOrEqual": return Comparer.Default.Compare(l, r) <= 0;
                case "GreaterThan": return Comparer.Default.Compare(l, r) > 0;
                case "GreaterThanOrEqual": return Comparer.Default.Compare(l, r) >= 0;
            }
            // WF rules accept the arithmetic and bitwise operators (Add, Subtract, Multiply,
            // Divide, Modulus, BitwiseAnd, BitwiseOr). Here they reach this throw when the
            // condition is evaluated, not when it is loaded.
            throw new NotSupportedException("The WF stand-in does not evaluate rule operator " + op + ".");
        }
    }
}
