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
GO

-- == Reimbursement ==
GO

-- == Attendance ==
-- punches of the mobile app (one row per IN or OUT), the day's attendance, hardware punches
CREATE TABLE tbl_attendancetimerecord (
    attendancetimerecord_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    attendance_date datetime NOT NULL,
    intime datetime NULL,
    outtime datetime NULL,
    inip nvarchar(50) NULL,
    outip nvarchar(50) NULL,
    location nvarchar(500) NULL,
    latitude float NULL,
    longitude float NULL,
    facilityno nvarchar(20) NULL,
    recordtype nvarchar(10) NULL,
    deviceid nvarchar(200) NULL,
    costcenter_fid int NULL,
    locationaccuracy nvarchar(50) NULL,
    locationprovider nvarchar(50) NULL,
    locationfetchtime nvarchar(50) NULL,
    app_mark_inout_remarks varchar(300) NULL,
    selfie nvarchar(200) NULL
)
CREATE TABLE tbl_attendance (
    attendance_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    attendance_date_from datetime NOT NULL,
    attendance_date_to datetime NULL,
    intime datetime NULL,
    outtime datetime NULL
)
CREATE TABLE tbl_ta_timelog (
    timelog_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    logtime datetime NOT NULL,
    logIP nvarchar(50) NULL
)
-- cost centres an employee may mark attendance against
CREATE TABLE tbl_costcenter (
    costcenter_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    costcentername nvarchar(200) NOT NULL
)
CREATE TABLE tbl_employeecostcenter (
    employeecostcenter_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    costcenter_fid int NOT NULL
)
-- location tracking: tracks, their locations, time slots and the settings that give them to employees
CREATE TABLE tbl_tracking (
    tracking_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    trackdate datetime NOT NULL,
    starttime datetime NOT NULL,
    endtime datetime NOT NULL
)
CREATE TABLE tbl_trackingdetails (
    trackingdetails_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    tracking_fid int NULL,
    tracklatitude float NOT NULL,
    tracklongitude float NOT NULL,
    tracktime datetime NULL,
    trackaddress nvarchar(500) NULL,
    speed float NULL,
    provider nvarchar(50) NULL,
    hasSpeed bit NULL,
    hasBearing bit NULL,
    hasAltitude bit NULL,
    hasAccuracy bit NULL,
    bearing float NULL,
    altitude float NULL,
    accuracy float NULL,
    deviceid nvarchar(200) NULL
)
CREATE TABLE tbl_trackingtimeslot (
    trackingtimeslot_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    starttime datetime NOT NULL,
    endtime datetime NOT NULL
)
-- trackingtimeslot_fid: comma-separated slot ids; datefilter: all, date (filtereddates: days of the month) or day
CREATE TABLE tbl_trackingsettings (
    trackingsettings_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    rights_fid int NULL,
    trackingtimeslot_fid nvarchar(200) NOT NULL,
    datefilter nvarchar(10) NOT NULL,
    filtereddates nvarchar(200) NULL
)
GO

-- the app-marking right (mobileapp_markattendance): all seed employees but 00140, kept without it
ALTER TABLE tbl_employee ADD mobileapp_markattendance bit NULL
GO
UPDATE tbl_employee SET mobileapp_markattendance = 1 WHERE company_fid = 1
INSERT INTO tbl_employee (company_fid, employeecode, fname, mname, lname, gender, branch_fid, department_fid, grade_fid, designation_fid,
    employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated, mobileapp_markattendance)
VALUES (1, '00140', 'Kiran', '', 'Rao', 'M', 2, 2, 2, 3, 1, 1, 1, 0, 0, 0)
INSERT INTO tbl_users (company_fid, employee_fid, loginname, loginpassword, usertype, deactivated)
SELECT 1, employee_pid, '00140', 'emp140', 'E', 0 FROM tbl_employee WHERE employeecode = '00140'

INSERT INTO tbl_costcenter (company_fid, costcentername) VALUES (1, 'Client Site Mumbai')
INSERT INTO tbl_costcenter (company_fid, costcentername) VALUES (1, 'Head Office Projects')
INSERT INTO tbl_costcenter (company_fid, costcentername) VALUES (1, 'Pune Operations')
INSERT INTO tbl_employeecostcenter (company_fid, employee_fid, costcenter_fid)
SELECT 1, employee_pid, costcenter_pid FROM tbl_employee, tbl_costcenter
WHERE employeecode IN ('00100', '00110') AND costcentername IN ('Client Site Mumbai', 'Head Office Projects')
INSERT INTO tbl_employeecostcenter (company_fid, employee_fid, costcenter_fid)
SELECT 1, employee_pid, costcenter_pid FROM tbl_employee, tbl_costcenter
WHERE employeecode IN ('00120', '00140') AND costcentername = 'Pune Operations'

-- 2024-03-15: 00110 punched twice at the hardware and has the day's attendance; 00120 punched once
INSERT INTO tbl_ta_timelog (company_fid, employee_fid, logtime, logIP)
SELECT 1, employee_pid, '2024-03-15 09:02:00', '10.0.0.21' FROM tbl_employee WHERE employeecode = '00110'
INSERT INTO tbl_ta_timelog (company_fid, employee_fid, logtime, logIP)
SELECT 1, employee_pid, '2024-03-15 18:05:00', '10.0.0.21' FROM tbl_employee WHERE employeecode = '00110'
INSERT INTO tbl_ta_timelog (company_fid, employee_fid, logtime, logIP)
SELECT 1, employee_pid, '2024-03-15 09:30:00', NULL FROM tbl_employee WHERE employeecode = '00120'
INSERT INTO tbl_attendance (company_fid, employee_fid, attendance_date_from, attendance_date_to, intime, outtime)
SELECT 1, employee_pid, '2024-03-15', '2024-03-15', '2024-03-15 09:02:00', '2024-03-15 18:05:00' FROM tbl_employee WHERE employeecode = '00110'

-- tracking: slots 09-10, 10-11, 14-15, 15-16 every day for Head Office (branch 1) employees
INSERT INTO tbl_trackingtimeslot (company_fid, starttime, endtime) VALUES (1, '1900-01-01 09:00:00', '1900-01-01 10:00:00')
INSERT INTO tbl_trackingtimeslot (company_fid, starttime, endtime) VALUES (1, '1900-01-01 10:00:00', '1900-01-01 11:00:00')
INSERT INTO tbl_trackingtimeslot (company_fid, starttime, endtime) VALUES (1, '1900-01-01 14:00:00', '1900-01-01 15:00:00')
INSERT INTO tbl_trackingtimeslot (company_fid, starttime, endtime) VALUES (1, '1900-01-01 15:00:00', '1900-01-01 16:00:00')
INSERT INTO tbl_utilityrights (company_fid, applicablebranch, applicabledepartment, applicablegrade, applicabledesignation, applicableemployee)
VALUES (1, '1', '', '', '', '')
INSERT INTO tbl_trackingsettings (company_fid, rights_fid, trackingtimeslot_fid, datefilter, filtereddates)
SELECT 1, max(rights_pid), '1,2,3,4', 'all', '' FROM tbl_utilityrights WHERE applicablebranch = '1'
GO

-- == Loan ==
GO
