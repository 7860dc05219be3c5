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
CREATE TABLE tbl_costcenter (
    costcenter_pid int IDENTITY(1,1) PRIMARY KEY,
    company_fid int NOT NULL,
    costcentername nvarchar(100) NOT NULL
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
INSERT INTO tbl_costcenter (company_fid, costcentername) VALUES (1, 'Head Office')
INSERT INTO tbl_costcenter (company_fid, costcentername) VALUES (1, 'Field Sales')
INSERT INTO tbl_salaryheadcostcenter (salaryhead_fid, costcenter_fid) VALUES (2, 1)
INSERT INTO tbl_salaryheadcostcenter (salaryhead_fid, costcenter_fid) VALUES (2, 2)
INSERT INTO tbl_salaryheadcostcenter (salaryhead_fid, costcenter_fid) VALUES (3, 1)
INSERT INTO tbl_tdsyear (company_fid, tdsyearmastername, tdsyearmasterstartmonthval, tdsyearmasterendmonthval) VALUES (1, '2025-2026', 202504, 202603)
INSERT INTO tbl_tdsyear (company_fid, tdsyearmastername, tdsyearmasterstartmonthval, tdsyearmasterendmonthval) VALUES (1, '2026-2027', 202604, 202703)
GO

-- == Attendance ==
GO

-- == Loan ==
GO
