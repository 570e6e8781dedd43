/*
 * Reads and writes case rows, case notes, case history and case type definitions in the database
 * configured as "Gardabex", through Enterprise Library's Database class and the DsCaseType table
 * adapters. The class has no fields. Each method gets its own Database from the factory, builds
 * one command, runs it, and either returns the result or throws. ListCases is the one multi-step
 * path: CreateCaseSqlCommand writes the WHERE text from a filter, and CreateCommandParameters adds
 * values for those same placeholders, so both must get the same filter. Several write methods
 * check the affected row count and throw GardabexException when it is not the expected one.
 */
using System;
using System.Data;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Gardabex.Datatypes;
using Gardabex.Exceptions;
using DsCaseTypeTableAdapters = Gardabex.Datatypes.DsCaseTypeTableAdapters;

namespace Gardabex.DataAccess
{
  public class CaseDataAccess
  {
    /// <summary>
    /// Loads one case by its IDTicket and throws ArgumentException when no row matches.
    /// </summary>
    public CaseData GetCaseData(int ticket)
    {
      Database db = DatabaseFactory.CreateDatabase("Gardabex");
      string sCommand = "select * from Cases where IDTicket=@IDTicket";
      System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sCommand);
      db.AddInParameter(dbCommand, "@IDTicket", System.Data.DbType.Int32, ticket);

      CaseData caseData = new CaseData();
      using (IDataReader dataReader = db.ExecuteReader(dbCommand))
      {
          if (dataReader.Read())
          {
            // Columns are read by position from "select *", so this mapping depends on the
            // physical column order of the Cases table. Only positions 15, 17, 18, 19 and 20 are
            // checked for NULL, so the other columns must hold values; reading a NULL in them
            // would throw.
            caseData.IdTicket = dataReader.GetInt32(0);
            caseData.WorkflowInstanceId = dataReader.GetString(1);
            caseData.OpenedDate = dataReader.GetDateTime(2);
            caseData.Priority = dataReader.GetString(3);
            caseData.PriorityType = dataReader.GetString(4);
            caseData.Requester = dataReader.GetString(5);
            caseData.CaseStatus = dataReader.GetString(6);
            caseData.IDCaseType = dataReader.GetString(7);
            caseData.Subject = dataReader.GetString(8);
            caseData.IncidentType = dataReader.GetString(9);
            caseData.Description = dataReader.GetString(10);
            caseData.Estatus = dataReader.GetString(11);
            caseData.StreetAddress = dataReader.GetString(12);
            caseData.Village = dataReader.GetString(13);
            caseData.ZipCode = dataReader.GetString(14);
            // A NULL Solution or ExtendedData becomes an empty string, but a NULL AssignedTo stays
            // null, so callers must handle both forms.
            caseData.Solution = !dataReader.IsDBNull(15) ? dataReader.GetString(15) : "";
            caseData.CaseTypeVersion = dataReader.GetInt32(16);
            caseData.ExtendedData = !dataReader.IsDBNull(17) ? dataReader.GetString(17) : "";
            // DateTime.MinValue stands for "no date" here; UpdateCaseData turns MinValue back into
            // null when it writes PostponedDate.
            caseData.PostponedDate = !dataReader.IsDBNull(18) ? dataReader.GetDateTime(18) : DateTime.MinValue;
            caseData.AssignedTo = !dataReader.IsDBNull(19) ? dataReader.GetString(19) : null;
            caseData.ClosedDate = !dataReader.IsDBNull(20) ? dataReader.GetDateTime(20) : DateTime.MinValue;
          }
          else
            throw new ArgumentException("There is no case with ticket number: " + ticket);
        }

        return caseData;
    }

    /// <summary>
    /// Inserts a case through USP_CreateCaseData and returns the ticket number that the procedure
    /// yields as the scalar result.
    /// </summary>
    public int CreateCaseData(CaseData data)
    {
      Database db = DatabaseFactory.CreateDatabase("Gardabex");
      string sCommand = "USP_CreateCaseData";
      System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand(sCommand);
       db.AddInParameter(dbCommand, "@Priority", System.Data.DbType.String, data.Priority);
      db.AddInParameter(dbCommand, "@PriorityType", System.Data.DbType.String, data.PriorityType);
      db.AddInParameter(dbCommand, "@CaseStatus", System.Data.DbType.String, data.CaseStatus);
      db.AddInParameter(dbCommand, "@IDCaseType", System.Data.DbType.String, data.IDCaseType);
      db.AddInParameter(dbCommand, "@CaseTypeVersion", System.Data.DbType.Int32, data.CaseTypeVersion);
      db.AddInParameter(dbCommand, "@Requester", System.Data.DbType.String, data.Requester);
      db.AddInParameter(dbCommand, "@Subject", System.Data.DbType.String, data.Subject);
      db.AddInParameter(dbCommand, "@IncidentType", System.Data.DbType.String, data.IncidentType);
      db.AddInParameter(dbCommand, "@Description", System.Data.DbType.String, data.Description);
      db.AddInParameter(dbCommand, "@Estatus", System.Data.DbType.String, data.Estatus);
      db.AddInParameter(dbCommand, "@StreetAddress", System.Data.DbType.String, data.StreetAddress);
      db.AddInParameter(dbCommand, "@Village", System.Data.DbType.String, data.Village);
      db.AddInParameter(dbCommand, "@ZipCode", System.Data.DbType.String, data.ZipCode);
      db.AddInParameter(dbCommand, "@Solution", System.Data.DbType.String, data.Solution);
      db.AddInParameter(dbCommand, "@ExtendedData", System.Data.DbType.String, data.ExtendedData);
      db.AddInParameter(dbCommand, "@WorkflowInstanceId", System.Data.DbType.String, data.WorkflowInstanceId);

      // ExecuteScalar takes the first column of the first row, so the procedure must select the
      // new ticket. ToString followed by int.Parse accepts any numeric type, for example a decimal
      // 42 becomes "42" and then 42.
      object result = db.ExecuteScalar(dbCommand);
      if (result != null)
      {
        return int.Parse(result.ToString());
      }
      else
      {
        throw new GardabexException("Problems creating case, ticket is null");
      }

    }


    /// <summary>
    /// Writes the editable case fields and the acting user through USP_UpdateCaseData, keyed by
    /// data.IdTicket.
    /// </summary>
    public void UpdateCaseData(CaseData data, string user)
    {
      Database db = DatabaseFactory.CreateDatabase("Gardabex");
      string sCommand = "USP_UpdateCaseData";
      System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand(sCommand);
      db.AddInParameter(dbCommand, "@IDTicket", System.Data.DbType.Int32, data.IdTicket);
      db.AddInParameter(dbCommand, "@Priority", System.Data.DbType.String, data.Priority);
      db.AddInParameter(dbCommand, "@PriorityType", System.Data.DbType.String, data.PriorityType);
      db.AddInParameter(dbCommand, "@Subject", System.Data.DbType.String, data.Subject);
        db.AddInParameter(dbCommand, "@IncidentType", System.Data.DbType.String, data.IncidentType);
      db.AddInParameter(dbCommand, "@Description", System.Data.DbType.String, data.Description);
      db.AddInParameter(dbCommand, "@Estatus", System.Data.DbType.String, data.Estatus);
      db.AddInParameter(dbCommand, "@StreetAddress", System.Data.DbType.String, data.StreetAddress);
      db.AddInParameter(dbCommand, "@Village", System.Data.DbType.String, data.Village);
      db.AddInParameter(dbCommand, "@ZipCode", System.Data.DbType.String, data.ZipCode);
      db.AddInParameter(dbCommand, "@CaseStatus", System.Data.DbType.String, data.CaseStatus);
      db.AddInParameter(dbCommand, "@Solution", System.Data.DbType.String, data.Solution);
      db.AddInParameter(dbCommand, "@ExtendedData", System.Data.DbType.String, data.ExtendedData);
      db.AddInParameter(dbCommand, "@AssignedTo", System.Data.DbType.String, data.AssignedTo);
      object postponeddate;
      // Reverses the mapping in GetCaseData. For example, a case read with a NULL PostponedDate
      // carries MinValue, and that value is sent as null rather than as the year-1 date.
      if (DateTime.Compare(data.PostponedDate, DateTime.MinValue) == 0)
        postponeddate = null;
      else
        postponeddate = data.PostponedDate;
      db.AddInParameter(dbCommand, "@PostponedDate", System.Data.DbType.DateTime, postponeddate);
      db.AddInParameter(dbCommand, "@User", System.Data.DbType.String, user);
    

      // The procedure's reported row count must be exactly 2, and any other count throws
      // GardabexException. The check runs after the procedure has executed, and this method opens
      // no transaction.
      int affected = db.ExecuteNonQuery(dbCommand);
      if (affected != 2)
        throw new GardabexException("[UpdateCaseData], Update statement affected " + affected + " rows. Expected is 2.");
    }

    /// <summary>
    /// Sets the status of the case found by its workflow instance id rather than by ticket. Zero
    /// matching rows or more than one both throw.
    /// </summary>
    public void UpdateCaseStatus(string workflowid,  string newstatus)
    {
        Database db = DatabaseFactory.CreateDatabase("Gardabex");
        string sCommand = "UPDATE CASES SET CaseStatus=@CaseStatus WHERE WorkflowInstanceId=@WorkflowInstanceId";
        System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sCommand);
        db.AddInParameter(dbCommand, "@WorkflowInstanceId", System.Data.DbType.String, workflowid);
        db.AddInParameter(dbCommand, "@CaseStatus", System.Data.DbType.String, newstatus);
        int affected = db.ExecuteNonQuery(dbCommand);
        if (affected != 1)
            throw new GardabexException("[UpdateCaseStatus] Update statement affected " + affected + " rows. Expected is 1.");
    }

	  public void UpdateCaseClosedDate(string workflowid)
	  {
      Database db = DatabaseFactory.CreateDatabase("Gardabex");
      string sCommand = "UPDATE CASES SET ClosedDate=@ClosedDate WHERE WorkflowInstanceId=@WorkflowInstanceId";
      System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sCommand);
      db.AddInParameter(dbCommand, "@WorkflowInstanceId", System.Data.DbType.String, workflowid);
      // The closing time is the clock of the machine running this code at the moment of the call,
      // not a value from the caller.
      db.AddInParameter(dbCommand, "@ClosedDate", System.Data.DbType.DateTime, DateTime.Now);

      int affected = db.ExecuteNonQuery(dbCommand);
      if (affected != 1)
        throw new GardabexException("[UpdateCaseClosedDate] Update statement affected " + affected + " rows. Expected is 1.");
	  }

    /// <summary>
    /// Return case ticket, given a workflowInstance id
    /// </summary>
    public int GetCaseTicket(string workflowInstanceId)
    {
      Database db = DatabaseFactory.CreateDatabase("Gardabex");
      string sCommand = "SELECT IDTicket FROM Cases WHERE WorkflowInstanceId=@WorkflowInstanceId";
      System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sCommand);
      db.AddInParameter(dbCommand, "@WorkflowInstanceId", System.Data.DbType.String, workflowInstanceId);

      // A missing row gives null, which throws GardabexTicketNotFoundException so callers can tell
      // "not found" from other failures.
      object result = db.ExecuteScalar(dbCommand);
      if (result != null)
      {
        return int.Parse(result.ToString());
      }
      else
      {
          throw new GardabexTicketNotFoundException("Problems retrieving case ticket, ticket is null");
      }

    }

    /// <summary>
    /// Return most recent workflowInstance id of a valid case (not Rejected nor Solved)
    /// </summary>
    public string GetMostRecentValidWorkflowInstanceId()
    {
      // Cases with status Solved or Rejected are skipped, and the newest remaining case by
      // OpenedDate wins. When every case is excluded, no row comes back and GardabexException is
      // thrown.
      Database db = DatabaseFactory.CreateDatabase("Gardabex");
      string sCommand = "SELECT TOP 1 WorkflowInstanceId FROM Cases WHERE CaseStatus<>'Solved' AND CaseStatus<>'Rejected' ORDER BY OpenedDate DESC";
      System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sCommand);

      object result = db.ExecuteScalar(dbCommand);
      if (result != null)
      {
        return result.ToString();
      }
      else
      {
        throw new GardabexException("Problems retrieving most recent workflowInstanceid");
      }
    }

    /// <summary>
    /// Get Case Types
    /// </summary>
    public DsCaseType GetCaseTypes()
    {
      // Fills three tables of a new DsCaseType, each with its own table adapter, and returns them
      // together. Each Fill runs a separate query.
      DsCaseType ds = new DsCaseType();

      DsCaseTypeTableAdapters.CaseTypesTableAdapter atCaseTypes = new DsCaseTypeTableAdapters.CaseTypesTableAdapter();
      atCaseTypes.Fill(ds.CaseTypes);

      DsCaseTypeTableAdapters.CaseTypeGroupsTableAdapter atCaseTypeGroups = new DsCaseTypeTableAdapters.CaseTypeGroupsTableAdapter();
      atCaseTypeGroups.Fill(ds.CaseTypeGroups);

      DsCaseTypeTableAdapters.CaseTypeFieldsTableAdapter atCaseTypeFields = new DsCaseTypeTableAdapters.CaseTypeFieldsTableAdapter();
      atCaseTypeFields.Fill(ds.CaseTypeFields);
      return ds;
    }

    public string GetCaseTypeName(string casetypeid, int version)
    {
      // Looks up one exact version of a case type.
      Database db = DatabaseFactory.CreateDatabase("Gardabex");

      string sCommand = "SELECT Name FROM CaseTypes WHERE IdCaseType=@IdCaseType AND VersionNumber=@Version";
      System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sCommand);
      db.AddInParameter(dbCommand, "@IdCaseType", System.Data.DbType.String, casetypeid);
      db.AddInParameter(dbCommand, "@Version", System.Data.DbType.Int32, version);
      object result = db.ExecuteScalar(dbCommand);
      
      // If no row matches, result is null and null is returned.
      return result == null ? null : result.ToString();
    }



     /// <summary>
     /// Each adapter's Update(ds) writes back the pending changes of its own table in ds, in the
     /// order CaseTypes, CaseTypeGroups, CaseTypeFields. Unlike the other write methods, no row
     /// count is checked.
     /// </summary>
     public void UpdateCaseTypes(DsCaseType ds)
    {
        DsCaseTypeTableAdapters.CaseTypesTableAdapter atCaseTypes = new DsCaseTypeTableAdapters.CaseTypesTableAdapter();
        atCaseTypes.Update(ds);

        DsCaseTypeTableAdapters.CaseTypeGroupsTableAdapter atCaseTypeGroups = new DsCaseTypeTableAdapters.CaseTypeGroupsTableAdapter();
        atCaseTypeGroups.Update(ds);

        DsCaseTypeTableAdapters.CaseTypeFieldsTableAdapter atCaseTypeFields = new DsCaseTypeTableAdapters.CaseTypeFieldsTableAdapter();
        atCaseTypeFields.Update(ds);
    }

    public void DeleteCaseTypes(string id, int version)
    {
        DsCaseTypeTableAdapters.CaseTypesTableAdapter atCaseTypes = new DsCaseTypeTableAdapters.CaseTypesTableAdapter();
        // Only this version of the case type is deleted; the others stay.
        atCaseTypes.DeleteCaseType(id, version);
    }

     /// <summary>
     /// The caller's ds already holds the new rows. ClearBeforeFill is set to false so that Fill
     /// loads the stored rows next to them instead of first emptying the table. Update then writes
     /// back whatever rows the table marks as changed.
     /// </summary>
     public void CreateCaseTypes(DsCaseType ds)
    {
        DsCaseTypeTableAdapters.CaseTypesTableAdapter atCaseTypes = new DsCaseTypeTableAdapters.CaseTypesTableAdapter();
        atCaseTypes.ClearBeforeFill = false;
        atCaseTypes.Fill(ds.CaseTypes);
        atCaseTypes.Update(ds);

        DsCaseTypeTableAdapters.CaseTypeGroupsTableAdapter atCaseTypeGroups = new DsCaseTypeTableAdapters.CaseTypeGroupsTableAdapter();
        atCaseTypeGroups.ClearBeforeFill = false;
        atCaseTypeGroups.Fill(ds.CaseTypeGroups);
        atCaseTypeGroups.Update(ds);

        DsCaseTypeTableAdapters.CaseTypeFieldsTableAdapter atCaseTypeFields = new DsCaseTypeTableAdapters.CaseTypeFieldsTableAdapter();
        atCaseTypeFields.ClearBeforeFill = false;
        atCaseTypeFields.Fill(ds.CaseTypeFields);
        atCaseTypeFields.Update(ds);
    }

     /// <summary>
     /// Return case data table with the cases matching the filter
     /// </summary>
     public DataTable ListCases(CaseDataFilter filter)
     {
        // The SQL text and its parameters come from two separate helpers that read the same
        // filter. A null filter yields every case with no WHERE clause.
        Database db = DatabaseFactory.CreateDatabase("Gardabex");
        string sqlCommand = CreateCaseSqlCommand(filter);
        System.Data.Common.DbCommand dbCommand = CreateCommandParameters(db, filter, sqlCommand);

        DataSet ds = db.ExecuteDataSet(dbCommand);
        return ds.Tables[0];
     }


     /// <summary>
     /// Add note to case
     /// </summary>
     public void AddCaseNote(int ticket, int notenr, string text, string user)
     {
       Database db = DatabaseFactory.CreateDatabase("Gardabex");
       // The note number comes from the caller; nothing here generates or checks it against
       // existing notes.
       string sqlCommand = "insert into CaseNotes ([IDTicket],[IDNote],[Text],[From]) values (@IDTicket, @IDNote, @Text, @UserFrom)";
       System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
       db.AddInParameter(dbCommand, "@IDTicket", System.Data.DbType.Int32, ticket);
       db.AddInParameter(dbCommand, "@IDNote", System.Data.DbType.Int32, notenr);
       db.AddInParameter(dbCommand, "@Text", System.Data.DbType.String, text);
       db.AddInParameter(dbCommand, "@UserFrom", System.Data.DbType.String, user);
       int affected = db.ExecuteNonQuery(dbCommand);
       // Exactly one row must be inserted, otherwise GardabexException is thrown.
       if (affected != 1)
         throw new GardabexException("[AddCaseNote] INSERT statement affected " + affected + " rows. Expected is 1.");
     }

     /// <summary>
     /// Return case type id and Name List
     /// </summary>
     public DataTable ListCaseTypes()
     {
       Database db = DatabaseFactory.CreateDatabase("Gardabex");
       // Yields one row per IDCaseType and Name pair with the highest version number. If a case
       // type's name differs between versions, that type appears once for each name.
       string sqlCommand = " SELECT     IDCaseType, Name, MAX(VersionNumber) AS VersionNumber "+
                              " FROM         CaseTypes " +
                              " GROUP BY IDCaseType, Name " + 
                              " ORDER BY Name ";
       System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
       DataSet ds = db.ExecuteDataSet(dbCommand);
       return ds.Tables[0];
     }

     /// <summary>
     /// Return Casenotes necessary to print a report
     /// </summary>
     public DataTable ListCaseNotes(int IdTicket)
     {
       Database db = DatabaseFactory.CreateDatabase("Gardabex");
       // Notes come back newest first by CreatedDate.
       string sqlCommand = "select * from CaseNotes where IdTicket=@IDTicket order by CreatedDate desc";
       System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
       db.AddInParameter(dbCommand, "@IDTicket", System.Data.DbType.Int32, IdTicket);
       DataSet ds = db.ExecuteDataSet(dbCommand);
       return ds.Tables[0];
     }

     /// <summary>
     /// Return CaseHistory necessary to print report
     /// </summary>
     public DataTable ListCaseHistory(int IdTicket)
     {
       Database db = DatabaseFactory.CreateDatabase("Gardabex");
       // The inner join keeps only history rows whose IDCaseEventType exists in CaseEventTypes,
       // and it renames the event type's Name to EventName. Rows are ordered newest first.
       string sqlCommand = " select IDCaseHistory, IDTicket, h.IDCaseEventType, [Name] as EventName, [Datetime], Responsible, IDOldCaseStatus, IDNewCaseStatus "+
                            " from CaseHistory h, CaseEventTypes e " +
                            " where h.IdTicket=@IDTicket and h.idcaseeventtype=e.idcaseeventtype "+
                            " order by [Datetime] desc ";
       System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
       db.AddInParameter(dbCommand, "@IDTicket", System.Data.DbType.Int32, IdTicket);
       DataSet ds = db.ExecuteDataSet(dbCommand);
       return ds.Tables[0];
       
     }


     /// <summary>
     /// Generate SQL command with a where part depending on enabled filter options
     /// </summary>
     private string CreateCaseSqlCommand(CaseDataFilter filter)
     {
       // The column list renames casestatus to status, so the returned table has a status column
       // instead of CaseStatus.
       string sqlstr = "select idticket, openeddate, closeddate, casestatus as status, requester, assignedto,  subject, incidentType, description, estatus, streetAddress, village, zipCode, priority, priorityType " +
                       " from cases c ";
       if (filter == null)
         return sqlstr;

       // Each active filter appends " condition AND " to this string. A value that is null, empty
       // or only whitespace adds nothing, and a caseStatus of "[all]" also adds nothing.
       string filtered = " WHERE ";
       if (filter.idTicket != null && filter.idTicket.Trim().Length>0)
       {
         filtered += " c.IDTicket=@IDTicket AND ";
       }

       if (filter.caseStatus != null && filter.caseStatus.Trim().Length>0 && filter.caseStatus!="[all]")
       {
         filtered += " c.CaseStatus=@CaseStatus AND ";
       }

       // DateTime.MinValue means the bound is unset. Both bounds are exclusive, so a case opened
       // exactly at dateOpenedFrom is not listed.
       if (filter.dateOpenedFrom > DateTime.MinValue)
       {
         filtered += " OpenedDate>@OpenedDateFrom  AND ";
       }
       if (filter.dateOpenedTo > DateTime.MinValue)
       {
         filtered += " OpenedDate<@OpenedDateTo  AND ";
       }


       // Fields compared with LIKE match substrings, because CreateCommandParameters wraps their
       // values in "%". IDTicket, CaseStatus, Requester and PriorityType are compared for
       // equality.
       if (filter.assignedTo != null && filter.assignedTo.Trim().Length >0)
       {
         filtered += " c.AssignedTo LIKE @AssignedTo AND ";
       }

       if (filter.requester != null && filter.requester.Trim().Length >0)
       {
         filtered += " c.Requester=@Requester AND ";
       }

       if (filter.subjectLike != null && filter.subjectLike.Trim().Length >0)
       {
         filtered += " c.Subject LIKE @Subject AND ";
       }

       if (filter.incidentTypeLike != null && filter.incidentTypeLike.Trim().Length >0)
       {
         filtered += " c.IncidentType LIKE @IncidentType AND ";
       }

       if (filter.description != null && filter.description.Trim().Length >0)
       {
         filtered += " c.Description LIKE @Description AND ";
       }

       if (filter.estatus != null && filter.estatus.Trim().Length >0)
       {
         filtered += " c.Estatus LIKE @Estatus AND ";
       }

       if (filter.streetAddress != null && filter.streetAddress.Trim().Length >0)
       {
         filtered += " c.StreetAddress LIKE @StreetAddress AND ";
       }

       if (filter.village != null && filter.village.Trim().Length >0)
       {
         filtered += " c.Village LIKE @Village AND ";
       }

       if (filter.zipCode != null && filter.zipCode.Trim().Length >0)
       {
         filtered+=" c.ZipCode LIKE @ZipCode AND ";
       }
       if (filter.priority != null && filter.priority.Trim().Length >0)
       {
         filtered += " c.Priority LIKE @Priority AND ";
       }
       if (filter.priorityType != null && filter.priorityType.Trim().Length >0)
       {
         filtered+=" c.PriorityType = @PriorityType AND ";
       }
       
       // With no active filter the string is still " WHERE ", which has no "AND", so nothing is
       // appended. Otherwise the trailing "AND " is cut off. For example, " WHERE
       // c.CaseStatus=@CaseStatus AND " becomes " WHERE  c.CaseStatus=@CaseStatus ".
       if (filtered.IndexOf("AND")>0)
       {
         filtered = filtered.Substring(0, filtered.Length-"AND ".Length);
         sqlstr += filtered;
       }

       return sqlstr;
     }

     /// <summary>
     /// Create Database command from SQL string plus values for parameters
     /// </summary>
     private System.Data.Common.DbCommand CreateCommandParameters(Database db, CaseDataFilter filter, string sqlCommand)
     {
       // Adds a value for each placeholder that CreateCaseSqlCommand may have written for this
       // filter. Changing a condition in one of the two methods requires the same change in the
       // other.
       System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(sqlCommand);
       if (filter == null)
         return dbCommand;

       if (filter.idTicket != null && filter.idTicket.Length>0)
       {
         db.AddInParameter(dbCommand, "@IDTicket", System.Data.DbType.String, filter.idTicket);
       }
       if (filter.caseStatus != null && filter.caseStatus.Length>0 && filter.caseStatus != "[all]")
       {
         db.AddInParameter(dbCommand, "@CaseStatus", System.Data.DbType.String, filter.caseStatus);
       }
       if (filter.dateOpenedFrom > DateTime.MinValue)
       {
         db.AddInParameter(dbCommand, "@OpenedDateFrom", System.Data.DbType.DateTime, filter.dateOpenedFrom);
       }
       if (filter.dateOpenedTo > DateTime.MinValue)
       {
         db.AddInParameter(dbCommand, "@OpenedDateTo", System.Data.DbType.DateTime, filter.dateOpenedTo);
       }
       if (filter.assignedTo != null && filter.assignedTo.Length >0)
       {
         // The value is wrapped for substring matching. For example, an assignedTo of "ann"
         // becomes "%ann%", which matches any AssignedTo containing "ann".
         db.AddInParameter(dbCommand, "@AssignedTo", System.Data.DbType.String, "%" + filter.assignedTo + "%");
       }
       if (filter.requester != null && filter.requester.Length >0)
       {
         db.AddInParameter(dbCommand, "@Requester", System.Data.DbType.String, filter.requester);
       }
       if (filter.subjectLike != null && filter.subjectLike.Length >0)
       {
         db.AddInParameter(dbCommand, "@Subject", System.Data.DbType.String, "%" + filter.subjectLike + "%");
       }
       if (filter.incidentTypeLike != null && filter.incidentTypeLike.Length >0)
       {
         db.AddInParameter(dbCommand, "@IncidentType", System.Data.DbType.String, "%" + filter.incidentTypeLike + "%");
       }
       if (filter.description != null && filter.description.Length >0)
       {
         db.AddInParameter(dbCommand, "@Description", System.Data.DbType.String, "%" + filter.description + "%");
       }
       if (filter.estatus != null && filter.estatus.Length >0)
       {
         db.AddInParameter(dbCommand, "@Estatus", System.Data.DbType.String, "%" + filter.estatus + "%");
       }
       if (filter.streetAddress != null && filter.streetAddress.Length >0)
       {
         db.AddInParameter(dbCommand, "@StreetAddress", System.Data.DbType.String, "%" + filter.streetAddress + "%");
       }
       if (filter.village != null && filter.village.Length >0)
       {
         db.AddInParameter(dbCommand, "@Village", System.Data.DbType.String, "%" + filter.village + "%");
       }
       if (filter.zipCode != null && filter.zipCode.Length >0)
       {
         db.AddInParameter(dbCommand, "@ZipCode", System.Data.DbType.String, "%" + filter.zipCode + "%");
       }
       if (filter.priority != null && filter.priority.Length > 0)
       {
         db.AddInParameter(dbCommand, "@Priority", System.Data.DbType.String, "%" + filter.priority + "%");
       }
       if (filter.priorityType != null && filter.priorityType.Length>0)
       {
         // Passed without wildcards because the SQL compares PriorityType with "=" rather than
         // LIKE.
         db.AddInParameter(dbCommand, "@PriorityType", System.Data.DbType.String, filter.priorityType);
       }
      
       return dbCommand;
     }

  }
}
