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
    companyname nvarchar(200) NULL,
    companygroup nvarchar(50) NULL
)
INSERT INTO tbl_company (companycode, companyname, companygroup) VALUES ('evtevo', 'Evnolix Technologies', 'EVT')
GO

-- == Login, employees and menus ==
-- Seed logins of company evtevo (tbl_users; passwords plain, as M_Login compares them):
--   00100 / mgr100     Rajesh Sharma, manager (Head Office, Software): prime reporting person of 00110, 00120 and 00130
--   00110 / emp110     Asha Nair, ordinary employee (Head Office, Software)
--   00120 / emp120     Vikram Patil, ordinary employee (Pune Branch, Accounts); UNIT_MASTER applies to his branch only
--   00130 / emp130     Meera Joshi, ordinary employee kept for the password-change tests (other tests: don't use her)
--   superadmin / super123   super-admin user (no employee, no company): LoginMain.aspx lists the companies
-- Application resources that set the session flags (EasyPay.Users) when active for the company and applicable
-- to the employee (tbl_utilityrights criteria): UNIT_MASTER, RESTRICT_MSS_ATTENDANCE, RESTRICT_OD_DAYBASIS,
-- RESTRICT_OD_HOURBASIS, DATE_ATTENDANCE, MOBILE_APP_LOCATION.
CREATE TABLE tbl_region (
    region_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    regionname nvarchar(100) NULL
)
CREATE TABLE tbl_branch (
    branch_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    region_fid int NULL,
    branchname nvarchar(100) NULL
)
CREATE TABLE tbl_department (
    department_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    departmentname nvarchar(100) NULL
)
CREATE TABLE tbl_grade (
    grade_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    gradename nvarchar(100) NULL,
    gradewisestructure bit NULL DEFAULT 0
)
CREATE TABLE tbl_designation (
    designation_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    designationname nvarchar(100) NULL
)
CREATE TABLE tbl_unit (
    unit_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    unitname nvarchar(100) NULL
)
CREATE TABLE tbl_employeecategory (
    employeecategory_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    employeecategoryname nvarchar(100) NULL
)
CREATE TABLE tbl_division (
    division_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    divisionname nvarchar(100) NULL
)
CREATE TABLE tbl_project (
    project_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    projectname nvarchar(100) NULL
)
CREATE TABLE tbl_employee (
    employee_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employeecode nvarchar(20) NOT NULL,
    title nvarchar(10) NULL,
    fname nvarchar(50) NULL,
    mname nvarchar(50) NULL,
    lname nvarchar(50) NULL,
    gender nvarchar(1) NULL,
    email nvarchar(100) NULL,
    mobile nvarchar(20) NULL,
    pan nvarchar(20) NULL,
    dateofbirth datetime NULL,
    dateofjoining datetime NULL,
    branch_fid int NULL,
    department_fid int NULL,
    grade_fid int NULL,
    designation_fid int NULL,
    unit_fid int NULL,
    employeecategory_fid int NULL,
    division_fid int NULL,
    project_fid int NULL,
    ct_fid int NULL,
    employeenonactive bit NULL DEFAULT 0,
    deactivated bit NULL DEFAULT 0,
    mobileapp_deviceid nvarchar(200) NULL,
    mobileapp_registrationtokenid nvarchar(500) NULL
)
CREATE TABLE tbl_users (
    user_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    employee_fid int NULL,
    loginname nvarchar(50) NOT NULL,
    loginpassword nvarchar(100) NULL,
    usertype nvarchar(1) NULL,
    deactivated bit NULL DEFAULT 0
)
CREATE TABLE tbl_employeereportingtype (
    reportingtype_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    reportingname nvarchar(100) NULL
)
CREATE TABLE tbl_employeereporting (
    employeereporting_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    targetemployee_fid int NOT NULL,
    targetreportingto_fid int NOT NULL,
    reportingtype_fid int NULL,
    primereporting bit NULL DEFAULT 0,
    fromdate datetime NULL,
    todate datetime NULL
)
CREATE TABLE tbl_employeeimage (
    employeeimage_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    employee_fid int NOT NULL,
    employeeimage varbinary(max) NULL,
    employeeimagedefault bit NULL DEFAULT 0,
    modifieddate datetime NULL
)
CREATE TABLE tbl_utilityrights (
    rights_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    applicablebranch nvarchar(500) NULL,
    applicabledepartment nvarchar(500) NULL,
    applicablegrade nvarchar(500) NULL,
    applicabledesignation nvarchar(500) NULL,
    applicableemployee nvarchar(500) NULL
)
CREATE TABLE tbl_ApplicationResources (
    res_pid nvarchar(50) NOT NULL PRIMARY KEY,
    resourcename nvarchar(200) NULL,
    moduleEP bit NULL DEFAULT 0,
    deactivated bit NULL DEFAULT 0
)
CREATE TABLE tbl_ApplicationResources_Company (
    appresourcecompany_pid int IDENTITY(1,1) PRIMARY KEY,
    res_fid nvarchar(50) NOT NULL,
    company_fid int NOT NULL,
    rights_fid int NULL,
    deactivatedbyclient bit NULL DEFAULT 0
)
CREATE TABLE tbl_pages (
    page_id nvarchar(50) NOT NULL PRIMARY KEY,
    pagetitle nvarchar(200) NULL,
    pageurl nvarchar(200) NULL,
    res_fid nvarchar(50) NULL,
    sortorder int NULL
)
CREATE TABLE tbl_customdata (
    customdata_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NULL,
    datakey nvarchar(100) NULL,
    datavalue nvarchar(500) NULL
)
CREATE TABLE tbl_app_menus (
    menucode nvarchar(50) NOT NULL PRIMARY KEY,
    menutitle nvarchar(200) NULL,
    url nvarchar(200) NULL,
    image_source nvarchar(200) NULL,
    resource_fid nvarchar(50) NULL,
    enable bit NULL DEFAULT 0,
    sortorder decimal(6,2) NULL
)
CREATE TABLE tbl_appmenus (
    appmenu_pid nvarchar(50) NOT NULL PRIMARY KEY,
    menutitle nvarchar(200) NULL,
    url nvarchar(200) NULL,
    isparent bit NULL,
    parentid nvarchar(50) NULL,
    querystring nvarchar(200) NULL,
    menudisable bit NULL,
    sortorder decimal(6,2) NULL,
    imagesource nvarchar(200) NULL,
    resource_fid nvarchar(50) NULL
)
GO

INSERT INTO tbl_region (company_fid, regionname) VALUES (1, 'West')
INSERT INTO tbl_branch (company_fid, region_fid, branchname) VALUES (1, 1, 'Head Office')
INSERT INTO tbl_branch (company_fid, region_fid, branchname) VALUES (1, 1, 'Pune Branch')
INSERT INTO tbl_department (company_fid, departmentname) VALUES (1, 'Software')
INSERT INTO tbl_department (company_fid, departmentname) VALUES (1, 'Accounts')
INSERT INTO tbl_grade (company_fid, gradename, gradewisestructure) VALUES (1, 'Manager Grade', 0)
INSERT INTO tbl_grade (company_fid, gradename, gradewisestructure) VALUES (1, 'Staff Grade', 0)
INSERT INTO tbl_designation (company_fid, designationname) VALUES (1, 'Project Manager')
INSERT INTO tbl_designation (company_fid, designationname) VALUES (1, 'Software Engineer')
INSERT INTO tbl_designation (company_fid, designationname) VALUES (1, 'Accountant')
INSERT INTO tbl_unit (company_fid, unitname) VALUES (1, 'Unit Pune')
INSERT INTO tbl_employeecategory (company_fid, employeecategoryname) VALUES (1, 'Permanent')
INSERT INTO tbl_division (company_fid, divisionname) VALUES (1, 'Services')
INSERT INTO tbl_project (company_fid, projectname) VALUES (1, 'Payroll Suite')

INSERT INTO tbl_employee (company_fid, employeecode, title, fname, mname, lname, gender, email, mobile, pan, dateofbirth, dateofjoining,
    branch_fid, department_fid, grade_fid, designation_fid, unit_fid, employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated)
VALUES (1, '00100', NULL, 'Rajesh', 'K', 'Sharma', 'M', 'rajesh.sharma@evnolix.example', '9800000100', 'ABCPS1000A', '1980-04-12', '2010-06-01',
    1, 1, 1, 1, NULL, 1, 1, 1, 0, 0)
INSERT INTO tbl_employee (company_fid, employeecode, title, fname, mname, lname, gender, email, mobile, pan, dateofbirth, dateofjoining,
    branch_fid, department_fid, grade_fid, designation_fid, unit_fid, employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated)
VALUES (1, '00110', NULL, 'Asha', '', 'Nair', 'F', 'asha.nair@evnolix.example', '9800000110', 'ABCPN1100B', '1992-08-15', '2018-01-02',
    1, 1, 2, 2, NULL, 1, 1, 1, 0, 0)
INSERT INTO tbl_employee (company_fid, employeecode, title, fname, mname, lname, gender, email, mobile, pan, dateofbirth, dateofjoining,
    branch_fid, department_fid, grade_fid, designation_fid, unit_fid, employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated)
VALUES (1, '00120', NULL, 'Vikram', 'S', 'Patil', 'M', 'vikram.patil@evnolix.example', '9800000120', NULL, '1990-11-20', '2016-07-11',
    2, 2, 2, 3, 1, 1, 1, 1, 0, 0)
INSERT INTO tbl_employee (company_fid, employeecode, title, fname, mname, lname, gender, email, mobile, pan, dateofbirth, dateofjoining,
    branch_fid, department_fid, grade_fid, designation_fid, unit_fid, employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated)
VALUES (1, '00130', NULL, 'Meera', '', 'Joshi', 'F', NULL, '9800000130', NULL, '1995-02-03', '2021-03-15',
    1, 2, 2, 3, NULL, 1, 1, 1, 0, 0)

INSERT INTO tbl_users (company_fid, employee_fid, loginname, loginpassword, usertype, deactivated) VALUES (1, 1, '00100', 'mgr100', 'E', 0)
INSERT INTO tbl_users (company_fid, employee_fid, loginname, loginpassword, usertype, deactivated) VALUES (1, 2, '00110', 'emp110', 'E', 0)
INSERT INTO tbl_users (company_fid, employee_fid, loginname, loginpassword, usertype, deactivated) VALUES (1, 3, '00120', 'emp120', 'E', 0)
INSERT INTO tbl_users (company_fid, employee_fid, loginname, loginpassword, usertype, deactivated) VALUES (1, 4, '00130', 'emp130', 'E', 0)
INSERT INTO tbl_users (company_fid, employee_fid, loginname, loginpassword, usertype, deactivated) VALUES (NULL, NULL, 'superadmin', 'super123', 'S', 0)

INSERT INTO tbl_employeereportingtype (company_fid, reportingname) VALUES (1, 'Reporting Manager')
INSERT INTO tbl_employeereporting (company_fid, targetemployee_fid, targetreportingto_fid, reportingtype_fid, primereporting, fromdate) VALUES (1, 2, 1, 1, 1, '2018-01-02')
INSERT INTO tbl_employeereporting (company_fid, targetemployee_fid, targetreportingto_fid, reportingtype_fid, primereporting, fromdate) VALUES (1, 3, 1, 1, 1, '2016-07-11')
INSERT INTO tbl_employeereporting (company_fid, targetemployee_fid, targetreportingto_fid, reportingtype_fid, primereporting, fromdate) VALUES (1, 4, 1, 1, 1, '2021-03-15')

INSERT INTO tbl_employeeimage (company_fid, employee_fid, employeeimage, employeeimagedefault, modifieddate)
VALUES (1, 2, 0x89504E470D0A1A0A0000000D49484452000000080000000808020000004B6D29DC000000114944415478DA6390AB388115310C2D0900064657816D2C131F0000000049454E44AE426082, 1, '2024-01-15')

INSERT INTO tbl_utilityrights (company_fid, applicablebranch, applicabledepartment, applicablegrade, applicabledesignation, applicableemployee) VALUES (1, '2', '', '', '', '')

INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('MOBILE_APP', 'Mobile app', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('MOBILE_APP_INOUT', 'Mobile app mark in / out', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('MOBILE_APP_LOCATION', 'Mobile app location service', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('MOBILE_APP_COSTCENTERAPPLICABLE', 'Mobile app cost centers', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('WF_LEAVE', 'Leave workflow', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('WF_REIMBURSEMENT', 'Reimbursement workflow', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('WF_CD', 'Documents', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('WF_NEWS', 'News', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('WF_ANN', 'Announcements', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('WF_SUR', 'Survey', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('WF_POLL', 'Poll', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('UNIT_MASTER', 'Unit, category, project and division masters', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('RESTRICT_MSS_ATTENDANCE', 'Managers do not see themselves in MSS attendance', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('RESTRICT_OD_DAYBASIS', 'Restrict OD on day basis', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('RESTRICT_OD_HOURBASIS', 'Restrict OD on hour basis', 1, 0)
INSERT INTO tbl_ApplicationResources (res_pid, resourcename, moduleEP, deactivated) VALUES ('DATE_ATTENDANCE', 'Date wise attendance', 1, 0)
INSERT INTO tbl_ApplicationResources_Company (res_fid, company_fid, rights_fid, deactivatedbyclient) VALUES ('MOBILE_APP', 1, NULL, 0)
INSERT INTO tbl_ApplicationResources_Company (res_fid, company_fid, rights_fid, deactivatedbyclient) VALUES ('MOBILE_APP_INOUT', 1, NULL, 0)
INSERT INTO tbl_ApplicationResources_Company (res_fid, company_fid, rights_fid, deactivatedbyclient) VALUES ('MOBILE_APP_LOCATION', 1, NULL, 0)
INSERT INTO tbl_ApplicationResources_Company (res_fid, company_fid, rights_fid, deactivatedbyclient) VALUES ('WF_LEAVE', 1, NULL, 0)
INSERT INTO tbl_ApplicationResources_Company (res_fid, company_fid, rights_fid, deactivatedbyclient) VALUES ('WF_REIMBURSEMENT', 1, NULL, 0)
INSERT INTO tbl_ApplicationResources_Company (res_fid, company_fid, rights_fid, deactivatedbyclient) VALUES ('WF_NEWS', 1, NULL, 1)
INSERT INTO tbl_ApplicationResources_Company (res_fid, company_fid, rights_fid, deactivatedbyclient) VALUES ('UNIT_MASTER', 1, 1, 0)

INSERT INTO tbl_pages (page_id, pagetitle, pageurl, res_fid, sortorder) VALUES ('EMPPROFILE', 'Employee Profile', 'EmployeeProfile.htm', NULL, 1)
INSERT INTO tbl_pages (page_id, pagetitle, pageurl, res_fid, sortorder) VALUES ('WF_LA', 'Leave Application', 'WF_LA.aspx', 'WF_LEAVE', 2)
INSERT INTO tbl_pages (page_id, pagetitle, pageurl, res_fid, sortorder) VALUES ('NEWS', 'News', 'News.aspx', 'WF_NEWS', 3)
INSERT INTO tbl_pages (page_id, pagetitle, pageurl, res_fid, sortorder) VALUES ('MOBILETEST', 'Employee Details', 'MobileTest.aspx', NULL, 4)

INSERT INTO tbl_customdata (company_fid, datakey, datavalue) VALUES (1, 'EmployeeCodeCaption', 'Employee Code')

INSERT INTO tbl_app_menus (menucode, menutitle, url, image_source, resource_fid, enable, sortorder) VALUES ('DASHBOARD', 'Home', 'dashboard.html', 'Home_F.png', NULL, 1, 1)
INSERT INTO tbl_app_menus (menucode, menutitle, url, image_source, resource_fid, enable, sortorder) VALUES ('USER', 'My Profile', 'UserProfile.html', 'User_F.png', NULL, 1, 2)
INSERT INTO tbl_app_menus (menucode, menutitle, url, image_source, resource_fid, enable, sortorder) VALUES ('MARKATT', 'Mark Attendance', 'MarkAttendance.html', 'Attendance_F.png', 'MOBILE_APP_INOUT', 1, 3)
INSERT INTO tbl_app_menus (menucode, menutitle, url, image_source, resource_fid, enable, sortorder) VALUES ('APPLEAVE', 'Apply Leave', 'TestLeaveApplication.html', 'ApplyLeave_F.png', 'WF_LEAVE', 1, 4)
INSERT INTO tbl_app_menus (menucode, menutitle, url, image_source, resource_fid, enable, sortorder) VALUES ('NEWS', 'News', 'News.html', 'News_F.png', 'WF_NEWS', 1, 5)
INSERT INTO tbl_app_menus (menucode, menutitle, url, image_source, resource_fid, enable, sortorder) VALUES ('PAYSLIP', 'Pay Slip', 'PaySlipHistory.html', 'Payslip_F.png', NULL, 0, 6)
-- the grouped menus of app version 3 (the same rows that Login.asmx menus_sql adds when missing)
INSERT INTO tbl_appmenus VALUES ('PERSONAL', 'Personal', '', 1, '', '', 0, 1, '', '')
INSERT INTO tbl_appmenus VALUES ('ATTENDANCE', 'Attendance', '', 1, '', '', 0, 2, '', '')
INSERT INTO tbl_appmenus VALUES ('LEAVE', 'Leave Applications', '', 1, '', '', 0, 3, '', 'WF_LEAVE')
INSERT INTO tbl_appmenus VALUES ('ATTREG', 'Attendance Regularisation', '', 1, '', '', 0, 4, '', 'WF_LEAVE')
INSERT INTO tbl_appmenus VALUES ('REIM', 'Reimbursement', '', 1, '', '', 0, 5, '', 'WF_REIMBURSEMENT')
INSERT INTO tbl_appmenus VALUES ('NOTIFY', 'Notification', '', 1, '', '', 0, 6, '', '')
INSERT INTO tbl_appmenus VALUES ('DASHBOARD', 'Home', 'dashboard.html', 0, 'PERSONAL', '', 0, 1.1, 'Home_F.png', '')
INSERT INTO tbl_appmenus VALUES ('USER', 'My Profile', 'UserProfile.html', 0, 'PERSONAL', '', 0, 1.2, 'User_F.png', '')
INSERT INTO tbl_appmenus VALUES ('PAYSLIPD', 'Pay Slip', 'PaySlipHistory.html', 0, 'SALARY', '', 0, 1, 'Payslip_F.png', '')
INSERT INTO tbl_appmenus VALUES ('DOCUMENT', 'Documents', '', 0, 'PERSONAL', '', 0, 1.3, 'Document_F.png', 'WF_CD')
INSERT INTO tbl_appmenus VALUES ('SUGGESTION', 'Suggestions', 'Suggestion.html', 0, 'NOTIFY', '', 0, 6.2, 'Suggestion_F.png', '')
INSERT INTO tbl_appmenus VALUES ('MARKATT', 'Mark Attendance', '', 0, 'ATTENDANCE', '', 0, 2.1, 'Attendance_F.png', 'MOBILE_APP_INOUT')
INSERT INTO tbl_appmenus VALUES ('APPLEAVE', 'Apply Leave', 'TestLeaveApplication.html', 0, 'LEAVE', '', 0, 3.1, 'ApplyLeave_F.png', 'WF_LEAVE')
INSERT INTO tbl_appmenus VALUES ('MYLEAVE', 'My Leaves', 'MyLeaves.html', 0, 'LEAVE', '', 0, 3.2, 'MyLeave_F.png', 'WF_LEAVE')
INSERT INTO tbl_appmenus VALUES ('APPROVELEAVE', 'Approve Leaves', 'ApproveLeaves.html', 0, 'LEAVE', '', 0, 3.3, 'ApproveLeave_F.png', 'WF_LEAVE')
INSERT INTO tbl_appmenus VALUES ('APPATTREG', 'Apply Att Reg', 'AttendanceRegularization.html', 0, 'ATTREG', '', 0, 4.1, 'ApplyLeave_F.png', 'WF_LEAVE')
INSERT INTO tbl_appmenus VALUES ('MYATTREG', 'My Att Reg', 'MyAttendanceRegularization.html', 0, 'ATTREG', '', 0, 4.2, 'MyLeave_F.png', 'WF_LEAVE')
INSERT INTO tbl_appmenus VALUES ('APPROVEATTREG', 'Approve Att Reg', 'ApproveAttendanceRegularization.html', 0, 'ATTREG', '', 0, 4.3, 'ApproveLeave_F.png', 'WF_LEAVE')
INSERT INTO tbl_appmenus VALUES ('REQREIM', 'Apply Reimbursement', 'Conveyance.html', 0, 'REIM', '', 0, 5.1, 'ApplyLeave_F.png', 'WF_REIMBURSEMENT')
INSERT INTO tbl_appmenus VALUES ('MYREIM', 'My Reimbursement', 'MyReimbursement.html', 0, 'REIM', '', 0, 5.2, 'MyLeave_F.png', 'WF_REIMBURSEMENT')
INSERT INTO tbl_appmenus VALUES ('APPREIM', 'Approve Reimbursement', 'ApproveReimbursement.html', 0, 'REIM', '', 0, 5.3, 'ApproveLeave_F.png', 'WF_REIMBURSEMENT')
INSERT INTO tbl_appmenus VALUES ('BDNOTIFY', 'Birthday / Anniversary', 'NotificationList.html', 0, 'NOTIFY', '', 0, 6.1, 'Birthday_F.png', '')
INSERT INTO tbl_appmenus VALUES ('NEWS', 'News', '', 0, 'PERSONAL', '', 0, 1.4, 'News_F.png', 'WF_NEWS')
INSERT INTO tbl_appmenus VALUES ('SALARY', 'Salary Details', '', 1, '', '', 0, 5.1, '', '')
INSERT INTO tbl_appmenus VALUES ('ANNOUNCEMENT', 'Announcements', 'testXML.html', 0, 'PERSONAL', '', 0, 1.5, 'Announcement_F.png', 'WF_ANN')
INSERT INTO tbl_appmenus VALUES ('SURVEY', 'Survey', 'NewSurvey.html', 0, 'PERSONAL', '', 0, 1.6, 'Survey_F.png', 'WF_SUR')
INSERT INTO tbl_appmenus VALUES ('POLL', 'Poll', 'Poll.html', 0, 'PERSONAL', '', 0, 1.7, 'Poll_F.png', 'WF_POLL')
INSERT INTO tbl_appmenus VALUES ('CHANGEPWD', 'Change Password', 'ChangePassword.html', 0, 'PERSONAL', '', 0, 1.8, 'ChangePassword_F.png', NULL)
INSERT INTO tbl_appmenus VALUES ('MYCALENDER', 'My Calender (Beta 1.0)', NULL, NULL, 'PERSONAL', NULL, NULL, 1.21, 'Calendar.png', NULL)
GO

-- == Employee profile ==
-- KYC numbers (Kyc_Type 'A': Aadhaar) that GetMyProfile shows, and more employees of company 1 for the
-- pages of the GetEmployees list: 00140 and 00150 active, 00160 left (employeenonactive, not listed).
CREATE TABLE tbl_employee_kyc (
    employee_kyc_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    Kyc_Type nvarchar(5) NOT NULL,
    Kyc_Number nvarchar(50) NULL
)
INSERT INTO tbl_employee_kyc (company_fid, employee_fid, Kyc_Type, Kyc_Number)
    SELECT 1, employee_pid, 'A', '4321 8765 1100' FROM tbl_employee WHERE employeecode = '00110'
INSERT INTO tbl_employee_kyc (company_fid, employee_fid, Kyc_Type, Kyc_Number)
    SELECT 1, employee_pid, 'P', 'ABCPN1100B' FROM tbl_employee WHERE employeecode = '00110'
INSERT INTO tbl_employee_kyc (company_fid, employee_fid, Kyc_Type, Kyc_Number)
    SELECT 1, employee_pid, 'A', '4321 8765 1200' FROM tbl_employee WHERE employeecode = '00120'
INSERT INTO tbl_employee (company_fid, employeecode, title, fname, mname, lname, gender, email, mobile, pan, dateofbirth, dateofjoining,
    branch_fid, department_fid, grade_fid, designation_fid, unit_fid, employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated)
VALUES (1, '00140', NULL, 'Priya', '', 'Menon', 'F', 'priya.menon@evnolix.example', '9800000140', NULL, '1994-06-30', '2022-09-01',
    2, 2, 2, 3, 1, 1, 1, 1, 0, 0)
INSERT INTO tbl_employee (company_fid, employeecode, title, fname, mname, lname, gender, email, mobile, pan, dateofbirth, dateofjoining,
    branch_fid, department_fid, grade_fid, designation_fid, unit_fid, employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated)
VALUES (1, '00150', NULL, 'Arjun', '', 'Rao', 'M', NULL, '9800000150', NULL, '1988-12-05', '2019-04-15',
    1, 1, 2, 2, NULL, 1, 1, 1, 0, 0)
INSERT INTO tbl_employee (company_fid, employeecode, title, fname, mname, lname, gender, email, mobile, pan, dateofbirth, dateofjoining,
    branch_fid, department_fid, grade_fid, designation_fid, unit_fid, employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated)
VALUES (1, '00160', NULL, 'Kiran', '', 'Desai', 'M', NULL, NULL, NULL, '1985-01-25', '2012-02-01',
    1, 1, 2, 2, NULL, 1, 1, 1, 1, 0)
GO

-- == Leave ==
GO

-- == Reimbursement ==
-- Claims of salary heads (tbl_reimbursement), their expense lines, documents and movements (SEND for who acts,
-- RECEIVE for the other one). Cost centres are the company's tbl_costcenter (Attendance section); the
-- heads' cost centres are in tbl_salaryheadcostcenter.
ALTER TABLE tbl_company ADD showreimbursementgroup bit NULL
ALTER TABLE tbl_employee ADD employeeotherinformation1 nvarchar(200) NULL
CREATE TABLE tbl_reimbursementgroup (
    reimbursementgroup_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    reimbursementgroupname nvarchar(100) NOT NULL
)
CREATE TABLE tbl_salaryhead (
    salaryhead_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    salaryheadname nvarchar(100) NOT NULL,
    isreimbursement bit NULL,
    reimbursementgroup_fid int NULL,
    EnablePeriodInput bit NULL,
    EnablePlaceInput bit NULL,
    EnableDetailInput bit NULL,
    isDateOfExpenditure bit NULL,
    checkOdApplication bit NULL,
    claimwithindays int NULL,
    IsNotMannualReimSactionAmount bit NULL,
    isCheckField1 bit NULL,
    lbltxtfor_CheckField1 nvarchar(100) NULL,
    isattachmentapproval bit NULL,
    approvallevels int NULL
)
CREATE TABLE tbl_reimbursementyear (
    reimbursementyear_pid int IDENTITY(1,1) PRIMARY KEY,
    salaryhead_fid int NOT NULL,
    reimbursementyearname nvarchar(50) NOT NULL,
    reimbursementyearstartmonthval int NOT NULL,
    reimbursementyearendmonthval int NOT NULL
)
CREATE TABLE tbl_salaryheadcostcenter (
    salaryheadcostcenter_pid int IDENTITY(1,1) PRIMARY KEY,
    salaryhead_fid int NOT NULL,
    costcenter_fid int NOT NULL
)
CREATE TABLE tbl_tdsyear (
    tdsyear_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    tdsyearmastername nvarchar(50) NOT NULL,
    tdsyearmasterstartmonthval int NOT NULL,
    tdsyearmasterendmonthval int NOT NULL
)
CREATE TABLE tbl_reimbursement (
    reimbursement_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    salaryhead_fid int NOT NULL,
    reimbursementyear_fid int NULL,
    tdsyear_fid int NULL,
    costcenter_fid int NULL,
    claimdate datetime NOT NULL,
    claimedamount float NOT NULL,
    sanctionedamount float NULL,
    expendituredate datetime NULL,
    periodfrom datetime NULL,
    periodto datetime NULL,
    placefrom nvarchar(200) NULL,
    placeto nvarchar(200) NULL,
    reimdetails nvarchar(1000) NULL,
    checkfield1 nvarchar(200) NULL,
    status nvarchar(20) NOT NULL,
    level int NOT NULL,
    approver_fid int NULL
)
CREATE TABLE tbl_reimbursement_detail (
    reim_detail_pid int IDENTITY(1,1) PRIMARY KEY,
    reimbursement_fid int NOT NULL,
    expensedate datetime NULL,
    expensename nvarchar(200) NULL,
    fromlocation nvarchar(200) NULL,
    tolocation nvarchar(200) NULL,
    amount float NOT NULL,
    narration nvarchar(1000) NULL,
    verifiercomment nvarchar(1000) NULL
)
CREATE TABLE tbl_reimbursement_document (
    reimbursement_document_pid int IDENTITY(1,1) PRIMARY KEY,
    reimbursement_fid int NOT NULL,
    document varbinary(max) NULL,
    documentdate datetime NULL,
    documentname nvarchar(200) NULL,
    actualname nvarchar(200) NULL,
    documentdescription nvarchar(500) NULL,
    approved int NULL,
    employee_fid int NULL,
    approvedby_fid int NULL,
    actiondate datetime NULL
)
CREATE TABLE tbl_reimbursement_movement (
    reimbursementmovement_pid int IDENTITY(1,1) PRIMARY KEY,
    reimbursement_fid int NOT NULL,
    employee_fid int NULL,
    otheremployee_fid int NULL,
    action nvarchar(20) NOT NULL,
    subaction nvarchar(20) NOT NULL,
    level int NOT NULL,
    actiondate datetime NOT NULL
)
GO
UPDATE tbl_company SET showreimbursementgroup = 1 WHERE companycode = 'evtevo'
INSERT INTO tbl_reimbursementgroup (company_fid, reimbursementgroupname) VALUES (1, 'Travel')
INSERT INTO tbl_reimbursementgroup (company_fid, reimbursementgroupname) VALUES (1, 'Medical and Phone')
INSERT INTO tbl_salaryhead (company_fid, salaryheadname, isreimbursement, reimbursementgroup_fid, EnablePeriodInput, EnablePlaceInput, EnableDetailInput, isDateOfExpenditure, checkOdApplication, claimwithindays, IsNotMannualReimSactionAmount, isCheckField1, lbltxtfor_CheckField1, isattachmentapproval, approvallevels)
    VALUES (1, 'Basic Salary', 0, NULL, 0, 0, 0, 0, 0, 0, 0, 0, '', 0, 1)
INSERT INTO tbl_salaryhead (company_fid, salaryheadname, isreimbursement, reimbursementgroup_fid, EnablePeriodInput, EnablePlaceInput, EnableDetailInput, isDateOfExpenditure, checkOdApplication, claimwithindays, IsNotMannualReimSactionAmount, isCheckField1, lbltxtfor_CheckField1, isattachmentapproval, approvallevels)
    VALUES (1, 'Conveyance', 1, 1, 1, 1, 1, 0, 0, 30, 0, 0, '', 1, 1)
INSERT INTO tbl_salaryhead (company_fid, salaryheadname, isreimbursement, reimbursementgroup_fid, EnablePeriodInput, EnablePlaceInput, EnableDetailInput, isDateOfExpenditure, checkOdApplication, claimwithindays, IsNotMannualReimSactionAmount, isCheckField1, lbltxtfor_CheckField1, isattachmentapproval, approvallevels)
    VALUES (1, 'Medical', 1, 2, 0, 0, 1, 1, 0, 60, 0, 1, 'Hospital name', 0, 1)
INSERT INTO tbl_salaryhead (company_fid, salaryheadname, isreimbursement, reimbursementgroup_fid, EnablePeriodInput, EnablePlaceInput, EnableDetailInput, isDateOfExpenditure, checkOdApplication, claimwithindays, IsNotMannualReimSactionAmount, isCheckField1, lbltxtfor_CheckField1, isattachmentapproval, approvallevels)
    VALUES (1, 'Telephone', 1, 2, 1, 0, 0, 0, 0, 30, 1, 0, '', 0, 2)
INSERT INTO tbl_reimbursementyear (salaryhead_fid, reimbursementyearname, reimbursementyearstartmonthval, reimbursementyearendmonthval) VALUES (2, '2025-26', 202504, 202603)
INSERT INTO tbl_reimbursementyear (salaryhead_fid, reimbursementyearname, reimbursementyearstartmonthval, reimbursementyearendmonthval) VALUES (2, '2026-27', 202604, 202703)
INSERT INTO tbl_reimbursementyear (salaryhead_fid, reimbursementyearname, reimbursementyearstartmonthval, reimbursementyearendmonthval) VALUES (3, '2026-27', 202604, 202703)
INSERT INTO tbl_reimbursementyear (salaryhead_fid, reimbursementyearname, reimbursementyearstartmonthval, reimbursementyearendmonthval) VALUES (4, '2026-27', 202604, 202703)
-- cost centres 1 and 2 of the Attendance section's seed (Client Site Mumbai, Head Office Projects)
INSERT INTO tbl_salaryheadcostcenter (salaryhead_fid, costcenter_fid) VALUES (2, 1)
INSERT INTO tbl_salaryheadcostcenter (salaryhead_fid, costcenter_fid) VALUES (2, 2)
INSERT INTO tbl_salaryheadcostcenter (salaryhead_fid, costcenter_fid) VALUES (3, 1)
INSERT INTO tbl_tdsyear (company_fid, tdsyearmastername, tdsyearmasterstartmonthval, tdsyearmasterendmonthval) VALUES (1, '2025-2026', 202504, 202603)
INSERT INTO tbl_tdsyear (company_fid, tdsyearmastername, tdsyearmasterstartmonthval, tdsyearmasterendmonthval) VALUES (1, '2026-2027', 202604, 202703)
GO

-- == Attendance ==
GO

-- == Loan ==
CREATE TABLE tbl_loan (
    loan_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    loan_description nvarchar(200) NOT NULL
)
CREATE TABLE tbl_loanrelease (
    loanrelease_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    employee_fid int NOT NULL,
    loan_fid int NOT NULL,
    dateofrelease datetime NOT NULL,
    loanamount decimal(18,2) NOT NULL,
    loaninstallment decimal(18,2) NOT NULL,
    interesttype nvarchar(50) NULL,
    interestrate decimal(9,2) NULL,
    loanaccnumber nvarchar(50) NULL
)
CREATE TABLE tbl_loanledgerdetails (
    loanledgerdetails_pid int IDENTITY(1,1) PRIMARY KEY,
    loanrelease_fid int NOT NULL,
    ledgerdate datetime NOT NULL,
    loanamountrecover decimal(18,2) NOT NULL,
    loaninterestrecover decimal(18,2) NOT NULL
)
INSERT INTO tbl_loan (company_fid, loan_description) VALUES (1, 'Housing Loan')
INSERT INTO tbl_loan (company_fid, loan_description) VALUES (1, 'Vehicle Loan')
INSERT INTO tbl_loanrelease (company_fid, employee_fid, loan_fid, dateofrelease, loanamount, loaninstallment, interesttype, interestrate, loanaccnumber)
    SELECT 1, employee_pid, 1, '2026-01-15', 120000, 10000, 'Reducing', 7.5, 'HL-00110-01' FROM tbl_employee WHERE employeecode = '00110'
INSERT INTO tbl_loanrelease (company_fid, employee_fid, loan_fid, dateofrelease, loanamount, loaninstallment, interesttype, interestrate, loanaccnumber)
    SELECT 1, employee_pid, 2, '2026-04-01', 50000, 5000, 'Flat', 9.25, 'VL-00110-02' FROM tbl_employee WHERE employeecode = '00110'
INSERT INTO tbl_loanledgerdetails (loanrelease_fid, ledgerdate, loanamountrecover, loaninterestrecover)
    SELECT loanrelease_pid, '2026-02-28', 10000, 750 FROM tbl_loanrelease WHERE loanaccnumber = 'HL-00110-01'
INSERT INTO tbl_loanledgerdetails (loanrelease_fid, ledgerdate, loanamountrecover, loaninterestrecover)
    SELECT loanrelease_pid, '2026-03-31', 10000, 687.5 FROM tbl_loanrelease WHERE loanaccnumber = 'HL-00110-01'
INSERT INTO tbl_loanledgerdetails (loanrelease_fid, ledgerdate, loanamountrecover, loaninterestrecover)
    SELECT loanrelease_pid, '2026-04-30', 5000, 385.42 FROM tbl_loanrelease WHERE loanaccnumber = 'VL-00110-02'
INSERT INTO tbl_loanrelease (company_fid, employee_fid, loan_fid, dateofrelease, loanamount, loaninstallment, interesttype, interestrate, loanaccnumber)
    SELECT 1, employee_pid, 2, '2025-10-10', 80000, 4000, 'Flat', 8, 'VL-00100-01' FROM tbl_employee WHERE employeecode = '00100'
INSERT INTO tbl_loanledgerdetails (loanrelease_fid, ledgerdate, loanamountrecover, loaninterestrecover)
    SELECT loanrelease_pid, '2025-11-30', 4000, 533.33 FROM tbl_loanrelease WHERE loanaccnumber = 'VL-00100-01'
GO
