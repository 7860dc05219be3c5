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
GO

-- == Loan ==
GO
