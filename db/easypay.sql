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
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave, isCompensatory) VALUES (@c, 'Compensatory Off', 1, 1)
INSERT INTO tbl_attendancecategory (company_fid, attendancecategorydisplayname, isleave, iscompensatorywork) VALUES (@c, 'Worked on Holiday', 0, 1)
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'CL', 'Casual Leave' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Casual Leave'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'SL', 'Sick Leave' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Sick Leave'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'LWP', 'Leave Without Pay' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Leave Without Pay'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'OH', 'Optional Holiday' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Optional Holiday'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'OD', 'On Duty' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'On Duty'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'MP', 'Missed Punch' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Missed Punch'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'SC', 'Shift Change' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Shift Change'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'CO', 'Compensatory Off' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Compensatory Off'
INSERT INTO tbl_attendancetype (attendancecategory_fid, attendancetypecode, attendancetypedisplayname) SELECT attendancecategory_pid, 'WH', 'Worked on Holiday' FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Worked on Holiday'
INSERT INTO tbl_attendancepolicy (company_fid, ApplicabletoCompany, attendancecategory_fid, grade_fid, attendancepolicyxml)
    SELECT @c, 1, attendancecategory_pid, (select grade_fid from tbl_employee where employeecode = '00110'),
    '<AttendancePolicy><IsCompensatoryOffUtilisation value="true" /><RestrictUtlistationTo>days</RestrictUtlistationTo><RestrictUtlistationValue>60</RestrictUtlistationValue></AttendancePolicy>'
    FROM tbl_attendancecategory WHERE attendancecategorydisplayname = 'Compensatory Off'
INSERT INTO tbl_monthval (monthval, monthstartdate, monthenddate) VALUES (202611, '2026-11-01', '2026-11-30')
INSERT INTO tbl_monthval (monthval, monthstartdate, monthenddate) VALUES (202612, '2026-12-01', '2026-12-31')
INSERT INTO tbl_monthval (monthval, monthstartdate, monthenddate) VALUES (202701, '2027-01-01', '2027-01-31')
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

-- Balances and applications of employee 00110, who reports to his manager: one pending, one accepted, one rejected,
-- and an accepted day worked on a holiday two weeks ago (open for a compensatory off).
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
INSERT INTO tbl_la (company_fid, employee_fid, ladate, attendancetype_fid, leaveapptype, fromdate, todate, totaldays, leavereason, level, status)
    VALUES (@c, @e, dateadd(day, -13, getdate()), (select attendancetype_pid from tbl_attendancetype where attendancetypecode = 'WH'), 4,
    dateadd(day, -14, convert(date, getdate())), dateadd(day, -14, convert(date, getdate())), 1, N'Release on holiday', 1, 'A')
set @la = @@identity
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @e, @m, 'SUBMIT', 'SEND', 1, dateadd(day, -13, getdate()))
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @m, @e, 'SUBMIT', 'RECEIVE', 1, dateadd(day, -13, getdate()))
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @m, @e, 'ACCEPT', 'SEND', 1, dateadd(day, -12, getdate()))
INSERT INTO tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) VALUES (@la, @e, @m, 'ACCEPT', 'RECEIVE', 1, dateadd(day, -12, getdate()))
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

-- the app-marking right (mobileapp_markattendance): all seed employees but 00190, kept without it
ALTER TABLE tbl_employee ADD mobileapp_markattendance bit NULL
GO
UPDATE tbl_employee SET mobileapp_markattendance = 1 WHERE company_fid = 1
INSERT INTO tbl_employee (company_fid, employeecode, fname, mname, lname, gender, branch_fid, department_fid, grade_fid, designation_fid,
    employeecategory_fid, division_fid, project_fid, employeenonactive, deactivated, mobileapp_markattendance)
VALUES (1, '00190', 'Nikhil', '', 'Kulkarni', 'M', 2, 2, 2, 3, 1, 1, 1, 0, 0, 0)
INSERT INTO tbl_users (company_fid, employee_fid, loginname, loginpassword, usertype, deactivated)
SELECT 1, employee_pid, '00190', 'emp190', 'E', 0 FROM tbl_employee WHERE employeecode = '00190'

INSERT INTO tbl_costcenter (company_fid, costcentername) VALUES (1, 'Client Site Mumbai')
INSERT INTO tbl_costcenter (company_fid, costcentername) VALUES (1, 'Head Office Projects')
INSERT INTO tbl_costcenter (company_fid, costcentername) VALUES (1, 'Pune Operations')
INSERT INTO tbl_employeecostcenter (company_fid, employee_fid, costcenter_fid)
SELECT 1, employee_pid, costcenter_pid FROM tbl_employee, tbl_costcenter
WHERE employeecode IN ('00100', '00110') AND costcentername IN ('Client Site Mumbai', 'Head Office Projects')
INSERT INTO tbl_employeecostcenter (company_fid, employee_fid, costcenter_fid)
SELECT 1, employee_pid, costcenter_pid FROM tbl_employee, tbl_costcenter
WHERE employeecode IN ('00120', '00190') AND costcentername = 'Pune Operations'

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
-- and slots 09-10 and 14-15, with a gap between them, for 00190 alone
INSERT INTO tbl_utilityrights (company_fid, applicablebranch, applicabledepartment, applicablegrade, applicabledesignation, applicableemployee)
SELECT 1, '', '', '', '', CONVERT(nvarchar(10), employee_pid) FROM tbl_employee WHERE employeecode = '00190'
INSERT INTO tbl_trackingsettings (company_fid, rights_fid, trackingtimeslot_fid, datefilter, filtereddates)
SELECT 1, max(rights_pid), '1,3', 'all', '' FROM tbl_utilityrights WHERE applicableemployee <> ''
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
