/*
 * Carries a case, and optionally the acting user's name, from the host into the workflow instance
 * identified by instanceId when the case-management service raises an event.
 */
using System;

using Gardabex.Datatypes;

using System.Workflow.Activities;

namespace Gardabex.Workflows {
    /// <summary>
    /// Marked Serializable because WF requires external event arguments to be serializable.
    /// </summary>
    [Serializable()]
    public class CaseEventArgs : System.Workflow.Activities.ExternalDataEventArgs {
        private CaseData _case;
        public string UserName;

        public CaseEventArgs(Guid instanceId, CaseData caseData) : base(instanceId) {
            _case = caseData;
        }

        public CaseEventArgs(Guid instanceId, CaseData caseData, String userName) : base(instanceId) {
            _case = caseData;
            this.UserName = userName;
        }

        public CaseData Case {
            get {
                return _case;
            }
            set {
                this._case = value;
            }
        }

    }
}
