-- Gardabex database: tables and procedures that the data access reads and writes.
-- MariaDB SQL, loaded by scripts/start-db.sh into a server run with sql_mode MSSQL and
-- lower_case_table_names=1; the SQL Server stand-in (stubs/SqlServer) speaks T-SQL to it.

-- Columns in the order CaseDataAccess.GetCaseData reads them (0 to 20).
CREATE TABLE Cases (
  IDTicket INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  WorkflowInstanceId VARCHAR(50) NOT NULL,
  OpenedDate DATETIME(3) NOT NULL,
  Priority VARCHAR(50) NOT NULL,
  PriorityType VARCHAR(50) NOT NULL,
  Requester VARCHAR(100) NOT NULL,
  CaseStatus VARCHAR(50) NOT NULL,
  IDCaseType VARCHAR(50) NOT NULL,
  Subject VARCHAR(255) NOT NULL,
  IncidentType VARCHAR(100) NOT NULL,
  Description TEXT NOT NULL,
  Estatus VARCHAR(50) NOT NULL,
  StreetAddress VARCHAR(255) NOT NULL,
  Village VARCHAR(100) NOT NULL,
  ZipCode VARCHAR(20) NOT NULL,
  Solution TEXT NULL,
  CaseTypeVersion INT NOT NULL,
  ExtendedData LONGTEXT NULL,
  PostponedDate DATETIME NULL,
  AssignedTo VARCHAR(100) NULL,
  ClosedDate DATETIME NULL,
  UNIQUE KEY UK_Cases_WorkflowInstanceId (WorkflowInstanceId)
);

CREATE TABLE CaseNotes (
  IDTicket INT NOT NULL,
  IDNote INT NOT NULL,
  `Text` TEXT NOT NULL,
  `From` VARCHAR(100) NULL,
  CreatedDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
  PRIMARY KEY (IDTicket, IDNote),
  FOREIGN KEY (IDTicket) REFERENCES Cases (IDTicket)
);

CREATE TABLE CaseEventTypes (
  IDCaseEventType INT NOT NULL PRIMARY KEY,
  Name VARCHAR(50) NOT NULL
);
INSERT INTO CaseEventTypes (IDCaseEventType, Name) VALUES (1, 'Case Created'), (2, 'Case Updated');

CREATE TABLE CaseHistory (
  IDCaseHistory INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  IDTicket INT NOT NULL,
  IDCaseEventType INT NOT NULL,
  `Datetime` DATETIME(3) NOT NULL,
  Responsible VARCHAR(100) NULL,
  IDOldCaseStatus VARCHAR(50) NULL,
  IDNewCaseStatus VARCHAR(50) NULL,
  FOREIGN KEY (IDTicket) REFERENCES Cases (IDTicket),
  FOREIGN KEY (IDCaseEventType) REFERENCES CaseEventTypes (IDCaseEventType)
);

CREATE TABLE CaseTypes (
  IDCaseType VARCHAR(50) NOT NULL,
  VersionNumber INT NOT NULL,
  Name VARCHAR(100) NOT NULL,
  PRIMARY KEY (IDCaseType, VersionNumber)
);

CREATE TABLE CaseTypeGroups (
  IDCaseGroup INT NOT NULL PRIMARY KEY,
  IDCaseType VARCHAR(50) NOT NULL,
  VersionNumber INT NOT NULL,
  Name VARCHAR(100) NOT NULL,
  Label VARCHAR(255) NULL,
  Tooltip VARCHAR(255) NULL,
  Visible VARCHAR(1000) NULL,
  `ReadOnly` VARCHAR(1000) NULL,
  FOREIGN KEY (IDCaseType, VersionNumber) REFERENCES CaseTypes (IDCaseType, VersionNumber) ON DELETE CASCADE
);

CREATE TABLE CaseTypeFields (
  IDCaseType VARCHAR(50) NOT NULL,
  VersionNumber INT NOT NULL,
  Name VARCHAR(100) NOT NULL,
  IDCaseGroup INT NULL,
  Label VARCHAR(255) NULL,
  NETType VARCHAR(100) NOT NULL,
  NETControlType INT NOT NULL,
  IDCustomEnumeration INT NULL,
  Tooltip VARCHAR(255) NULL,
  Visible VARCHAR(1000) NULL,
  `ReadOnly` VARCHAR(1000) NULL,
  Required VARCHAR(1000) NULL,
  DefaultValue VARCHAR(1000) NULL,
  PRIMARY KEY (IDCaseType, VersionNumber, Name),
  FOREIGN KEY (IDCaseType, VersionNumber) REFERENCES CaseTypes (IDCaseType, VersionNumber) ON DELETE CASCADE,
  FOREIGN KEY (IDCaseGroup) REFERENCES CaseTypeGroups (IDCaseGroup) ON DELETE CASCADE
);

-- Columns in the order AdminDataAccess.GetCustomEnumeration reads them.
CREATE TABLE CustomEnumerations (
  IDCustomEnumeration INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  Description VARCHAR(255) NULL,
  DatasourceType INT NOT NULL,
  Expression TEXT NOT NULL,
  ParameterName1 VARCHAR(50) NULL,
  ParameterName2 VARCHAR(50) NULL,
  ParameterType1 VARCHAR(50) NULL,
  ParameterType2 VARCHAR(50) NULL
);

CREATE TABLE LookupTables (
  IDLookupTable INT NOT NULL PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  Description VARCHAR(255) NULL
);

CREATE TABLE LookupValues (
  IDLookupTable INT NOT NULL,
  `Value` VARCHAR(100) NOT NULL,
  Label VARCHAR(255) NOT NULL,
  Description VARCHAR(255) NULL,
  PRIMARY KEY (IDLookupTable, `Value`),
  FOREIGN KEY (IDLookupTable) REFERENCES LookupTables (IDLookupTable)
);

CREATE TABLE SystemParameters (
  ParameterName VARCHAR(100) NOT NULL PRIMARY KEY,
  ParameterValue VARCHAR(1000) NOT NULL
);

DELIMITER //

-- Stores a new case (text not given is stored as '') and selects its ticket.
CREATE PROCEDURE USP_CreateCaseData(
  Priority VARCHAR(50), PriorityType VARCHAR(50), CaseStatus VARCHAR(50), IDCaseType VARCHAR(50),
  CaseTypeVersion INT, Requester VARCHAR(100), Subject VARCHAR(255), IncidentType VARCHAR(100),
  Description TEXT, Estatus VARCHAR(50), StreetAddress VARCHAR(255), Village VARCHAR(100),
  ZipCode VARCHAR(20), Solution TEXT, ExtendedData LONGTEXT, WorkflowInstanceId VARCHAR(50))
BEGIN
  INSERT INTO Cases (WorkflowInstanceId, OpenedDate, Priority, PriorityType, Requester, CaseStatus,
    IDCaseType, Subject, IncidentType, Description, Estatus, StreetAddress, Village, ZipCode,
    Solution, CaseTypeVersion, ExtendedData)
  VALUES (WorkflowInstanceId, NOW(3), COALESCE(Priority, ''), COALESCE(PriorityType, ''),
    COALESCE(Requester, ''), COALESCE(CaseStatus, ''), COALESCE(IDCaseType, ''), COALESCE(Subject, ''),
    COALESCE(IncidentType, ''), COALESCE(Description, ''), COALESCE(Estatus, ''),
    COALESCE(StreetAddress, ''), COALESCE(Village, ''), COALESCE(ZipCode, ''), Solution,
    CaseTypeVersion, ExtendedData);
  SET @NewTicket = LAST_INSERT_ID();
  INSERT INTO CaseHistory (IDTicket, IDCaseEventType, `Datetime`, Responsible, IDOldCaseStatus, IDNewCaseStatus)
  VALUES (@NewTicket, 1, NOW(3), Requester, NULL, CaseStatus);
  SELECT @NewTicket AS IDTicket;
END //

-- Updates a case and writes its CaseHistory row: two rows in all.
CREATE PROCEDURE USP_UpdateCaseData(
  IDTicket INT, Priority VARCHAR(50), PriorityType VARCHAR(50), Subject VARCHAR(255),
  IncidentType VARCHAR(100), Description TEXT, Estatus VARCHAR(50), StreetAddress VARCHAR(255),
  Village VARCHAR(100), ZipCode VARCHAR(20), CaseStatus VARCHAR(50), Solution TEXT,
  ExtendedData LONGTEXT, AssignedTo VARCHAR(100), PostponedDate DATETIME, `User` VARCHAR(100))
BEGIN
  DECLARE OldStatus VARCHAR(50);
  SELECT c.CaseStatus INTO OldStatus FROM Cases c WHERE c.IDTicket = IDTicket;
  UPDATE Cases c SET c.Priority = COALESCE(Priority, ''), c.PriorityType = COALESCE(PriorityType, ''),
    c.Subject = COALESCE(Subject, ''), c.IncidentType = COALESCE(IncidentType, ''),
    c.Description = COALESCE(Description, ''), c.Estatus = COALESCE(Estatus, ''),
    c.StreetAddress = COALESCE(StreetAddress, ''), c.Village = COALESCE(Village, ''),
    c.ZipCode = COALESCE(ZipCode, ''), c.CaseStatus = COALESCE(CaseStatus, ''), c.Solution = Solution,
    c.ExtendedData = ExtendedData, c.AssignedTo = AssignedTo, c.PostponedDate = PostponedDate
  WHERE c.IDTicket = IDTicket;
  INSERT INTO CaseHistory (IDTicket, IDCaseEventType, `Datetime`, Responsible, IDOldCaseStatus, IDNewCaseStatus)
  VALUES (IDTicket, 2, NOW(3), `User`, OldStatus, CaseStatus);
END //

DELIMITER ;
