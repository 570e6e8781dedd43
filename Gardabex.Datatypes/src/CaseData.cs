/*
 * Carries one case as public fields with no logic, so code filling or reading a case uses the
 * fields directly and nothing validates them.
 */
using System;

namespace Gardabex.Datatypes
{
    [Serializable]
    public class CaseData
    {
        #region Variables
        public int IdTicket;
        public string WorkflowInstanceId;
        /// <summary>
        /// Dates are value types, so any date never assigned holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime OpenedDate;
        public DateTime ClosedDate;
        public DateTime PostponedDate;
        public string Priority;
        public string PriorityType;
        public string Requester;
        public string CaseStatus;
        public string Subject;
        public string IncidentType;
        public string Description;
        public string Estatus;
        public string StreetAddress;
        public string Village;
        public string ZipCode;
        public string Solution;
        public string AssignedTo;
        public string ExtendedData;
        public string IDCaseType;
        public int CaseTypeVersion;
        #endregion
    }


}
