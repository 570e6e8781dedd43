/*
 * Declares the two case events that the host raises and the handler activities listen for.
 */
using System;

using System.Workflow.Activities;
using Gardabex.Datatypes;

namespace Gardabex.Workflows {
    [ExternalDataExchange()]
    public interface ICaseManagementLocalService {

        event EventHandler<CaseEventArgs> CaseCreated;

        event EventHandler<CaseEventArgs> CaseUpdated;
    }
}
