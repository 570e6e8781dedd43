/*
 * Gives callers one entry point for case work: opening and updating cases and listing transitions
 * go over WCF channels to the workflow engine, while tickets, case data, history, notes and case
 * types are read and written through CaseDataAccess. Each service call builds a new ChannelFactory
 * and channel from a named endpoint in configuration and uses the channel inside a using block, so
 * disposing it closes the channel and the Closed handler then aborts the factory. Service failures
 * are rethrown as GardabexException with the original as inner exception, except in
 * ListCaseStatuses, which falls back to an empty table. Opening a case by ticket first gets the
 * workflow instance id from the service, then polls the database until the ticket for that
 * instance can be read.
 */
using System;
using System.Data;
using Gardabex.DataAccess;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using Gardabex.WebServicesAccess;
using System.ServiceModel;
using Gardabex.ServiceContracts;
using System.Data.SqlClient;

namespace Gardabex
{
    namespace Logic
    {
        /// <summary>
        ///El case manager aglutina los métodos necesarios para realizar operaciones con los casos
        /// </summary>
        public class CaseManager
        {
            ///<summary>
            /// Abre y lanza el caso. 
            ///</summary>
            ///<returns>El Instance Id del workflow del caso nuevo creado</returns>
            public string OpenNewCase(CaseData newCase, bool returnTicketGuid)
            {
                try
                {
                    // A new channel is made per call; the cast to IClientChannel works because WCF
                    // proxies implement it, and the end of the using block closes the channel,
                    // which also aborts its factory.
                    ICaseServices channel = CreateChannelCaseServices();
                    using ((IClientChannel)channel)
                    {
                        // Returns the workflow instance id produced by the service; no ticket
                        // lookup is done here, unlike the int overload.
                        return channel.OpenCase(newCase);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a fault raised by OpenCase itself, gets the same
                    // connection message plus the inner message, so only the inner exception tells
                    // the causes apart.
                    throw new GardabexException("Problems while trying to establish a connection with the workflow's engine backend. Please contact your system administrator. Inner Exception: " + ex.Message, ex);
                }
            }

            ///<summary>
            /// Abre y lanza el caso. 
            ///</summary>
            ///<returns>El ticket del caso nuevo creado</returns>
            public int OpenNewCase(CaseData newCase)
            {
                // Declared outside the try so the id survives the channel's using block and feeds
                // the ticket polling below.
                string instanceId;
                try
                {
                    ICaseServices channel = CreateChannelCaseServices();                    
                    using ((IClientChannel)channel)
                        instanceId = channel.OpenCase(newCase);
                }
                catch (Exception ex)
                {
                    throw new GardabexException("Problems while trying to establish a connection with the workflow's engine backend. Please contact your system administrator. Inner Exception: " + ex.Message, ex);
                }

                // Polls up to 20 times, sleeping 500 ms after each miss, so the wait is at most
                // about 10 seconds; if the ticket appears on the third attempt, found turns true
                // after two sleeps, about 1 s. Only GardabexTicketNotFoundException is retried, so
                // any other exception from GetCaseTicket ends the loop and propagates.
                bool found = false;
                // -1 is never returned, because failing every attempt throws below.
                int theIdTicket=-1;
                for (int i = 0, max = 20; !found && i < max; i++)
                {
                    try
                    {
                        theIdTicket = GetCaseTicket(instanceId);
                        found = true;
                    }
                    catch (GardabexTicketNotFoundException)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
                // found is still false only when all 20 lookups reported ticket not found; the
                // case has already been opened in the workflow engine at this point.
                if (!found)
                    throw new GardabexTicketNotFoundException("Fatal Error. ticket could not be created. Please contact the system administrator");

                return theIdTicket;
            }


            public void UpdateCase(CaseData caseData, string userName)
            {
                try
                {
                    ICaseServices channel = CreateChannelCaseServices();
                    using ((IClientChannel)channel)
                        channel.UpdateCase(caseData, userName);
                }
                catch (Exception ex)
                {
                    // Unlike the OpenNewCase messages, this one does not append the inner message;
                    // it is only available through InnerException.
                    throw new GardabexException("Problems while trying to establish a connection with the workflow's engine backend. Please contact your system administrator.", ex);
                }
            }

            /// <summary>
            /// Lists the cases, based in a filter
            /// </summary>
            ///<returns> DataTable </returns>
            public DataTable ListCases(CaseDataFilter filter)
            {
                // This and the other data methods below create a fresh CaseDataAccess per call and
                // add no handling, so data-layer exceptions reach the caller unchanged.
                CaseDataAccess caseAccess = new CaseDataAccess();
                return caseAccess.ListCases(filter);
            }
            /// <summary>
            /// Gets the ticket based on the instanceId (obtained when you open a new case for example) 
            /// </summary>
            /// <returns>int (ticket)</returns>
            public int GetCaseTicket(string workflowInstanceId)
            {
                CaseDataAccess caseAccess = new CaseDataAccess();
                // OpenNewCase retries while this call throws GardabexTicketNotFoundException.
                return caseAccess.GetCaseTicket(workflowInstanceId);
            }

            /// <summary>
            /// Returns the case information for a ticket
            /// </summary>
            ///<returns> CaseData </returns>
            public CaseData GetCase(int ticket)
            {
                CaseDataAccess caseAccess = new CaseDataAccess();
                return caseAccess.GetCaseData(ticket);
            }
            
            /// <summary>
            /// Lists the case history
            /// </summary>
            ///<returns> DataTable </returns>
            public DataTable ListCaseHistory(int IdTicket)
            {
                CaseDataAccess caseAccess = new CaseDataAccess();
                return caseAccess.ListCaseHistory(IdTicket);
            }

            /// <summary>
            /// Lists the cases notes
            /// </summary>
            ///<returns> DataTable </returns>
            public DataTable ListCaseNotes(int IdTicket)
            {
                CaseDataAccess caseAccess = new CaseDataAccess();
                return caseAccess.ListCaseNotes(IdTicket);
            }

            /// <summary>
            /// Adds a new Case note
            /// </summary>
            public void AddCaseNote(int ticket, int notenr, string text, string user)
            {
                CaseDataAccess caseAccess = new CaseDataAccess();
                caseAccess.AddCaseNote(ticket, notenr, text, user);
            }

            #region EMULATED CaseType DAL

            /// <summary>
            /// Loads the full case-type DataSet and looks the row up by its key of id and version
            /// number; the typed Find method returns null when no row matches, which
            /// GetCaseTypeString checks for.
            /// </summary>
            public DsCaseType.CaseTypesRow GetCaseType(string idCaseType, int version)
            {
                CaseDataAccess dataAccess = new CaseDataAccess();
                DsCaseType caseTypes = dataAccess.GetCaseTypes();
                return caseTypes.CaseTypes.FindByIDCaseTypeVersionNumber(idCaseType, version);
            }
 
			/// <exception cref="ArgumentException">If idCaseType and version are not a valid id</exception>
            public string GetCaseTypeControlPath(string idCaseType, int version)
            {
                CaseDataAccess dataAccess = new CaseDataAccess();
                string caseTypeName = dataAccess.GetCaseTypeName(idCaseType, version);
                // A null name means no case type has that id and version, reported as
                // ArgumentException before any file name is built.
                if (caseTypeName == null)
                    throw new ArgumentException("Invalid IDCaseType,Version, there is no Case Type with id: " + idCaseType + " and version " + version);
                Logic.Utils.CustomControlsEngine customControlsEngine = new Logic.Utils.CustomControlsEngine();
                return customControlsEngine.CreateAscxFileName(caseTypeName, version);                
            }
           /// <summary>
            /// Creates a case type
            /// </summary>
            public void CreateCaseType(DsCaseType caseDefinition)
            {
                CaseDataAccess dataAccess = new CaseDataAccess();
                dataAccess.CreateCaseTypes(caseDefinition);
            }
            public void UpdateCaseTypes(DsCaseType ds)
            {
                CaseDataAccess dataAccess = new CaseDataAccess();
                dataAccess.UpdateCaseTypes(ds);
            }
            public void DeleteCaseTypes(string IDCaseType, int version)
            {
                CaseDataAccess dataAccess = new CaseDataAccess();
                dataAccess.DeleteCaseTypes(IDCaseType, version);
            }
            public DsCaseType GetCaseTypes()
            {
                CaseDataAccess dataAccess = new CaseDataAccess();
                return dataAccess.GetCaseTypes();
            }
            /// <summary>
            /// Returns a list of the casetypes registered in the system
            /// </summary>
            public DataTable ListCaseTypes()
            {
                CaseDataAccess dataAccess = new CaseDataAccess();
                return dataAccess.ListCaseTypes();
            }
            
            #endregion EMULATED CaseType DAL

            #region Transition

            /// <summary>
            /// Lists the transitions that can by fired from the case current status
            /// </summary>
            public DataTable ListPossibleTransitions(string workflowInstanceId)
            {
                try
                { 
                    // Tracking service calls use their own endpoint but follow the same channel
                    // lifetime as the case service calls.
                    ITrackingServices channel = CreateChannelTrackingServices();
                    using ((IClientChannel)channel)
                    {
                        return channel.GetPossibleTransitions(workflowInstanceId);
                    }
                }
                catch (Exception ex)
                {
                    throw new GardabexException("Problems while trying to establish a connection with the workflow's engine backend. Please contact your system administrator.", ex);
                }
            }


            public DataTable ListCaseStatuses()
            {
                try
                {
                    CaseDataAccess caseDataAccess = new CaseDataAccess();
                    // The full list of transitions is taken from a single instance, the most
                    // recent valid one recorded in the database.
                    string mostRecentWorkflowInstanceId = caseDataAccess.GetMostRecentValidWorkflowInstanceId();
                    ITrackingServices channel = CreateChannelTrackingServices();
                    using ((IClientChannel)channel)
                    {
                        return channel.GetAllTransitions(mostRecentWorkflowInstanceId);
                    }
                }
                catch (Exception)
                {
                    // Any failure, from the database lookup or from the service, yields an empty
                    // table with string columns value and label instead of an exception.
                    DataTable statuses = new DataTable("CaseStatuses");  
                    statuses.Columns.Add("value", System.Type.GetType("System.String"));  
                    statuses.Columns.Add("label", System.Type.GetType("System.String"));  
                    return statuses;
                }
            }

            #endregion

            #region Private Methods

            private ICaseServices CreateChannelCaseServices()
            {
                // The endpoint name must exist in the client configuration; the factory is created
                // per call and is not cached.
                ChannelFactory<ICaseServices> cFact = new ChannelFactory<ICaseServices>("CaseServiceEndPoint");
                ICaseServices channel = cFact.CreateChannel();
                //the factory goes with its channel, which the caller closes after its call
                ((IClientChannel)channel).Closed += delegate { cFact.Abort(); };
                return channel;
            }

            private ITrackingServices CreateChannelTrackingServices()
            {
                // Same pattern as CreateChannelCaseServices against the tracking endpoint; the
                // Closed handler ties the factory's lifetime to this channel.
                ChannelFactory<ITrackingServices> cFact = new ChannelFactory<ITrackingServices>("TrackingServiceEndPoint");
                ITrackingServices channel = cFact.CreateChannel();
                ((IClientChannel)channel).Closed += delegate { cFact.Abort(); };
                return channel;
            }

            #endregion Private Methods
        }
    }
}
