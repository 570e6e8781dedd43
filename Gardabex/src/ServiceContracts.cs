using System.Data;
using System.ServiceModel;
using Gardabex.Datatypes;

namespace Gardabex.ServiceContracts
{
    /// <summary>
    /// The back end's case services: open a case (returns its workflow instance id) and update it.
    /// </summary>
    [ServiceContract]
    public interface ICaseServices
    {
        [OperationContract]
        string OpenCase(CaseData newCase);

        [OperationContract]
        void UpdateCase(CaseData caseData, string userName);
    }

    /// <summary>
    /// The back end's tracking services: a case workflow's possible next states and all its
    /// states, as tables of value,label.
    /// </summary>
    [ServiceContract]
    public interface ITrackingServices
    {
        [OperationContract]
        DataTable GetPossibleTransitions(string workflowInstanceId);

        [OperationContract]
        DataTable GetAllTransitions(string workflowInstanceId);
    }
}
