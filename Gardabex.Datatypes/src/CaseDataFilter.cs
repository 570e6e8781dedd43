/*
 * Holds public fields describing criteria for searching cases, with no logic of its own.
 */
using System;

namespace Gardabex.Datatypes {
    [Serializable]
    public class CaseDataFilter {
        public string idTicket;
        public string assignedTo;
        public string priority;
        public string priorityType;
        public string requester;
        /// <summary>
        /// DateTime is a value type, so an unset date bound holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime dateOpenedFrom;
        public DateTime dateOpenedTo;
        public string caseStatus;
        /// <summary>
        /// Unlike the string fields, these ints cannot be null and default to 0 when unset.
        /// </summary>
        public int idCaseType;
        public int caseTypeVersion;
        public string subjectLike;
        public string incidentTypeLike;
        public string description;
        public string estatus;

        // Datos de dirección
        public string streetAddress;
        public string village;
        public string zipCode;

        // Solución
        public string solutionLike;

        // Filtros extendidos
        public string extendedDataFilter;
    }
}
