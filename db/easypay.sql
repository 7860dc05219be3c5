-- EasyPay database: SQL Server DDL and seed rows in their plainest working form.
-- Loaded through the SQL Server stand-in (stubs/SqlServer --load) by scripts/serve.sh; batches end with GO.
-- Each part of the application keeps its tables and rows in its own section below.

CREATE DATABASE dbCompanyList
GO
USE dbCompanyList
GO
CREATE TABLE tbl_companylist (
    companylist_pid int IDENTITY(1,1) PRIMARY KEY,
    softwarekey nvarchar(50) NOT NULL,
    databaselist nvarchar(1000) NULL
)
INSERT INTO tbl_companylist (softwarekey, databaselist) VALUES ('EVT-KEY-001', 'Evnolix|dbeasypay_evnolix')
GO

CREATE DATABASE dbeasypay_evnolix
GO
USE dbeasypay_evnolix
GO

-- == Company (registration) ==
CREATE TABLE tbl_company (
    company_pid int IDENTITY(1,1) PRIMARY KEY,
    companycode nvarchar(20) NOT NULL,
    companyname nvarchar(200) NULL
)
INSERT INTO tbl_company (companycode, companyname) VALUES ('evtevo', 'Evnolix Technologies')
GO

-- == Login, employees and menus ==
GO

-- == Employee profile ==
GO

-- == Leave ==
-- Leave/attendance kinds: a category holds the rules (isleave 1 for leaves; int flags are the ones the service filters on),
-- a type is what an application names; balances per employee and type.
CREATE TABLE tbl_attendancecategory (
    attendancecategory_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    attendancecategorydisplayname nvarchar(100) NOT NULL,
    isleave int NOT NULL DEFAULT 0,
    isshifttype int NOT NULL DEFAULT 0,
    isCompensatory bit NOT NULL DEFAULT 0,
    iscompensatorywork bit NOT NULL DEFAULT 0,
    isOptional bit NOT NULL DEFAULT 0,
    isothr bit NOT NULL DEFAULT 0,
    isOnDuty bit NOT NULL DEFAULT 0,
    waiver bit NOT NULL DEFAULT 0,
    isfuturedateblocked bit NOT NULL DEFAULT 0,
    isreasoncompulsory bit NOT NULL DEFAULT 0,
    notapplicabletomale bit NOT NULL DEFAULT 0,
    notapplicabletofemale bit NOT NULL DEFAULT 0,
    attachpolicydays decimal(6,1) NOT NULL DEFAULT 0,
    isSubType bit NOT NULL DEFAULT 0,
    ispredefinedreason bit NOT NULL DEFAULT 0,
    reasonminchar int NOT NULL DEFAULT 0,
    restrict_hourbasis bit NOT NULL DEFAULT 0,
    restrict_daybasis bit NOT NULL DEFAULT 0,
    restrict_halfday bit NOT NULL DEFAULT 0,
    enablemultipleodappfortimebasis bit NOT NULL DEFAULT 0,
    hasbalance bit NOT NULL DEFAULT 0,
    authlevels int NOT NULL DEFAULT 1
)
CREATE TABLE tbl_attendancetype (
    attendancetype_pid int IDENTITY(1,1) PRIMARY KEY,
    attendancecategory_fid int NOT NULL,
    attendancetypecode nvarchar(20) NOT NULL,
    attendancetypedisplayname nvarchar(100) NOT NULL
)
CREATE TABLE tbl_leavebalance (
    leavebalance_pid int IDENTITY(1,1) PRIMARY KEY,
    employee_fid int NOT NULL,
    attendancetype_fid int NOT NULL,
    balance decimal(6,1) NOT NULL
)
-- Applications: status P pending, A accepted, R rejected; leaveapptype 0 leave, 1 adjustment, 4 attendance.
CREATE TABLE tbl_la (
    la_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    ladate datetime NOT NULL,
    attendancetype_fid int NOT NULL,
    leaveapptype int NOT NULL DEFAULT 0,
    fromdate datetime NOT NULL,
    todate datetime NOT NULL,
    fromdatehalf bit NOT NULL DEFAULT 0,
    isfrom1sthalf bit NOT NULL DEFAULT 0,
    isfrom2ndhalf bit NOT NULL DEFAULT 0,
    todatehalf bit NOT NULL DEFAULT 0,
    isto1sthalf bit NOT NULL DEFAULT 0,
    totaldays decimal(6,1) NOT NULL,
    totalhours decimal(6,2) NULL,
    fromtime nvarchar(20) NULL,
    totime nvarchar(20) NULL,
    leavereason nvarchar(500) NULL,
    laremarks nvarchar(500) NULL,
    ccto nvarchar(200) NULL,
    level int NOT NULL DEFAULT 1,
    status char(1) NOT NULL DEFAULT 'P',
    createdby int NULL
)
-- Each step of an application: a SEND row for the one who acts and a RECEIVE row for the one it goes to
-- (employee_fid owns the row, otheremployee_fid is the other side). action SUBMIT, ACCEPT or REJECT.
CREATE TABLE tbl_lamovement (
    lamovement_pid int IDENTITY(1,1) PRIMARY KEY,
    la_fid int NOT NULL,
    employee_fid int NOT NULL,
    otheremployee_fid int NULL,
    action nvarchar(20) NOT NULL,
    subaction nvarchar(10) NOT NULL,
    level int NOT NULL DEFAULT 1,
    movementdate datetime NOT NULL,
    remarks nvarchar(500) NULL
)
-- Attached documents: approved 0 not yet, 1 approved, 2 rejected (by actionby_fid at actiondate).
CREATE TABLE tbl_la_document (
    la_document_pid int IDENTITY(1,1) PRIMARY KEY,
    la_fid int NOT NULL,
    document varbinary(max) NULL,
    documentdate datetime NULL,
    documentname nvarchar(200) NULL,
    actualname nvarchar(200) NULL,
    documentdescription nvarchar(500) NULL,
    approved int NOT NULL DEFAULT 0,
    actionby_fid int NULL,
    actiondate datetime NULL,
    employee_fid int NULL
)
-- Worked days used by a compensatory-off leave.
CREATE TABLE tbl_la_compensatory (
    la_compensatory_pid int IDENTITY(1,1) PRIMARY KEY,
    la_fid int NOT NULL,
    employee_fid int NOT NULL,
    compwork_date datetime NOT NULL,
    isdeleted int NOT NULL DEFAULT 0
)
CREATE TABLE tbl_attendancepolicy (
    attendancepolicy_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    ApplicabletoCompany bit NOT NULL DEFAULT 1,
    attendancecategory_fid int NOT NULL,
    branch_fid int NULL,
    grade_fid int NULL,
    attendancepolicyxml nvarchar(max) NULL
)
CREATE TABLE tbl_holiday (
    holiday_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    holidayname nvarchar(100) NOT NULL,
    holidaydate datetime NOT NULL,
    isoptional bit NOT NULL DEFAULT 0
)
-- Payroll months (monthval yyyyMM).
CREATE TABLE tbl_monthval (
    monthval int PRIMARY KEY,
    monthstartdate datetime NOT NULL,
    monthenddate datetime NOT NULL
)
-- Self-service attendance lock: [None] 1 no lock; else a manual lock date, or an automatic cut-off at a month's end plus grace days.
CREATE TABLE tbl_attendancelock (
    attendancelock_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    [None] bit NOT NULL DEFAULT 0,
    checkSelfServiceManualLockDate bit NOT NULL DEFAULT 0,
    SelfServiceManualLockDate datetime NULL,
    SelfServiceAutoCutoff int NOT NULL DEFAULT 0,
    SelfServiceGracePeriod int NOT NULL DEFAULT 0
)
-- Month parts of the year, as dd/MM/yyyy text whose year the service replaces.
CREATE TABLE tbl_monthvalpart (
    monthvalpart_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    monthvalpartno int NOT NULL,
    monthvalpartstartdate nvarchar(10) NOT NULL,
    monthvalpartenddate nvarchar(10) NOT NULL
)
GO

declare @c int
set @c = (select company_pid from tbl_company where companycode = 'evtevo')
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave, hasbalance, isreasoncompulsory) VALUES (@c, 'Casual Leave', 1, 1, 1)
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave, hasbalance, attachpolicydays) VALUES (@c, 'Sick Leave', 1, 1, 2)
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave) VALUES (@c, 'Leave Without Pay', 1)
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave, isOptional) VALUES (@c, 'Optional Holiday', 1, 1)
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave, isOnDuty, restrict_hourbasis) VALUES (@c, 'On Duty', 0, 1, 1)
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave) VALUES (@c, 'Missed Punch', 0)
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave, isshifttype) VALUES (@c, 'Shift Change', 0, 1)
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'CL', 'Casual Leave' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Casual Leave'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'SL', 'Sick Leave' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Sick Leave'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'LWP', 'Leave Without Pay' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Leave Without Pay'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'OH', 'Optional Holiday' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Optional Holiday'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'OD', 'On Duty' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'On Duty'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'MP', 'Missed Punch' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Missed Punch'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'SC', 'Shift Change' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Shift Change'
INSERT INTO tbl_holiday (company_fid, holidayname, holidaydate, isoptional) VALUES (@c, 'Founders Day', dateadd(day, 10, getdate()), 1)
INSERT INTO tbl_holiday (company_fid, holidayname, holidaydate, isoptional) VALUES (@c, 'Company Day', dateadd(day, 12, getdate()), 0)
INSERT INTO tbl_attendancelock (company_fid, [None], checkSelfServiceManualLockDate, SelfServiceManualLockDate) VALUES (@c, 0, 1, '2024-01-01')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 1, '01/01/2000', '31/01/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 2, '01/02/2000', '28/02/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 3, '01/03/2000', '31/03/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 4, '01/04/2000', '30/04/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 5, '01/05/2000', '31/05/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 6, '01/06/2000', '30/06/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 7, '01/07/2000', '31/07/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 8, '01/08/2000', '31/08/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 9, '01/09/2000', '30/09/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 10, '01/10/2000', '31/10/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 11, '01/11/2000', '30/11/2000')
INSERT INTO tbl_monthvalpart (company_fid, monthvalpartno, monthvalpartstartdate, monthvalpartenddate) VALUES (@c, 12, '01/12/2000', '31/12/2000')
GO

-- Balances and applications of employee 00110, who reports to his manager: one pending, one accepted, one rejected.
declare @c int
declare @e int
declare @m int
declare @la int
set @c = (select company_pid from tbl_company where companycode = 'evtevo')
set @e = (select employee_pid from tbl_employee where employeecode = '00110')
set @m = (select top 1 targetreportingto_fid from tbl_employeereporting where targetemployee_fid = @e and isnull(primereporting,0) = 1)
INSERT INTO tbl_leavebalance (employee_fid, attendancetype_fid, balance) SELECT @e, attendancetype_pid, 10 FROM tbl_attendancetype WHERE attendancetypecode = 'CL'
INSERT INTO tbl_leavebalance (employee_fid, attendancetype_fid, balance) SELECT @e, attendancetype_pid, 5 FROM tbl_attendancetype WHERE attendancetypecode = 'SL'
INSERT INTO tbl_leavebalance (employee_fid, attendancetype_fid, balance) SELECT @m, attendancetype_pid, 12 FROM tbl_attendancetype WHERE attendancetypecode = 'CL'
INSERT INTO tbl_la (company_fid, employee_fid, ladate, attendancetype_fid, leaveapptype, fromdate, todate, totaldays, leavereason, level, status)
    VALUES (@c, @e, dateadd(day, -3, getdate()), (select attendancetype_pid from tbl_attendancetype where attendancetypecode = 'CL'), 0, '2026-01-20', '2026-01-20', 1, N'Family function', 1, 'P')
set @la = @@identity
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @e, @m, 'SUBMIT', 'SEND', 1, dateadd(day, -3, getdate()))
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @m, @e, 'SUBMIT', 'RECEIVE', 1, dateadd(day, -3, getdate()))
INSERT INTO tbl_la_document (la_fid, document, documentdate, documentname, actualname, documentdescription, approved, employee_fid)
    VALUES (@la, 0x496E7669746174696F6E, dateadd(day, -3, getdate()), N'invitation.txt', N'invitation.txt', N'Invitation card', 0, @e)
INSERT INTO tbl_la (company_fid, employee_fid, ladate, attendancetype_fid, leaveapptype, fromdate, todate, totaldays, leavereason, level, status)
    VALUES (@c, @e, dateadd(day, -10, getdate()), (select attendancetype_pid from tbl_attendancetype where attendancetypecode = 'SL'), 0, '2026-01-12', '2026-01-13', 2, N'Fever', 1, 'A')
set @la = @@identity
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @e, @m, 'SUBMIT', 'SEND', 1, dateadd(day, -10, getdate()))
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @m, @e, 'SUBMIT', 'RECEIVE', 1, dateadd(day, -10, getdate()))
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate, remarks) VALUES (@la, @m, @e, 'ACCEPT', 'SEND', 1, dateadd(day, -9, getdate()), N'Get well soon')
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate, remarks) VALUES (@la, @e, @m, 'ACCEPT', 'RECEIVE', 1, dateadd(day, -9, getdate()), N'Get well soon')
INSERT INTO tbl_la (company_fid, employee_fid, ladate, attendancetype_fid, leaveapptype, fromdate, todate, totaldays, leavereason, level, status)
    VALUES (@c, @e, dateadd(day, -6, getdate()), (select attendancetype_pid from tbl_attendancetype where attendancetypecode = 'CL'), 0, '2026-01-27', '2026-01-28', 2, N'Trip', 1, 'R')
set @la = @@identity
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @e, @m, 'SUBMIT', 'SEND', 1, dateadd(day, -6, getdate()))
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @m, @e, 'SUBMIT', 'RECEIVE', 1, dateadd(day, -6, getdate()))
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate, remarks) VALUES (@la, @m, @e, 'REJECT', 'SEND', 1, dateadd(day, -5, getdate()), N'Release week')
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate, remarks) VALUES (@la, @e, @m, 'REJECT', 'RECEIVE', 1, dateadd(day, -5, getdate()), N'Release week')
GO

-- == Reimbursement ==
GO

-- == Attendance ==
GO

-- == Loan ==
GO
