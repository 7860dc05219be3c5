/*
 * Answers the requests of the login page and the mobile app by their "Type": employee login, a
 * super-admin opening a company, the company and database lists, an employee image query and
 * mailing forgotten login details. Queries run through Select or a Login DAO made by
 * ObjectFactory, so they hit the current session's database. Each handler here ends either in
 * SetError or with DataSource and ResultType set. A session login fills the static Users values
 * and the resource flags from the DataSet built by LoadSessionData. A super-admin first gets the
 * company list, and GetCompanyDataSuper checks the credentials again before opening one.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web;
using Conversion;
using EasyPay.Model.DAO;

namespace EasyPay.Model
{
    /// <summary>
    /// Login of employees (mobile app and login page) and super-admins, the employee image, forgotten passwords,
    /// and the company and database lists of the login page.
    /// </summary>
    public class M_Login : ModelBase
    {
        /// <summary>
        /// The test is LoginTried &gt; MaxLoginTries, so a count of 5 still lets a page login
        /// through and 6 blocks it.
        /// </summary>
        private const int MaxLoginTries = 5;

        /// <summary>
        /// Types not handled here fall through to ModelBase.Load.
        /// </summary>
        public override void Load(HybridDictionary hash)
        {
            switch (C.Str(hash["Type"]))
            {
                case "CheckLogIn":
                    CheckLogIn(hash);
                    break;
                case "GetCompanyDataSuper":
                    GetCompanyDataSuper(hash);
                    break;
                case "CompanyList":
                    CompanyList();
                    break;
                case "DatabaseList":
                    DatabaseList(hash);
                    break;
                case "LoadEmployeeImage":
                    LoadEmployeeImage(hash);
                    break;
                case "ForgotPassword":
                    ForgotPassword(hash);
                    break;
                default:
                    base.Load(hash);
                    break;
            }
        }

        #region Login

        /// <summary>
        /// Checks company code, user name and password. WithSession false answers the user's row (DataTable);
        /// true answers the session DataSet (pages, app resources, custom data, employee) and fills EasyPay.Users.
        /// A super-admin on the login page gets the company list instead (Type becomes "CompanyList").
        /// </summary>
        private void CheckLogIn(HybridDictionary hash)
        {
            // The login name is trimmed but the password is compared exactly, so a password typed
            // with a trailing space fails.
            string loginName = C.Str(hash["LoginName"]).Trim();
            string password = C.Str(hash["LoginPassword"]);
            bool fromMobileApp = C.Bool(hash["FromMobileApp"]);

            // The try limit applies only to the login page; mobile app requests also skip the
            // super-admin lookup below.
            if (!fromMobileApp && Users.LoginTried > MaxLoginTries)
            {
                SetError("You have exceeded maximum tries, please contact your administrator.");
                return;
            }

            string error;
            // On the page a super-admin name is checked before any company code is read. A name
            // that is both a super-admin and a company user therefore always takes the super-admin
            // path.
            if (!fromMobileApp)
            {
                DataRow super = GetSuperAdmin(loginName, out error);
                // An empty error string counts as a query that ran, even when it found no row.
                if (error != "")
                {
                    SetError(error);
                    return;
                }
                if (super != null)
                {
                    if (C.Str(super["loginpassword"]) != password)
                    {
                        SetError("Invalid Password.");
                        return;
                    }
                    Users.UserID = C.Int(super["user_pid"]);
                    Users.LoginUsername = loginName;
                    Users.LoginPassword = password;
                    Users.ModuleName = C.Str(hash["ModuleName"]);
                    // Type is rewritten before returning. C_Default turns only "CheckLogIn" into
                    // "FetchMenu", so this answer is rendered as the company list instead of a
                    // menu.
                    hash["Type"] = "CompanyList";
                    CompanyList();
                    return;
                }
            }

            // From here the login belongs to a company user. A null row with an empty error means
            // the code matched no company.
            DataRow company = GetCompany(C.Str(hash["CompanyCode"]), out error);
            if (company == null)
            {
                SetError(error != "" ? error : "Invalid Company Code.");
                return;
            }

            // The user is looked up within the company, so the same login name may exist in other
            // companies. Only the first matching row is used below.
            string sql = @" select tbl_users.user_pid, tbl_users.loginpassword, isnull(tbl_users.deactivated, 0) as userdeactivated,
                                tbl_employee.*,
                                " + DaoBase.EmployeeName("tbl_employee") + @" as employeename,
                                companyname, companycode, companygroup
                            from tbl_users
                            join tbl_employee on employee_pid = tbl_users.employee_fid
                            join tbl_company on company_pid = tbl_employee.company_fid
                            where tbl_users.loginname = '" + C.StrDBSafe(loginName) + @"'
                                and tbl_users.company_fid = " + C.Int(company["company_pid"]);
            DataTable dtbl = Select(sql, out error);
            if (dtbl == null)
            {
                SetError(error);
                return;
            }
            if (dtbl.Rows.Count == 0)
            {
                SetError("Invalid User Name.");
                return;
            }

            // The password comparison is case-sensitive, since it uses C# string equality on the
            // stored text.
            DataRow user = dtbl.Rows[0];
            if (C.Str(user["loginpassword"]) != password)
            {
                SetError("Invalid Password.");
                return;
            }
            // Any one of three flags blocks the login: the user's own flag, or the employee's
            // deactivated or employeenonactive columns from tbl_employee.*. C.Bool reads null as
            // false, so an unset flag does not block.
            if (C.Bool(user["userdeactivated"]) || C.Bool(user["deactivated"]) || C.Bool(user["employeenonactive"]))
            {
                SetError("Your login is deactivated, please contact your administrator.");
                return;
            }
            // These columns are removed before the table can become DataSource, so the no-session
            // answer carries neither the password nor the user flag.
            dtbl.Columns.Remove("loginpassword");
            dtbl.Columns.Remove("userdeactivated");

            // C_Default always sets WithSession to true, so page logins through it take the
            // session path below.
            if (!C.Bool(hash["WithSession"]))
            {
                DataSource = dtbl;
                ResultType = Enums.Result.Success;
                Message = "Successful";
                return;
            }

            // The company id is the one matched by code, and the employee id comes from the user's
            // joined employee row.
            DataSet ds = LoadSessionData(C.Int(company["company_pid"]), C.Int(user["employee_pid"]), out error);
            if (ds == null)
            {
                SetError(error);
                return;
            }
            // Rows[0] exists here because LoadSessionData returns null when a positive employee id
            // finds no row.
            DataRow employee = ds.Tables[3].Rows[0];

            // Users is filled only after every check has passed, so a failed login leaves the
            // earlier session values as they were.
            Users.UserID = C.Int(user["user_pid"]);
            Users.LoginEmployeeId = C.Int(employee["employee_pid"]);
            Users.CompanyID = C.Int(employee["company_fid"]);
            Users.LoginUsername = loginName;
            Users.LoginPassword = password;
            Users.ModuleName = C.Str(hash["ModuleName"]);
            Users.LoginEmployeeCode = C.Str(employee["employeecode"]);
            Users.LoginEmployeeFullName = C.Str(employee["employeename"]).Trim();
            Users.LoginEmployeeFName = C.Str(employee["fname"]);
            Users.LoginEmployeeMName = C.Str(employee["mname"]);
            Users.LoginEmployeeLName = C.Str(employee["lname"]);
            // ESSManager is true when at least one tbl_employeereporting row targets this
            // employee, counted in LoadSessionData.
            Users.ESSManager = C.Int(employee["reporteecount"]) > 0;
            // A successful login resets the page's try count.
            Users.LoginTried = 0;
            // Table 1 already carries the "applicable" column that LoadSessionData adds, which
            // HasResource needs.
            SetResourceFlags(ds.Tables[1]);

            DataSource = ds;
            ResultType = Enums.Result.Success;
            Message = "Successful";
        }

        /// <summary>
        /// The super-admin (logged in on the page, credentials kept in the session) opens a company: the session
        /// DataSet of that company, without an employee.
        /// </summary>
        private void GetCompanyDataSuper(HybridDictionary hash)
        {
            string error;
            // The credentials come from the request and are checked against tbl_users each time. A
            // missing or deactivated super-admin, or a changed password, answers as an expired
            // session unless the query itself failed.
            DataRow super = GetSuperAdmin(C.Str(hash["LoginName"]).Trim(), out error);
            if (super == null || C.Str(super["loginpassword"]) != C.Str(hash["LoginPassword"]))
            {
                SetError(error != "" ? error : "Your session has expired, please login again.");
                return;
            }
            DataRow company = GetCompany(C.Str(hash["CompanyCode"]), out error);
            if (company == null)
            {
                SetError(error != "" ? error : "Invalid Company Code.");
                return;
            }

            // With employee id 0, table 3 comes back empty, so CheckApplicability gets no employee
            // and marks every resource applicable.
            DataSet ds = LoadSessionData(C.Int(company["company_pid"]), 0, out error);
            if (ds == null)
            {
                SetError(error);
                return;
            }

            Users.UserID = C.Int(super["user_pid"]);
            // No employee is logged in on this path, so the employee fields are cleared.
            Users.LoginEmployeeId = 0;
            Users.CompanyID = C.Int(company["company_pid"]);
            Users.LoginUsername = C.Str(hash["LoginName"]).Trim();
            Users.LoginPassword = C.Str(hash["LoginPassword"]);
            Users.ModuleName = C.Str(hash["ModuleName"]);
            Users.LoginEmployeeCode = "";
            Users.LoginEmployeeFullName = "";
            Users.ESSManager = false;
            Users.LoginTried = 0;
            SetResourceFlags(ds.Tables[1]);

            DataSource = ds;
            ResultType = Enums.Result.Success;
            Message = "Successful";
        }

        /// <summary>
        /// Session data of a company and employee (0: none): [0] pages "tbl_pages" (page_id), [1] active app resources
        /// "tbl_applicationresources" (res_pid, with their utility-rights criteria), [2] custom data "tbl_customdata",
        /// [3] the employee with the names of its masters "tbl_employee".
        /// </summary>
        private DataSet LoadSessionData(int companyId, int employeeId, out string error)
        {
            // This subquery lists the company's resources that neither the company nor the
            // resource itself has deactivated. It is used to filter the pages.
            string activeResources = @" select res_fid from tbl_ApplicationResources_Company
                                join tbl_ApplicationResources on res_pid = res_fid
                                where company_fid = " + companyId + @" and isnull(deactivatedbyclient, 0) = 0 and isnull(deactivated, 0) = 0 ";

            // Four result sets run in one batch, in the order the table indexes below rely on.
            // Pages with a null or empty res_fid are always listed; other pages appear only when
            // their resource is active. The left join to tbl_utilityrights leaves the criteria
            // null for resources without rights, and CheckApplicability reads null as "applies to
            // all".
            string sql = @" select page_id, pagetitle, pageurl, res_fid, sortorder
                            from tbl_pages
                            where isnull(res_fid, '') = '' or res_fid in (" + activeResources + @")
                            order by sortorder

                            select res_pid, resourcename, tbl_ApplicationResources_Company.rights_fid,
                                applicablebranch, applicabledepartment, applicablegrade, applicabledesignation, applicableemployee
                            from tbl_ApplicationResources
                            join tbl_ApplicationResources_Company on res_fid = res_pid
                            left join tbl_utilityrights on rights_pid = tbl_ApplicationResources_Company.rights_fid
                            where tbl_ApplicationResources_Company.company_fid = " + companyId + @"
                                and isnull(deactivated, 0) = 0 and isnull(deactivatedbyclient, 0) = 0

                            select * from tbl_customdata where company_fid = " + companyId + @"

                            select tbl_employee.*,
                                " + DaoBase.EmployeeName("tbl_employee") + @" as employeename,
                                branchname, departmentname, gradename, designationname,
                                unitname, employeecategoryname, divisionname, projectname,
                                companyname, companycode, companygroup,
                                (select count(*) from tbl_employeereporting where targetreportingto_fid = tbl_employee.employee_pid) as reporteecount
                            from tbl_employee
                            join tbl_company on company_pid = tbl_employee.company_fid
                            left join tbl_branch on branch_pid = tbl_employee.branch_fid
                            left join tbl_department on department_pid = tbl_employee.department_fid
                            left join tbl_grade on grade_pid = tbl_employee.grade_fid
                            left join tbl_designation on designation_pid = tbl_employee.designation_fid
                            left join tbl_unit on unit_pid = tbl_employee.unit_fid
                            left join tbl_employeecategory on employeecategory_pid = tbl_employee.employeecategory_fid
                            left join tbl_division on division_pid = tbl_employee.division_fid
                            left join tbl_project on project_pid = tbl_employee.project_fid
                            where employee_pid = " + employeeId + " and tbl_employee.company_fid = " + companyId;

            HybridDictionary htIn = new HybridDictionary();
            htIn["Sql"] = sql;
            // No Type is set, so the Login DAO runs this SQL as given.
            IDao dao = (IDao)ObjectFactory.CreateObject("Login");
            DataSet ds = dao.SelectDataSet(htIn, out error);
            if (ds == null)
                return null;
            // Anything other than exactly four tables is answered as a load failure rather than
            // risking a wrong table index.
            if (ds.Tables.Count != 4)
            {
                error = "Login data could not be loaded.";
                return null;
            }
            // With employee id 0, as for a super-admin, an empty employee table is expected and
            // accepted.
            if (employeeId > 0 && ds.Tables[3].Rows.Count == 0)
            {
                error = "Invalid User Name.";
                return null;
            }
            // The tables are named so the page can find them by name in the session DataSet.
            ds.Tables[0].TableName = "tbl_pages";
            ds.Tables[1].TableName = "tbl_applicationresources";
            ds.Tables[2].TableName = "tbl_customdata";
            ds.Tables[3].TableName = "tbl_employee";

            // This adds and fills the "applicable" column of the resources; without an employee
            // row, each resource is marked applicable.
            Core.UtilityRights.CheckApplicability(ds.Tables[1], ds.Tables[3].Rows.Count > 0 ? ds.Tables[3].Rows[0] : null);
            return ds;
        }

        /// <summary>The session flags: set when the company's app resource is active and applies to the employee.</summary>
        private void SetResourceFlags(DataTable dtResources)
        {
            // Each flag is true only if the company has that resource active and it applies to
            // this employee.
            Users.EnableUnitMaster = HasResource(dtResources, "UNIT_MASTER");
            Users.RestrictMssInAttendance = HasResource(dtResources, "RESTRICT_MSS_ATTENDANCE");
            Users.RestrictODDayBasis = HasResource(dtResources, "RESTRICT_OD_DAYBASIS");
            Users.RestrictODHourBasis = HasResource(dtResources, "RESTRICT_OD_HOURBASIS");
            Users.EnableDateAttendance = HasResource(dtResources, "DATE_ATTENDANCE");
            Users.EnableMAPP_Location = HasResource(dtResources, "MOBILE_APP_LOCATION");
        }

        /// <summary>
        /// Matches res_pid exactly as text and reads the "applicable" column, so it must run after
        /// CheckApplicability has added it.
        /// </summary>
        private bool HasResource(DataTable dtResources, string resource)
        {
            foreach (DataRow dr in dtResources.Rows)
            {
                if (C.Str(dr["res_pid"]) == resource && C.Bool(dr["applicable"]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only active users of type 'S' count. A deactivated super-admin is not found here and
        /// falls through to the company login.
        /// </summary>
        private DataRow GetSuperAdmin(string loginName, out string error)
        {
            DataTable dtbl = Select(@" select user_pid, loginname, loginpassword from tbl_users
                            where usertype = 'S' and isnull(deactivated, 0) = 0 and loginname = '" + C.StrDBSafe(loginName) + "'", out error);
            return dtbl != null && dtbl.Rows.Count > 0 ? dtbl.Rows[0] : null;
        }

        /// <summary>
        /// The code is trimmed before the lookup; only the first matching company is used.
        /// </summary>
        private DataRow GetCompany(string companyCode, out string error)
        {
            DataTable dtbl = Select(@" select company_pid, companycode, companyname, companygroup from tbl_company
                            where companycode = '" + C.StrDBSafe(companyCode.Trim()) + "'", out error);
            return dtbl != null && dtbl.Rows.Count > 0 ? dtbl.Rows[0] : null;
        }

        #endregion

        #region Login page lists

        /// <summary>The companies a super-admin can open (companyname, companycode).</summary>
        private void CompanyList()
        {
            string error;
            // Lists every company, with no filter, for the super-admin.
            DataTable dtbl = Select(" select company_pid, companycode, companyname from tbl_company order by companyname", out error);
            if (dtbl == null)
            {
                SetError(error);
                return;
            }
            DataSource = dtbl;
            ResultType = Enums.Result.Success;
        }

        /// <summary>
        /// The databases of a software key (dbCompanyList.dbo.tbl_companylist): one row, databaselist as the
        /// comma-separated database names that the login page lists and logs in to.
        /// </summary>
        private void DatabaseList(HybridDictionary hash)
        {
            string error;
            // The lookup uses a three-part name into dbCompanyList on the current connection,
            // whatever the session database is.
            DataTable dtbl = Select(" select softwarekey, databaselist from dbCompanyList.dbo.tbl_companylist where softwarekey = '"
                + C.StrDBSafe(hash["Key"]) + "'", out error);
            if (dtbl == null)
            {
                SetError(error);
                return;
            }
            if (dtbl.Rows.Count == 0)
            {
                SetError("Invalid Key.");
                return;
            }
            // Each comma-separated entry keeps only its part after the last '|'. For example,
            // "a|b|db1,x|db2" becomes "db1,db2", and an entry without '|' is kept whole.
            foreach (DataRow dr in dtbl.Rows)
            {
                string names = "";
                foreach (string entry in C.Str(dr["databaselist"]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = entry.Split('|');
                    names += (names == "" ? "" : ",") + parts[parts.Length - 1].Trim();
                }
                dr["databaselist"] = names;
            }
            DataSource = dtbl;
            ResultType = Enums.Result.Success;
        }

        #endregion

        #region Image and forgotten password

        /// <summary>Runs the caller's image query ("Sql"): a DataTable for one result set, else the DataSet.</summary>
        private void LoadEmployeeImage(HybridDictionary hash)
        {
            string error;
            HybridDictionary htIn = new HybridDictionary();
            // Only "Sql" is copied and no Type is set, so the Login DAO runs the caller's query
            // unchanged.
            htIn["Sql"] = hash["Sql"];
            IDao dao = (IDao)ObjectFactory.CreateObject("Login");
            object result = dao.SelectObject(htIn, out error);
            // A null result is taken as a failed query and its error is reported.
            if (result == null)
            {
                SetError(error);
                return;
            }
            DataSource = result;
            ResultType = Enums.Result.Success;
        }

        /// <summary>Mails the login details to the employee's email address (System.Net.Mail, settings in Web.config).</summary>
        private void ForgotPassword(HybridDictionary hash)
        {
            string error;
            // The user is found by company code and login name, the same way CheckLogIn finds
            // them.
            DataRow company = GetCompany(C.Str(hash["CompanyCode"]), out error);
            if (company == null)
            {
                SetError(error != "" ? error : "Invalid Company Code.");
                return;
            }

            string loginName = C.Str(hash["LoginName"]).Trim();
            DataTable dtbl = Select(@" select loginname, loginpassword, email,
                                " + DaoBase.EmployeeName("tbl_employee") + @" as employeename
                            from tbl_users
                            join tbl_employee on employee_pid = tbl_users.employee_fid
                            where tbl_users.loginname = '" + C.StrDBSafe(loginName) + @"'
                                and tbl_users.company_fid = " + C.Int(company["company_pid"]), out error);
            if (dtbl == null)
            {
                SetError(error);
                return;
            }
            if (dtbl.Rows.Count == 0)
            {
                SetError("Invalid User Name.");
                return;
            }
            DataRow user = dtbl.Rows[0];
            // An empty or whitespace-only email stops the request before any mail is built.
            if (C.IsBlank(user["email"]))
            {
                SetError("No email address is registered for this user, please contact your administrator.");
                return;
            }

            // Any exception while building or sending the mail, such as a malformed address or
            // missing smtp settings, becomes an error message instead of propagating.
            try
            {
                SmtpSection smtpSection = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                MailMessage mail = new MailMessage();
                // A new MailMessage has no sender, so From is taken from the smtp section of the
                // configuration.
                if (mail.From == null)
                    mail.From = new MailAddress(smtpSection.From);
                mail.To.Add(C.Str(user["email"]));
                mail.Subject = "EasyPay login details";
                mail.Body = "Dear " + C.Str(user["employeename"]).Trim() + ",\r\n\r\n"
                    + "Your EasyPay login details:\r\n"
                    + "Company code: " + C.Str(company["companycode"]) + "\r\n"
                    + "User name: " + C.Str(user["loginname"]) + "\r\n"
                    + "Password: " + C.Str(user["loginpassword"]) + "\r\n";

                // Mono's SmtpClient does not read the pickup folder from the settings; a relative folder is under the web root.
                SmtpClient smtp = new SmtpClient();
                // For pickup delivery, a relative folder is resolved against the application's
                // root path. Directory.CreateDirectory then makes the folder if it is missing and
                // does nothing if it exists.
                if (smtpSection.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    string folder = smtpSection.SpecifiedPickupDirectory.PickupDirectoryLocation;
                    if (!Path.IsPathRooted(folder))
                        folder = Path.Combine(HttpRuntime.AppDomainAppPath, folder);
                    Directory.CreateDirectory(folder);
                    smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    smtp.PickupDirectoryLocation = folder;
                }
                smtp.Send(mail);
            }
            catch (Exception exp)
            {
                SetError("The login details could not be sent: " + exp.Message);
                return;
            }

            // Success is reported only after Send returns without throwing.
            ResultType = Enums.Result.Success;
            Message = "Your login details have been sent to your registered email address.";
        }

        #endregion

        /// <summary>
        /// Each call makes a new Login DAO with only "Sql" set. The text runs as given on the
        /// connection of the current session's database.
        /// </summary>
        private DataTable Select(string sql, out string error)
        {
            HybridDictionary htIn = new HybridDictionary();
            htIn["Sql"] = sql;
            IDao dao = (IDao)ObjectFactory.CreateObject("Login");
            return dao.SelectData(htIn, out error);
        }
    }
}
