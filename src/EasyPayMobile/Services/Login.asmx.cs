/*
 * Runs the mobile app's setup, login and password steps as ASP.NET script web methods. Each method
 * takes JSON text or plain values from a GET request and writes JSON to the response itself rather
 * than returning a value. A client first picks its database and company through StartUp or
 * RegisterMe, which read a software key's comma-separated database list and check company codes.
 * It then logs in through LoginWithoutSession, its iOS twin or EmployeeLogin. The sessionless
 * logins check that the company has the MOBILE_APP resource, validate the user through the M_Login
 * model, build the menu tree, decide whether to resend the profile picture, store the device token
 * and then abandon the session. The password methods and GetEmployeeImage rely on the same models
 * and on shared AppManager and EasyPay.Users state.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data;
using ExceptionHandling;
using System.Data.SqlClient;
using Conversion;
using DAL;
using EasyPay;
using EasyPay.Model;
using System.Web.Script.Serialization;
using EasyPay.Model.DAO;
using System.Text;
using System.Drawing;

namespace EasyPayMobile.Services
{
    /// <summary>
    /// Summary description for Login
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Login : System.Web.Services.WebService
    {
        /// <summary>
        /// Reply of RegisterMe, serialized by JavaScriptSerializer with its property names as JSON
        /// keys, including the lower-case dbList. The failure branches never set ShowLogin, so it
        /// stays false there. HasDBList is false on every path of RegisterMe, so a client has to
        /// inspect dbList itself to see the databases.
        /// </summary>
        private class RegisterResult
        {
            public bool IsSuccess { get; set; }
            public string Mesg { get; set; }
            public bool HasDBList { get; set; }
            public bool ShowLogin { get; set; }
            public bool EnableLeave { get; set; }
            public bool EnableMarkInOut { get; set; }
            public List<DBList> dbList { get; set; }
        }
        /// <summary>
        /// One selectable database. DB is the name used in three-part table names and in the DB
        /// request key; DBTitle is the label. Both come from one "Title|Name" entry of a software
        /// key's database list, and a bare entry fills both with the same text.
        /// </summary>
        public class DBList
        {
            public string DBTitle { get; set; }
            public string DB { get; set; }
        }

        /// <summary>
        /// Returns a constant through the ordinary web-service return path, unlike every other
        /// method here, which writes JSON into Context.Response and returns nothing.
        /// </summary>
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }
        
        /// <summary>
        /// Reply of LoginWithoutSession, LoginWithoutSession_iOS, EmployeeLogin and the error path
        /// of EmployeeLoginEncrypt. Members the chosen path does not set are still serialized at
        /// their defaults (false, 0 or null). So a failed login still sends every key, with only
        /// IsSuccess and Msg meaningful.
        /// </summary>
        private class LoginData
        {
            /// <summary>
            /// A public field rather than a property; JavaScriptSerializer serializes public fields
            /// too, so vc appears in the JSON. The login methods assign a fresh VersionController
            /// whether or not the credentials were valid.
            /// </summary>
            public VersionController vc;
            public bool IsSuccess { get; set; }
            public string Msg { get; set; }
            public int CompanyID { get; set; }
            public int UserID { get; set; }
            public int EmployeeID { get; set; }
            public string EmployeeName { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// Set by the login methods to the server's current date as yyyy-MM-dd whenever the
            /// image step runs, whether or not a picture is sent.
            /// </summary>
            public string ImgDate { get; set; }
            /// <summary>
            /// Serialized as a JSON array of numbers, one per byte. The login methods start it as
            /// an empty array, so an empty array in the reply means no picture was included this
            /// time.
            /// </summary>
            public byte[] EmpImg { get; set; }
            public string Gender { get; set; }
            public string ServerDate { get; set; }
            public string CompanyName { get; set; }
            public bool EnableMAPP_COSTCENTERAPPLICABLE { get; set; }
            /// <summary>
            /// Two-level menu tree used by every client except apkversion "2.9".
            /// LoginWithoutSession assigns it on all successful paths, so a "2.9" client receives
            /// an empty list here alongside its flat Menus.
            /// </summary>
            public List<AppMenuGroup> GroupMenus { get; set; }
            /// <summary>
            /// Flat menu list. LoginWithoutSession fills it only when apkversion is exactly "2.9";
            /// it is null on every other path.
            /// </summary>
            public List<OLDAppMenuItem> Menus { get; set; }
            public bool EnableLocationService { get; set; }
            public bool ShowRemarks_MarkInMarkout { get; set; }
            public bool EnableDisable_MarkInMarkoutButtons { get; set; }
            public bool AttendanceSelfie { get; set; }

        }

        /// <summary>
        /// Reply of GetEmployeeImage; Img stays null when the employee has no stored picture.
        /// </summary>
        public class EmployeeImage
        {
            public byte[] Img { get; set; }
        }

        /// <summary>
        /// Reply of ForgotPassword, ChangePassword and ChangePassword_iOS. Msg carries the model's
        /// message text as returned, except that ChangePassword removes "&lt;/br&gt;" from it.
        /// </summary>
        public class ServiceResult
        {
            public bool IsSuccess { get; set; }
            public string Msg { get; set; }
        }

        /// <summary>
        /// One parent menu row: MenuCode holds its appmenu_pid and GroupMenuName its menutitle.
        /// Menus holds the rows whose parentid equals that code, and groups that end with no
        /// children are dropped before the reply. OldMenus is not filled by any method here.
        /// </summary>
        public class AppMenuGroup
        {
            public string MenuCode { get; set; }
            public string GroupMenuName { get; set; }
            public List<AppMenuItem> Menus { get; set; }
            public List<OLDAppMenuItem> OldMenus { get; set; }            
        }

        /// <summary>
        /// One child menu row taken from the filtered view of the menu table. MenuImage reads the
        /// imagesource column and QueryString the querystring column.
        /// </summary>
        public class AppMenuItem
        {
            public string MenuCode { get; set; }
            public string MenuTitle { get; set; }
            public string MenuUrl { get; set; }
            public string MenuImage { get; set; }
            public string QueryString { get; set; }
        }

        /// <summary>
        /// Flat menu entry for "2.9" clients, built from the tbl_app_menus query. Its image comes
        /// from the image_source column, while the newer table uses imagesource.
        /// </summary>
        public class OLDAppMenuItem
        {
            public string MenuCode { get; set; }
            public string MenuTitle { get; set; }
            public string MenuUrl { get; set; }
            public string MenuImage { get; set; }
            public string ResourceID { get; set; }
        }

        /// <summary>
        /// Registration step that checks a software key or company code and returns the databases
        /// the client may use. It runs in two rounds keyed by "Next": the first finds databases for
        /// a key (or checks the company in the configured database), the second confirms a company
        /// code inside the database the client picked.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void RegisterMe(string regData)
        {
            RegisterResult result = new RegisterResult();
            

            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();
            // regData must be non-null, because ToString is called on it, and must be a JSON
            // object with string values. The Dictionary indexer throws KeyNotFoundException for a
            // missing key, so "Next" is always required and "CompanyCode" is needed on most paths.
            // None of these lookups is inside a try.
            Dictionary<string, string> dclLogin = DeSerializer.Deserialize<Dictionary<string, string>>(regData.ToString());

            MSDataTier obDb = new MSDataTier();
            string strSql = ""; string strError = "";
            DataTable dtbl = null;
                        
            List<DBList> DBList = new List<DBList>();

            // First round when Next is false: look up the key, or the company code in
            // single-database mode. Second round when Next is true: the client sends back the DB
            // it chose together with the company code.
            if(!C.Bool(dclLogin["Next"]))
            {
                if (AppManager.MultiDatabase)
                {
                    string SoftKey = "";

                    // Either key name is accepted, and PassKey wins when both are present.
                    if(dclLogin.ContainsKey("PassKey"))
                        SoftKey = dclLogin["PassKey"];
                    else
                        SoftKey = dclLogin["Key"];

                    // The central company list lives in a fixed database, named by its full
                    // three-part name so the query works whatever database obDb connects to. The
                    // key value goes through C.StrDBSafe before it is placed inside the quoted
                    // literal.
                    strSql = " select softwarekey, databaselist from dbCompanyList.dbo.tbl_companylist where softwarekey = '" + C.StrDBSafe(SoftKey) + "'";

                    dtbl = obDb.ExecuteDataTable(strSql, out strError);

                    // A null table means the query itself failed. The data tier's error text then
                    // becomes the message and an empty list is returned.
                    if (dtbl == null)
                    {
                        result.IsSuccess = false;
                        result.Mesg = strError;
                        result.HasDBList = false;
                        result.EnableLeave = false;
                        result.EnableMarkInOut = false;
                        result.dbList = new List<DBList>();
                    }
                    else
                    {
                        if (dtbl.Rows.Count > 0)
                        {
                            // databaselist is comma separated and RemoveEmptyEntries drops empty
                            // pieces. For example "Main|DB_A,DB_B" becomes two entries, {DBTitle
                            // "Main", DB "DB_A"} and {DBTitle "DB_B", DB "DB_B"}.
                            string[] dbList = C.Str(dtbl.Rows[0]["databaselist"]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            DBList dbObj = null;
                            for (int i = 0; i < dbList.Length; i++)
                            {
                                // Pieces made only of blanks survive RemoveEmptyEntries, so this
                                // check skips them too.
                                if (C.IsBlank(dbList[i]))
                                    continue;

                                dbObj = new DBList();
                                string[] strDB = dbList[i].Split(new char[] { '|' });
                                // With "Title|Name" the second part is the database. With a bare
                                // name, strDB has one element and it serves as both name and
                                // title. Parts after a second "|" are ignored.
                                dbObj.DB = C.Str(strDB.Length == 1 ? strDB[0] : strDB[1]);
                                dbObj.DBTitle = C.Str(strDB[0]);

                                DBList.Add(dbObj);
                            }
                            // Tests the count of raw pieces, not the count of DBList entries.
                            // Exactly one database lets the server check the company code at once,
                            // with no second round.
                            if (dbList.Length == 1)
                            {

                                // The database name is concatenated into a three-part name, so
                                // this company lookup runs in the listed database rather than the
                                // connection's default.
                                strSql = " select company_pid from " + DBList[0].DB + ".dbo.tbl_company where companycode = '" + C.StrDBSafe(dclLogin["CompanyCode"]) + "'";
                                
                                dtbl = obDb.ExecuteDataTable(strSql, out strError);

                                // A failed query and a query that matched no company both end in
                                // the same "Invalid Company Code." reply.
                                if (dtbl != null && dtbl.Rows.Count > 0)
                                {
                                    result.IsSuccess = true;
                                    result.Mesg = "Successful";
                                    result.HasDBList = false;
                                    // On this single-database success ShowLogin is false, while
                                    // the multi-database and single-database-mode successes set it
                                    // true.
                                    result.ShowLogin = false;
                                    result.EnableLeave = true;
                                    result.EnableMarkInOut = true;
                                    result.dbList = DBList;
                                }
                                else
                                {
                                    result.IsSuccess = false;
                                    result.Mesg = "Invalid Company Code.";
                                    result.HasDBList = false;
                                    result.EnableLeave = false;
                                    result.EnableMarkInOut = false;
                                    result.dbList = DBList;
                                }

                                
                            }
                            else
                            {
                                // Several databases: the key alone counts as success and no
                                // company code is checked yet. The client chooses from dbList and
                                // calls again with Next true and its DB.
                                result.IsSuccess = true;
                                result.Mesg = "Successful";
                                result.HasDBList = false;
                                result.ShowLogin = true;
                                result.dbList = DBList;
                            }
                        }
                        else
                        {
                            // The key matched no row in the central list.
                            result.IsSuccess = false;
                            result.Mesg = "Invalid Key.";
                            result.HasDBList = false;
                            result.EnableLeave = false;
                            result.EnableMarkInOut = false;
                            result.dbList = new List<DBList>();
                        }
                    }
                }
                else
                {
                    // Single-database mode checks the code against AppManager.DatabaseName with a
                    // three-part name and, on success, returns that database as the only list
                    // entry.
                    strSql = " select company_pid from " + AppManager.DatabaseName + ".dbo.tbl_company where companycode = '" + C.StrDBSafe(dclLogin["CompanyCode"]) + "'";

                    dtbl = obDb.ExecuteDataTable(strSql, out strError);

                    if (dtbl != null && dtbl.Rows.Count > 0)
                    {
                        result.IsSuccess = true;
                        result.Mesg = "Successful";
                        result.HasDBList = false;
                        result.ShowLogin = true;
                        result.EnableLeave = true;
                        result.EnableMarkInOut = true;
                        DBList dbObj;
                        dbObj = new DBList();
                        dbObj.DB = AppManager.DatabaseName;
                        dbObj.DBTitle = AppManager.DatabaseName;
                        DBList.Add(dbObj);
                        result.dbList = DBList;
                    }
                    else
                    {
                        result.IsSuccess = false;
                        // Unlike the other failures, this one reports the data tier's error text,
                        // so a query that ran but matched nothing may return an empty message.
                        result.Mesg =strError;
                        result.HasDBList = false;
                        result.EnableLeave = false;
                        result.EnableMarkInOut = false;
                        result.dbList = new List<DBList>();
                    }

                }
            }
            else
            {
                // Second round: the chosen database becomes AppManager.CurrentDatabase, but only
                // in multi-database mode, and before the query below runs.
                if (AppManager.MultiDatabase)
                    AppManager.CurrentDatabase = C.Str(dclLogin["DB"]);

                

                // The table name is unqualified here, so the query runs in whatever database
                // MSDataTier connects to after CurrentDatabase has been set above.
                strSql = " select company_pid from tbl_company where companycode = '" + C.StrDBSafe(dclLogin["CompanyCode"]) + "'";

                dtbl = obDb.ExecuteDataTable(strSql, out strError);

                if (dtbl != null && dtbl.Rows.Count > 0)
                {
                    result.IsSuccess = true;
                    result.Mesg = "Successful";
                    result.HasDBList = false;
                    result.ShowLogin = true;
                    result.EnableLeave = true;
                    result.EnableMarkInOut = true;
                    DBList dbObj = new DBList();
                    // Echoes the client's chosen database back as the only list entry, with name
                    // and title both set to it.
                    dbObj.DB = C.Str(dclLogin["DB"]);
                    dbObj.DBTitle = C.Str(dclLogin["DB"]);
                    DBList.Add(dbObj);
                    result.dbList = DBList;
                }
                else
                {
                    result.IsSuccess = false;
                    result.Mesg = "Invalid Company Code.";
                    result.HasDBList = false;
                    result.EnableLeave = false;
                    result.EnableMarkInOut = false;
                    result.dbList = new List<DBList>();
                }
            }

            // The result is serialized and written directly. The default JavaScriptSerializer
            // length limit applies here, which is ample for a few database names.
            Context.Response.Write(DeSerializer.Serialize(result));
        }

        /// <summary>
        /// WebMethod(true) is the enableSession constructor, so a session is available and is
        /// abandoned at the end. The method writes one LoginData JSON object: either a
        /// not-activated or credential failure, or the user's identity, menus, flags and possibly
        /// the profile picture.
        /// </summary>
        [WebMethod(true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void LoginWithoutSession(string loginInfo)
        {
            LogWriter log = new LogWriter("Login.asmx begin");
            IDao DBFactory = (IDao)ObjectFactory.CreateObject("Login");
            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();
            // Every key read below must be present or a KeyNotFoundException is thrown before
            // anything is written. The file_version keys are read but not used by this method.
            Dictionary<string, string> dclLogin = DeSerializer.Deserialize<Dictionary<string, string>>(loginInfo);

            string str_companycode = dclLogin["companycode"];
            string str_loginUserId = dclLogin["loginuserid"];
            string str_pswd = dclLogin["pswd"];
            string str_dbname = dclLogin["dbname"];
            string str_file_version_install = dclLogin["file_version_install"];
            string str_file_version_update = dclLogin["file_version_update"];
            string str_img_date = dclLogin["imgdate"];
            string str_deviceid = dclLogin["deviceid"];
            string str_apkversion = dclLogin["apkversion"];
            bool isPassEncrypt = false;


            // isPassEncrypt is optional; when it is absent the password is used as sent.
            if(dclLogin.ContainsKey("isPassEncrypt"))
                isPassEncrypt = C.Bool(dclLogin["isPassEncrypt"]);

            
            // The password arrives as dot-separated decimal character codes, and each part goes
            // through int.Parse and Convert.ToChar. For example "72.105" becomes "Hi". An empty
            // part, such as one from a trailing dot, makes int.Parse throw here, outside any try.
            if(isPassEncrypt)
            {
                string[] req = str_pswd.Split('.');
                string res = "";

                for (int i = 0; i < req.Length; i++)
                {
                    res = res + System.Convert.ToChar(int.Parse(req[i])).ToString();
                }


                str_pswd = res;
            }
            // Only a fixed masked text is logged, never the decoded password.
            log.LogWrite("Password : ******");
            // Stored in HttpApplicationState, which one application domain shares across all
            // requests, not in the session. Each call overwrites the previous value.
            HttpContext.Current.Application["DeviceID"] = str_deviceid;

            // CurrentDatabase is switched before the activation check and the model calls below,
            // so they run against the client's database.
            if (AppManager.MultiDatabase)
                AppManager.CurrentDatabase = str_dbname;



            string strConn = AppManager.ConnectionStringOf(str_dbname);
            MSDataTier objDal = new MSDataTier(strConn);

            LoginData result = new LoginData();


            // Activation check. The DAO receives raw SQL under "Sql", with Type "GetMenuList" and
            // Mode "D", and returns a DataTable, or null when the query fails.
            HybridDictionary htIn = new HybridDictionary();
            htIn["Mode"] = "D";
            htIn["Type"] = "GetMenuList";
            // Returns rows only when the company with this code has the MOBILE_APP resource row,
            // not deactivated by the client, and the resource itself is active and flagged
            // moduleEP. The WHERE on res_fid means a missing company row yields no result.
            htIn["Sql"] = @" SELECT res_pid
                            FROM tbl_ApplicationResources
                            LEFT JOIN tbl_ApplicationResources_Company ON res_pid = res_fid
                                AND company_fid in (select top 1 company_pid from tbl_company where companycode = '" + C.StrDBSafe(str_companycode) + @"')
                            WHERE isnull(deactivated, 0) = 0
                                AND moduleEP = 1 and res_fid = 'MOBILE_APP' 
                                AND isnull(deactivatedbyclient, 0) = 0 ";

            string strError = "";
            DataTable dtblAppResource = DBFactory.SelectData(htIn, out strError);

            int R_count = 0;
            // A null table (query failure) is treated the same as zero rows, so both produce the
            // not-activated message.
            if (dtblAppResource == null)
                R_count = 0;
            else
                R_count = dtblAppResource.Rows.Count;
            if (!(R_count > 0))
            {
                result.IsSuccess = false;
                result.Msg = "Your mobile app service is not activated, Please contact to your Administrator.";
            }
            else
            {

                // Credential check through the M_Login model. WithSession false makes the model
                // return a single DataTable as DataSource, which the cast below relies on;
                // EmployeeLogin passes true and gets a DataSet instead.
                HybridDictionary htin = new HybridDictionary();
                htin["Type"] = "CheckLogIn";
                htin["Mode"] = "D";
                htin["DBName"] = str_dbname;
                htin["CompanyCode"] = str_companycode;
                htin["HasCompanyID"] = false;
                htin["LoginName"] = str_loginUserId;
                htin["LoginPassword"] = str_pswd;
                htin["ModuleName"] = "ESS";
                htin["FromMobileApp"] = true;
                htin["WithSession"] = false;
                
                IModel oMod = new M_Login();
                oMod.Load(htin);
                VersionController vc;
                if (oMod.ResultType == Enums.Result.Success)
                {
                    log.LogWrite("Login - Success");
                    DataTable dtbl = (DataTable)oMod.DataSource;
                    // Counts every successful sessionless login in the shared AppManager counter.
                    AppManager.ActiveUsers++;

                    // Only the first row of the login result is read for the company, employee and
                    // user ids.
                    result.CompanyID = C.Int(dtbl.Rows[0]["company_fid"]);
                    result.EmployeeID = C.Int(dtbl.Rows[0]["employee_pid"]);
                    result.UserID = C.Int(dtbl.Rows[0]["user_pid"]);
                    log.LogWrite("Login User ID:" + result.UserID );
                    if (C.Str(dtbl.Rows[0]["companyname"]) != null)
                    {
                        result.CompanyName = C.Str(dtbl.Rows[0]["companyname"]);
                    }

                    // Without a title, the name gets "Mr. " when gender is blank or "m"
                    // (case-insensitive) and "Mrs. " otherwise. For example gender "F" gives "Mrs.
                    // X". With a title present, the name is sent trimmed and without a prefix.
                    if (C.IsBlank(dtbl.Rows[0]["title"]))
                    {
                        if (C.IsBlank(dtbl.Rows[0]["gender"]) || C.Str(dtbl.Rows[0]["gender"]).ToLower() == "m")
                            result.EmployeeName = "Mr. " + C.Str(dtbl.Rows[0]["employeename"]).Trim();
                        else
                            result.EmployeeName = "Mrs. " + C.Str(dtbl.Rows[0]["employeename"]).Trim();
                    }
                    else
                        result.EmployeeName = C.Str(dtbl.Rows[0]["employeename"]).Trim();

                    result.Email = C.Str(dtbl.Rows[0]["email"]);
                    result.IsSuccess = true;
                    result.Msg = "Successful";

                    string gender = C.Str(dtbl.Rows[0]["gender"]);
                    string strError1 = "";
                    string strSql = "";

                    // Chooses the menu source by app version. "25" gives 25, which is at most 29,
                    // so the older tbl_app_menus query is used. The exact text "2.9" also takes
                    // that path. "30" or higher uses tbl_appmenus with the seeding batch
                    // prepended.
                    if (C.Int(str_apkversion) <= 29 || str_apkversion == "2.9")
                    {
                        // Old menu source: enabled menus with no resource, plus enabled menus
                        // whose resource is active for this company. The company id goes through
                        // C.Int, so only a number enters the SQL. Results are sorted by sortorder.
                        strSql = @" SELECT tbl_app_menus.*
                                FROM tbl_app_menus
                                WHERE isnull(resource_fid, '') = '' and isnull(enable, 0) = 1
                                UNION ALL
                                SELECT tbl_app_menus.*
                                FROM tbl_app_menus
                                INNER JOIN tbl_applicationresources_company ON isnull(resource_fid, '') = res_fid
                                WHERE isnull(deactivatedbyclient,0) = 0 and isnull(enable, 0) = 1 and company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]) + @"
                                ORDER BY sortorder ";
                    }
                    else
                    {
                        //***** To add new menues as per mobile app version 3
                        strSql = menus_sql;

                        // menus_sql runs first as one batch and inserts any default menu rows that
                        // are missing. The appended SELECT then returns menus with no resource
                        // plus menus whose resource the company has not deactivated, minus
                        // disabled menus, ordered by sortorder.
                        strSql = strSql + @"  
                                SELECT tbl_appmenus.*
                                FROM tbl_appmenus
                                WHERE isnull(resource_fid, '') = ''
	                                AND isnull(menudisable, 0) = 0

                                UNION ALL

                                SELECT tbl_appmenus.*
                                FROM tbl_appmenus
                                JOIN tbl_applicationresources_company ON tbl_appmenus.resource_fid = res_fid
                                WHERE isnull(tbl_applicationresources_company.deactivatedbyclient, 0) = 0
	                                AND isnull(tbl_appmenus.menudisable, 0) = 0
	                                AND tbl_applicationresources_company.company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]) + @"
                                ORDER BY tbl_appmenus.sortorder ";
                    }

                    // Covers the menu, image and device-token steps. Any exception escaping them
                    // turns the reply into a failure with a fixed message, although the ids and
                    // name set above are still serialized with it.
                    try
                    {
                        string strSql1 = "";
                        HybridDictionary htInn = new HybridDictionary();
                        htInn["Mode"] = "D";
                        htInn["Type"] = "GetMenuList";
                        htInn["Sql"] = @"" + strSql;

                        // dtblMenu may be null when the query fails. Both menu-building branches
                        // check for null and then leave their lists empty.
                        DataTable dtblMenu = DBFactory.SelectData(htInn, out strError1);

                        // Reads the company's active rows for two optional features in one query.
                        // Their presence alone switches the flags below on; absence leaves them
                        // false.
                        string appMenuResource_sql = "select * from tbl_applicationresources_company" +
                            " where res_fid in ('MOBILE_APP_COSTCENTERAPPLICABLE','MOBILE_APP_LOCATION') and company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]) +
                            " and deactivatedbyclient = 0";
                        htInn["Mode"] = "D";
                        htInn["Type"] = "GetMenuList";
                        htInn["Sql"] = @"" + appMenuResource_sql;

                        DataTable dtblMenuResource = DBFactory.SelectData(htInn, out strError1);

                        // DataTable.Select filters the rows in memory, so each feature is tested
                        // without another round trip to the database.
                        if (dtblMenuResource != null && dtblMenuResource.Rows.Count > 0)
                        {
                            DataRow[] foundRows;
                            foundRows = dtblMenuResource.Select("res_fid='MOBILE_APP_COSTCENTERAPPLICABLE'");

                            if (foundRows.Length > 0)
                                result.EnableMAPP_COSTCENTERAPPLICABLE = true;

                            foundRows = dtblMenuResource.Select("res_fid='MOBILE_APP_LOCATION'");

                            if (foundRows.Length > 0)
                                result.EnableLocationService = true;
                        }

                        List<AppMenuGroup> lstMenu = new List<AppMenuGroup>(); //parent child adopted.

                        // Only the exact text "2.9" gets the flat list. Other versions at or below
                        // 29 share the old query but go through the grouped branch below.
                        if (str_apkversion == "2.9")
                        {
                            List<OLDAppMenuItem> lstOldMenu = new List<OLDAppMenuItem>();
                            if (dtblMenu != null)
                            {
                                OLDAppMenuItem objMenu1 = null;
                                for (int i = 0; i < dtblMenu.Rows.Count; i++)
                                {
                                    objMenu1 = new OLDAppMenuItem();

                                    objMenu1.MenuCode = C.Str(dtblMenu.Rows[i]["menucode"]);
                                    objMenu1.MenuTitle = C.Str(dtblMenu.Rows[i]["menutitle"]);
                                    objMenu1.MenuUrl = C.Str(dtblMenu.Rows[i]["url"]);
                                    objMenu1.MenuImage = C.Str(dtblMenu.Rows[i]["image_source"]);
                                    lstOldMenu.Add(objMenu1);
                                }
                            }
                            result.Menus = lstOldMenu;
                        }
                        else
                        {
                            // Grouped menus are built in three passes: collect parent rows, attach
                            // each parent's children through a row filter, then drop parents that
                            // ended up with no children.
                            lstMenu = new List<AppMenuGroup>();
                            List<AppMenuItem> subMenus = new List<AppMenuItem>(); //parent child adopted.
                            AppMenuItem childMenu = null; //parent child adopted.

                            if (dtblMenu != null)
                            {
                                AppMenuGroup objMenu = null; //parent child adopted.
                                for (int i = 0; i < dtblMenu.Rows.Count; i++)
                                {
                                    // Only rows flagged isparent become groups. Child rows are
                                    // picked up later through the parentid filter.
                                    if (!C.Bool(dtblMenu.Rows[i]["isparent"]))
                                        continue;

                                    objMenu = new AppMenuGroup();

                                    objMenu.MenuCode = C.Str(dtblMenu.Rows[i]["appmenu_pid"]);
                                    objMenu.GroupMenuName = C.Str(dtblMenu.Rows[i]["menutitle"]);
                                    lstMenu.Add(objMenu);
                                }
                                // arrDel runs parallel to lstMenu: slot j gets group j's code when
                                // that group has no children, and stays null otherwise.
                                string[] arrDel = new string[lstMenu.Count];
                                for (int j = 0; j < lstMenu.Count; j++)
                                {
                                    subMenus = new List<AppMenuItem>();
                                    // RowFilter on the table's DefaultView narrows the view to one
                                    // parent's children. Setting it again for each group replaces
                                    // the previous filter, and the last filter stays on the view
                                    // afterwards.
                                    dtblMenu.DefaultView.RowFilter = "parentid='" + lstMenu[j].MenuCode + "'";
                                    // A parent with children gets a fresh list. A parent without
                                    // them is only marked in arrDel, because removing it inside
                                    // this loop would shift lstMenu and skip the next group.
                                    if (dtblMenu.DefaultView.Count > 0)
                                    {
                                        for (int k = 0; k < dtblMenu.DefaultView.Count; k++)
                                        {
                                            childMenu = new AppMenuItem();
                                            childMenu.MenuCode = C.Str(dtblMenu.DefaultView[k]["appmenu_pid"]);
                                            childMenu.MenuTitle = C.Str(dtblMenu.DefaultView[k]["menutitle"]);
                                            childMenu.MenuUrl = C.Str(dtblMenu.DefaultView[k]["url"]);
                                            childMenu.MenuImage = C.Str(dtblMenu.DefaultView[k]["imagesource"]);
                                            childMenu.QueryString = C.Str(dtblMenu.DefaultView[k]["querystring"]);

                                            subMenus.Add(childMenu);

                                        }
                                        lstMenu[j].Menus = subMenus;
                                    }
                                    else
                                        arrDel[j] = lstMenu[j].MenuCode;

                                }
                                // Removes the marked groups once the loop is done. For example,
                                // with parents P and Q where only P has children, arrDel is [null,
                                // "Q"], so Q is removed and P stays.
                                for (int r = 0; r < arrDel.Length; r++)
                                {
                                    if (C.IsBlank(arrDel[r]))
                                        continue;
                                    else
                                    {
                                        // Find returns the first group with that code, so each
                                        // marked slot removes one group.
                                        var objAppMenuGroup = lstMenu.Find(x => x.MenuCode == arrDel[r]);

                                        if (objAppMenuGroup != null)
                                            lstMenu.Remove(objAppMenuGroup);
                                    }
                                }

                            }
                        }
                        // Assigned on every branch. For "2.9" this is the empty list created
                        // above.
                        result.GroupMenus = lstMenu;

                        // The server's date only, as yyyy-MM-dd.
                        result.ServerDate = DateTime.Now.Date.ToString("yyyy-MM-dd");

                        // A blank gender or "m"/"M" maps to "Male"; any other value maps to
                        // "Female".
                        result.Gender = C.IsBlank(gender) ? "Male" : C.Str(gender).ToLower() == "M".ToLower() ? "Male" : "Female";

                        strSql1 = "";
                        // Takes a single image row for the employee, and the ORDER BY puts the row
                        // flagged as default first. Both ids are passed through C.Int before being
                        // placed in the SQL.
                        strSql1 = @"select top 1 * from tbl_employeeimage
                                where employee_fid = " + C.Int(dtbl.Rows[0]["employee_pid"]) + @"
                                and company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]) + @" order by isnull(employeeimagedefault,0) desc; ";

                        htInn["Type"] = "LoadEmployeeImageAppVersion";
                        htInn["Mode"] = "D";
                        htInn["Sql"] = strSql1;
                        IDao objDAO = (IDao)ObjectFactory.CreateObject("Login");
                        // The image query goes through SelectDataSet, and the code below reads its
                        // first table.
                        DataSet ds = objDAO.SelectDataSet(htInn, out strError1);
                        
                        // Defaults: no picture and today's date. Everything below only ever
                        // replaces EmpImg with the stored bytes.
                        result.EmpImg = new byte[0];
                        result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                        if (ds != null)
                        {
                            DataTable dtblImg = null;
                            

                            dtblImg = ds.Tables[0];

                            // Continues only when a row exists and its image column is not blank.
                            if (dtblImg != null && dtblImg.Rows.Count > 0 && !C.IsBlank(dtblImg.Rows[0]["employeeimage"]))
                            {
                                DataRow dr = dtblImg.Rows[0];
                                byte[] arrImg;
                                arrImg = (byte[])dr["employeeimage"];

                                // A unique file name under view\temp keeps concurrent logins from
                                // sharing one temporary file.
                                string strImgPath = HttpRuntime.AppDomainAppPath + @"view\temp\" + 
                                    AppManager.GetUniqueString(true) + "_img.jpg";
                                try
                                {
                                    // The stored bytes are decoded and re-saved as JPEG only so
                                    // the file's size can be measured. The reply carries the
                                    // original bytes in arrImg, not this JPEG.
                                    using (Image fullsizeImage = Image.FromStream(new System.IO.MemoryStream(arrImg)))
                                    {
                                        fullsizeImage.Save(strImgPath, System.Drawing.Imaging.ImageFormat.Jpeg);

                                    }
                                    System.IO.FileInfo fInfo = new System.IO.FileInfo(strImgPath);
                                    // The file length is cast to int and passed as a double, so
                                    // GetFileSize gets a whole byte count.
                                    string strFileSize = GetFileSize((int)fInfo.Length);

                                    // At a gigabyte or more, no branch sets EmpImg, so the reply
                                    // carries the empty array.
                                    if (strFileSize.Contains("GB"))
                                    {
                                    }
                                    else if (strFileSize.Contains("MB"))
                                    {
                                        // In megabytes, the number in front of "MB" must be below
                                        // 2. For example "1.5 MB" sends the picture and "2.3 MB"
                                        // does not. With no modifieddate on the row, the picture
                                        // is sent whatever the client's imgdate.
                                        if (C.IsBlank(dr["modifieddate"]))
                                        {
                                            if (C.Dbl(strFileSize.Replace("MB", "").Trim()) < 2)
                                            {
                                                result.EmpImg = arrImg;
                                                result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                                            }
                                        }
                                        else if (!C.IsBlank(dr["modifieddate"]))
                                        {
                                            // When the row has a modifieddate, the picture is
                                            // resent only if the client's imgdate differs from it
                                            // as a date. A client that already holds this version
                                            // gets the empty array.
                                            if (C.Date(str_img_date) != C.Date(dr["modifieddate"]))
                                            {
                                                if (C.Dbl(strFileSize.Replace("MB", "").Trim()) < 2)
                                                {
                                                    result.EmpImg = arrImg;
                                                    result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Kilobyte and byte sizes have no size limit; only the
                                        // same modifieddate rule decides whether the picture is
                                        // sent.
                                        if (C.IsBlank(dr["modifieddate"]))
                                        {
                                            result.EmpImg = arrImg;
                                            result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                                        }
                                        else if (!C.IsBlank(dr["modifieddate"]))
                                        {
                                            if (C.Date(str_img_date) != C.Date(dr["modifieddate"]))
                                            {

                                                result.EmpImg = arrImg;
                                                result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                                            }


                                        }
                                    }
                                }
                                catch (Exception exp)
                                {
                                    // Decode or save failures are absorbed here, so the login
                                    // continues and EmpImg keeps whatever value it had reached,
                                    // which starts as the empty array.
                                    string exp1 = exp.Message;
                                }
                                finally
                                {
                                    // Runs on both success and failure, so the temporary JPEG
                                    // never stays in view\temp.
                                    System.IO.File.Delete(strImgPath);
                                }

                            }
                            log.LogWrite("Login Complete");

                        }
                        try
                        {
                            string strSqll = "";
                            // Stores the caller's device id and registration token on the employee
                            // row. Both values go through C.StrDBSafe, and the ids through C.Int.
                            strSqll = @" update tbl_employee set mobileapp_deviceid = '" + C.StrDBSafe(dclLogin["deviceid"]) + @"' , mobileapp_registrationtokenid =  '" + C.StrDBSafe(dclLogin["registrationtokenid"]) + @"'
                                where employee_pid = " + C.Int(dtbl.Rows[0]["employee_pid"]) + @"
                                and company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]);

                            htInn["Type"] = "SaveFCMRegistrationTokenID";
                            htInn["Mode"] = "D";
                            htInn["Sql"] = strSqll;
                            // The affected-row count is not checked. A missing registrationtokenid
                            // key throws inside this try and is absorbed by the empty catch, so
                            // login still succeeds without saving the token.
                            int intUpdate = objDAO.InsertData(htInn, out strError1);
                        }
                        catch(Exception ex)
                        { 
                        }
                        // Both attendance UI flags are always sent as false from this method.
                        result.EnableDisable_MarkInMarkoutButtons=false;
                        result.ShowRemarks_MarkInMarkout =false;
                    }
                    catch (Exception exp)
                    {
                        // Reached for exceptions outside the inner trys, such as a menu column the
                        // grouping code expects but the result lacks. The credentials were valid,
                        // yet the reply reports failure.
                        result.IsSuccess = false;
                        result.Msg = "Need to update payroll software";
                        log.LogWrite("Exception :" + exp.Message);
                    }
                }
                else
                {
                    // Credential failure: the model's own exception text becomes the message, and
                    // it is also logged.
                    result.IsSuccess = false;
                    result.Msg = oMod.ExceptionMsg;
                    log.LogWrite("Exception :" + oMod.ExceptionMsg);
                }

                // Built for both login outcomes but not for the not-activated path, where vc stays
                // null.
                vc = new VersionController();
                vc.vm_install = new VersionMatch();
                vc.vm_update = new VersionMatch();
                result.vc = vc;

                // The picture is serialized as a number array, up to four characters per byte. A 1
                // MB image can therefore pass JavaScriptSerializer's default limit of 2,097,152
                // characters, so the limit is raised before serializing.
                DeSerializer.MaxJsonLength = Int32.MaxValue;
            }

            // Written once, for every outcome, including not-activated and credential failures.
            Context.Response.Write(DeSerializer.Serialize(result));

            // Abandon ends the session at the end of the request. Clear and RemoveAll also empty
            // it at once, so nothing stored during this call stays readable.
            Session.Abandon();
            Session.Clear();
            Session.RemoveAll();
            
        }

        /// <summary>
        /// Turns a byte count into text with 1024-based units, a GB/MB/KB suffix, and up to two
        /// decimals from the "##.##" format. The login size check depends on these exact suffixes.
        /// </summary>
        private string GetFileSize(double byteCount)
        {
            // Zero or negative counts keep "0 Bytes". For example 1,572,864 gives "1.5 MB",
            // 1,048,576 gives "1 MB" and 500 gives "500 Bytes".
            string size = "0 Bytes";
            if (byteCount >= 1073741824.0)
                size = String.Format("{0:##.##}", byteCount / 1073741824.0) + " GB";
            else if (byteCount >= 1048576.0)
                size = String.Format("{0:##.##}", byteCount / 1048576.0) + " MB";
            else if (byteCount >= 1024.0)
                size = String.Format("{0:##.##}", byteCount / 1024.0) + " KB";
            else if (byteCount > 0 && byteCount < 1024.0)
                size = byteCount.ToString() + " Bytes";

            return size;
        }

        /// <summary>
        /// Re-encodes an image as a JPEG at quality 50 through two fixed files in view\temp: the
        /// original saved as JPEG, then the recompressed copy. It returns the recompressed bytes,
        /// or the input unchanged if any step throws.
        /// </summary>
        private byte[] GetCompressedImage(byte[] arrImg)
        {
            string strPath = HttpRuntime.AppDomainAppPath + @"view\temp\";
            try
            {
                using (Image fullsizeImage = Image.FromStream(new System.IO.MemoryStream(arrImg)))
                {
                    fullsizeImage.Save(strPath + "emp_img.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                // The bitmap is reloaded from the first temporary file so the quality setting can
                // be applied when it is saved again.
                using (Bitmap bitmap = new Bitmap(strPath + "emp_img.jpg"))
                {

                    // GetEncoder returns null when no matching codec exists, and the Save call
                    // below then throws into the catch, which returns the input.
                    System.Drawing.Imaging.ImageCodecInfo jpgInfo = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);

                    // Create an Encoder object based on the GUID

                    // for the Quality parameter category.
                    System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.

                    // An EncoderParameters object has an array of EncoderParameter

                    // objects. In this case, there is only one

                    // EncoderParameter object in the array.
                    System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);



                    // Encoder.Quality takes a long from 0 to 100; 50 trades size for detail.
                    System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 50L);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    bitmap.Save(strPath + "emp_img_new.jpg", jpgInfo, myEncoderParameters);


                    // The recompressed file is opened again and written into a memory stream, and
                    // its bytes become the return value.
                    System.Drawing.Image memEmpImg = System.Drawing.Image.FromFile(strPath + "emp_img_new.jpg");
                    using (System.IO.MemoryStream mStream = new System.IO.MemoryStream())
                    {
                        memEmpImg.Save(mStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        return mStream.ToArray();
                    }

                }


            }
            catch (Exception exp)
            {
                // Any failure returns the caller's bytes unchanged, so callers always get an image
                // array back.
                return arrImg;
            }
        }

        /// <summary>
        /// Searches the installed codecs for one whose FormatID equals the requested format's Guid,
        /// and returns the first match or null.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {

            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();

            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Entry for clients that send the password as dot-separated character codes. It decodes
        /// them and hands off to EmployeeLogin, which writes the response. The four keys are read
        /// before the try, so a missing one throws without a JSON reply.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void EmployeeLoginEncrypt(string login_info)
        {
            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();
            Dictionary<string, string> dclLogin = DeSerializer.Deserialize<Dictionary<string, string>>(login_info);

            string str_companycode = dclLogin["companycode"];
            string str_loginUserId = dclLogin["loginuserid"];
            string str_pswd = dclLogin["pswd"];
            string str_dbname = dclLogin["dbname"];
                       
            try
            {
                // Unlike the sessionless logins, decoding here is unconditional, and an empty part
                // from a stray dot throws a FormatException into the catch below.
                string[] req = str_pswd.Split('.');
                string res = "";

                for (int i = 0; i < req.Length; i++)
                {
                    res = res + System.Convert.ToChar(int.Parse(req[i])).ToString();
                }


                str_pswd = res;

                // EmployeeLogin writes the JSON reply itself, so this method writes nothing on the
                // success path.
                EmployeeLogin(str_companycode, str_loginUserId, str_pswd, str_dbname);
            }
            catch(Exception exp)
            {
                // Any exception inside the try, decoding or login, produces a failure reply
                // carrying the exception message.
                LoginData result = new LoginData();
                result.IsSuccess = false;
                result.Msg = exp.Message;
                Context.Response.Write(DeSerializer.Serialize(result));
            }
        }

        /// <summary>
        /// Session-based login. Unlike the sessionless methods, it loads the user's pages,
        /// resources, custom data and employee rows into EasyPay.Users for later calls, and returns
        /// only ids and a status. The password is passed as given, without decoding.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void EmployeeLogin(string companycode, string loginuserid, string pswd,string dbname)
        {
                HybridDictionary htin = new HybridDictionary();
                htin["Type"] = "CheckLogIn";
                htin["Mode"] = "D";
                htin["DBName"] = dbname;
                htin["CompanyCode"] = companycode;
                htin["HasCompanyID"] = false;
                htin["LoginName"] = loginuserid;
                htin["LoginPassword"] = pswd;
                htin["ModuleName"] = "ESS";
                htin["FromMobileApp"] = true;
                // WithSession true makes the model return a DataSet of four tables, which the cast
                // below relies on instead of a single DataTable.
                htin["WithSession"] = true;
                
                // CurrentDatabase is set unconditionally here, whereas the other methods set it
                // only in multi-database mode.
                EasyPay.AppManager.CurrentDatabase = dbname;
                
                LogWriter log = new LogWriter("Login Session Creation");
                log.LogWrite("before login method");


                IModel oMod = new M_Login();
                oMod.Load(htin);
                LoginData result = new LoginData();
                if (oMod.ResultType == Enums.Result.Success)
                {
                    log.LogWrite("Login success Session Start");
                    // Table order matters: 0 pages, 1 application resources, 2 custom data, 3
                    // employee.
                    DataSet dsUserDetail = (DataSet)oMod.DataSource;
                    EasyPay.Users.dtPages = dsUserDetail.Tables[0];
                    // The tables get primary keys on page_id and res_pid, which
                    // DataRowCollection.Find needs for lookups by key.
                    EasyPay.Users.dtPages.PrimaryKey = new DataColumn[] { EasyPay.Users.dtPages.Columns["page_id"] };

                    EasyPay.Users.DtAppResources = dsUserDetail.Tables[1];
                    EasyPay.Users.DtAppResources.PrimaryKey = new DataColumn[] { EasyPay.Users.DtAppResources.Columns["res_pid"] };

                    EasyPay.Users.DtCustomData = dsUserDetail.Tables[2];

                    EasyPay.Users.DtEmployee = dsUserDetail.Tables[3];
                    // Passes the first employee row, or null when the employee table is empty.
                    EasyPay.Core.UtilityRights.CheckApplicability(EasyPay.Users.DtAppResources, EasyPay.Users.DtEmployee.Rows.Count > 0 ? EasyPay.Users.DtEmployee.Rows[0] : null);

                    //Active user

                    AppManager.ActiveUsers++;

                    // With no employee row, CompanyID and EmployeeID fall back to 0 instead of
                    // throwing.
                    result.CompanyID = EasyPay.Users.DtEmployee.Rows.Count > 0 ? C.Int(EasyPay.Users.DtEmployee.Rows[0]["company_fid"]) : 0;
                    result.EmployeeID = EasyPay.Users.DtEmployee.Rows.Count > 0 ? C.Int(EasyPay.Users.DtEmployee.Rows[0]["employee_pid"]) : 0;
                    // UserID comes from EasyPay.Users rather than from the result tables. A 0 here
                    // still returns IsSuccess true; it only changes what is logged.
                    result.UserID = EasyPay.Users.UserID;

                    result.IsSuccess = true;
                    result.Msg = "Successful";

                    if (result.UserID > 0)
                    {
                        log.LogWrite("Login User id : " + result.UserID);
                        log.LogWrite("Login success Session End");
                    }
                    else
                        log.LogWrite("Session not created, ID is 0");
                    
                }
                else
                {
                    result.IsSuccess = false;
                    result.Msg = oMod.ExceptionMsg;
                    log.LogWrite("Login Session Exception : " + oMod.ExceptionMsg);
                }
                // No image is included, so the default serializer length limit is enough for this
                // reply.
                JavaScriptSerializer DeSerializer = new JavaScriptSerializer();
                Context.Response.Write(DeSerializer.Serialize(result));
        }

        /// <summary>
        /// Returns the current user's stored picture as a byte array. It takes no parameters and
        /// builds its query from EasyPay.Users.LoginEmployeeId and CompanyID, so those must already
        /// hold the caller's identity when this is called.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetEmployeeImage()
        {
            HybridDictionary htIn = new HybridDictionary();
            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();

            // Both values are concatenated straight into the SQL. The ORDER BY puts the default
            // image first, and TOP 1 keeps one row.
            htIn["Sql"] = "select top 1 employee_fid, employeeimage " +
                        "from tbl_employeeimage " +
                        "where employee_fid = " + EasyPay.Users.LoginEmployeeId +
                        " and company_fid = " + EasyPay.Users.CompanyID +" order by isnull(employeeimagedefault,0) desc " ;
            
            htIn["Type"] = "LoadEmployeeImage";

            htIn["Mode"] = "D";
            IModel oMod = new M_Login();
            oMod.Load(htIn);
            // The model's DataSource is cast to a DataTable and may be null, which the check below
            // handles by leaving Img null.
            DataTable dtbl = (DataTable)oMod.DataSource;

            EmployeeImage result = new EmployeeImage();
            if (dtbl != null && dtbl.Rows.Count > 0 && !C.IsBlank(dtbl.Rows[0]["employeeimage"]))
            {
                result.Img = (byte[])dtbl.Rows[0]["employeeimage"];
            }
            Context.Response.Write(DeSerializer.Serialize(result));
        }

        /// <summary>
        /// Passes the login name and company code to the M_Login model with Type "ForgotPassword"
        /// against the named database. It reports the model's result and message.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void ForgotPassword(string companycode, string loginuserid,string dbname)
        {
            ServiceResult result = new ServiceResult();
            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();

            IModel oMod1;
            HybridDictionary htin1 = new HybridDictionary();

            htin1["LoginName"] = loginuserid;
            htin1["ModuleName"] = "ESS";
            htin1["CompanyCode"] = companycode;
            htin1["Type"] = "ForgotPassword";
            htin1["Mode"] = "D";
            htin1["MName"] = "ESS";

            // Only multi-database mode switches CurrentDatabase. The model also receives the name
            // through DBName below.
            if (AppManager.MultiDatabase)
                EasyPay.AppManager.CurrentDatabase = dbname;


            string strConn = AppManager.ConnectionStringOf(dbname);
            MSDataTier objDal = new MSDataTier(strConn);


            htin1["DBName"] = dbname;

            oMod1 = new M_Login();
            oMod1.Load(htin1);

            // Success is read only from ResultType, and the model's Message is passed on as
            // returned.
            result.IsSuccess = oMod1.ResultType == Enums.Result.Success ? true : false;
            result.Msg = oMod1.Message;
            Context.Response.Write(DeSerializer.Serialize(result));
        }

        /// <summary>
        /// Changes the password of whoever M_ChangePassword treats as the current user, since no
        /// login name or id is sent. It replies as a "mycallback(...)" wrapper instead of plain
        /// JSON.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void ChangePassword(string ChangePwdInfo)
        {
            ServiceResult result = new ServiceResult();
            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();
            Dictionary<string, string> dclPassword = DeSerializer.Deserialize<Dictionary<string, string>>(ChangePwdInfo);

            // Both keys are required; note the new password's key is spelled "newpsd".
            string oldpassword = dclPassword["oldpswd"];
            string newpassword = dclPassword["newpsd"];

            // Leading and trailing dots are trimmed first, so ".65.66." is read as "65.66".
            oldpassword = oldpassword.Trim(new Char[] { '.' });

            newpassword = newpassword.Trim(new Char[] { '.' });


            bool isPassEncrypt = false;


            if (dclPassword.ContainsKey("isPassEncrypt"))
                isPassEncrypt = C.Bool(dclPassword["isPassEncrypt"]);

            string strDecr = "";
            // Each non-blank dot-separated part is a decimal character code, and blank parts from
            // doubled dots are skipped. For example "65..66" becomes "AB".
            if (isPassEncrypt)
            {
                string[] str = oldpassword.Split('.');
                for (int i = 0; i < str.Length; i++)
                {
                    if (C.IsBlank(str[i]))
                        continue;
                    else
                        strDecr = strDecr + System.Convert.ToChar(int.Parse(str[i])).ToString();
                }

                oldpassword = strDecr;
            }

            // strDecr is reset so the new password does not carry on from the decoded old one.
            strDecr = "";
            if (isPassEncrypt)
            {
                string[] str = newpassword.Split('.');
                for (int i = 0; i < str.Length; i++)
                {
                    if (C.IsBlank(str[i]))
                        continue;
                    else
                        strDecr = strDecr + System.Convert.ToChar(int.Parse(str[i])).ToString();
                }

                newpassword = strDecr;
            }


            

            // "confirm" is given the new password itself, so the model's confirmation always
            // matches.
            HybridDictionary htin = new HybridDictionary();

            htin["old"] = oldpassword;
            htin["new"] = newpassword;
            htin["confirm"] = newpassword;
            htin["Type"] = "ChangePassword";
            htin["PageType"] = "E";
            htin["IsGlobalUser"] = false;
            htin["GlobalUserID"] = 0;
            htin["Mode"] = "D";

            // The change goes through the model's Update with Type "ChangePassword" and PageType
            // "E".
            IModel oMod1 = new M_ChangePassword();
            oMod1.Update(htin);

            result.IsSuccess = oMod1.ResultType == Enums.Result.Success ? true : false;
            // "</br>" is removed so the message reads as plain text on the device.
            result.Msg = oMod1.Message.Replace("</br>", "");


            #region test
            // The JSON is wrapped as a call to mycallback, which the client must expect, for
            // example mycallback({"IsSuccess":true,"Msg":"..."}).
            string conv = "mycallback(" + DeSerializer.Serialize(result) + ")";

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            // Content-Length is the wrapped text's byte count in the response encoding, so
            // multi-byte characters are counted correctly.
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(conv).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(conv);
            // CompleteRequest skips the remaining pipeline events, so nothing more is added after
            // the wrapped text.
            HttpContext.Current.ApplicationInstance.CompleteRequest();
            #endregion

            
        }

        /// <summary>
        /// iOS password change. It validates the sent credentials with CheckLogIn first, then
        /// changes the password for the returned user id and company id. The old and new values are
        /// used as sent, without decoding. A failed login leaves the default reply: IsSuccess false
        /// with a null message.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void ChangePassword_iOS(string ChangePwdInfo)
        {
            ServiceResult result = new ServiceResult();
            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();
            Dictionary<string, string> dclPassword = DeSerializer.Deserialize<Dictionary<string, string>>(ChangePwdInfo);

            // DBName, old, new, CompanyCode, LoginName and LoginPassword must all be present, or
            // the indexer throws.
            string strDBName = dclPassword["DBName"];
            string oldpassword = dclPassword["old"];
            string newpassword = dclPassword["new"];

            if (AppManager.MultiDatabase)
                EasyPay.AppManager.CurrentDatabase = strDBName;


            string strConn = AppManager.ConnectionStringOf(strDBName);
            MSDataTier objDal = new MSDataTier(strConn);

            bool isValidLogin = false;
            int userID = 0;
            
            int companyId=0;

            HybridDictionary htin = new HybridDictionary();
            htin["Type"] = "CheckLogIn";
            htin["Mode"] = "D";
            htin["DBName"] = C.Str(dclPassword["DBName"]);
            htin["CompanyCode"] = C.Str(dclPassword["CompanyCode"]);
            htin["LoginName"] = C.Str(dclPassword["LoginName"]);
            htin["LoginPassword"] = C.Str(dclPassword["LoginPassword"]);
            htin["ModuleName"] = "ESS";
            htin["FromMobileApp"] = true;
            htin["WithSession"] = false;

            // EasyPay.Users.LoginPassword is set before the login check runs, whatever its
            // outcome.
            EasyPay.Users.LoginPassword = C.Str(dclPassword["LoginPassword"]);

            IModel oMod = new M_Login();
            oMod.Load(htin);
            // With WithSession false the model returns a single DataTable, and its first row gives
            // the ids used in the change below.
            if (oMod.ResultType == Enums.Result.Success)
            {
                isValidLogin = true;
                DataTable dtbl = (DataTable)oMod.DataSource;
                userID = C.Int(dtbl.Rows[0]["user_pid"]);
                companyId = C.Int(dtbl.Rows[0]["company_fid"]);
            }

            if (isValidLogin)
            {
                HybridDictionary htin1 = new HybridDictionary();

                htin1["old"] = oldpassword;
                htin1["new"] = newpassword;
                htin1["confirm"] = newpassword;
                // A separate "ChangePasswordiOS" type carries the explicit UserID, CompanyID and
                // login credentials, because this path does not rely on a session user.
                htin1["Type"] = "ChangePasswordiOS";
                htin1["PageType"] = "E";
                htin1["IsGlobalUser"] = false;
                htin1["GlobalUserID"] = 0;
                htin1["Mode"] = "D";
                htin1["UserID"] = userID;
                htin1["FromMobileApp"] = true;
                htin1["WithSession"] = false;
                htin1["LoginPassword"] = C.Str(dclPassword["LoginPassword"]);
                htin1["LoginUserName"] = C.Str(dclPassword["LoginName"]);
                htin1["CompanyID"] = companyId;

                IModel oMod1 = new M_ChangePassword();
                oMod1.Update(htin1);

                result.IsSuccess = oMod1.ResultType == Enums.Result.Success ? true : false;
                result.Msg = oMod1.Message;
            }
            // Same mycallback wrapping and response sequence as ChangePassword.
            string conv = "mycallback(" + DeSerializer.Serialize(result) + ")";

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(conv).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(conv);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }


        public class EmailHelper
        {
            public string UserCode { get; set; }
            public string LoginID { get; set; }
            public bool IsEmailToBeSent { get; set; }
            public string Email { get; set; }
            public string Text { get; set; }
            public string Subject { get; set; }
            public bool Result { get; set; }
        }

        /// <summary>
        /// Reply of StartUp. The ShowTextBox flags tell the client which input to ask for next: the
        /// software key, a database from DataList, or a company code. ShowLogin with DB and
        /// CompanyCode means setup is complete.
        /// </summary>
        public class StartupResult
        {
            public bool ShowLogin { get; set; }
            public bool IsSuccess { get; set; }
            public string ResultMsg { get; set; }
            public string SoftKey { get; set; }
            public string DB { get; set; }
            public string CompanyCode { get; set; }
            public bool ShowTextBoxforCompanyCode { get; set; }
            public bool ShowTextBoxforSoftKey { get; set; }
            public bool ShowTextBoxforDBList { get; set; }
            public List<DBList> DataList { get; set; }
        }
        /// <summary>
        /// Staged setup that moves forward as the client supplies more fields: nothing, then a
        /// software key, then a database name, then a company code. Each call reports the next
        /// field needed or the final database and company.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void StartUp(string regData)
        {
            StartupResult result = new StartupResult();

            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();
            Dictionary<string, string> dclLogin = DeSerializer.Deserialize<Dictionary<string, string>>(regData.ToString());

            MSDataTier obDb = new MSDataTier();
            string strSql = ""; string strError = "";
            DataTable dtbl = null;

            // SoftKey, DBName and CompanyCode must all be present, though they may be empty
            // strings.
            string softKey = dclLogin["SoftKey"];

            string DBName = dclLogin["DBName"];

            string CompanyCode = dclLogin["CompanyCode"];

            List<DBList> DBList = new List<DBList>();
            if (AppManager.MultiDatabase)
            {
                // No fields yet: ask for the software key. The inner test always holds because
                // softKey is already known to be blank here.
                if (C.IsBlank(DBName) && C.IsBlank(CompanyCode) && C.IsBlank(softKey))
                {
                    if (C.IsBlank(softKey))
                    {
                        result.IsSuccess = true;
                        result.ResultMsg = "";
                        result.ShowTextBoxforSoftKey = true;
                    }
                }
                else if (C.IsBlank(DBName) && C.IsBlank(CompanyCode))
                {
                    // Key given without a database: read the key's database list from the central
                    // company table.
                    strSql = " select softwarekey, databaselist from dbCompanyList.dbo.tbl_companylist where softwarekey = '" + C.StrDBSafe(softKey) + "'";

                    dtbl = obDb.ExecuteDataTable(strSql, out strError);

                    if (dtbl == null)
                    {
                        result.IsSuccess = false;
                        result.ResultMsg = "Invalid Software key.";
                    }
                    else
                    {
                        if (!(dtbl.Rows.Count > 0))
                        {
                            result.IsSuccess = false;
                            result.ResultMsg = "Invalid Software key.";

                        }
                        else
                        {
                            // Parsed as in RegisterMe: "Title|Name" pieces separated by commas,
                            // with blank pieces skipped.
                            string[] dbList = C.Str(dtbl.Rows[0]["databaselist"]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                            // A key whose list is empty leaves the reply at its defaults,
                            // IsSuccess false with no message.
                            if (dbList.Length > 0)
                            {
                                DBList dbObj = null;
                                for (int i = 0; i < dbList.Length; i++)
                                {
                                    if (C.IsBlank(dbList[i]))
                                        continue;

                                    dbObj = new DBList();

                                    string[] strDB = dbList[i].Split(new char[] { '|' });

                                    dbObj.DB = strDB.Length == 1 ? strDB[0] : strDB[1];
                                    dbObj.DBTitle = strDB[0];

                                    DBList.Add(dbObj);
                                }
                                result.SoftKey = softKey;
                                result.IsSuccess = true;
                                result.DataList = DBList;
                                result.ShowTextBoxforDBList = true;
                            }

                        }
                    }
                }
                else if (C.IsBlank(CompanyCode))
                {
                    dtbl = null;
                    // The database name is wrapped in brackets with any "]" doubled, so "a]b"
                    // becomes "[a]]b]" and stays one identifier.
                    strSql = " select company_pid, companycode from [" + (DBName ?? "").Replace("]", "]]") + "].dbo.tbl_company";

                    dtbl = obDb.ExecuteDataTable(strSql, out strError);

                    if (dtbl != null && dtbl.Rows.Count > 0)
                    {
                        // Exactly one company in the database is selected automatically and setup
                        // finishes.
                        if (dtbl.Rows.Count == 1)
                        {
                            result.IsSuccess = true;
                            result.ResultMsg = "Registration successful.";
                            result.ShowLogin = true;

                            result.DB = DBName;
                            result.CompanyCode = C.Str(dtbl.Rows[0]["companycode"]);
                        }
                        else if(dtbl.Rows.Count > 1)
                        {
                            // Several companies: the client is asked for a company code, with no
                            // message.
                            result.IsSuccess = true;

                            result.DB = DBName;
                            result.ShowTextBoxforCompanyCode = true;
                        }
                    }
                    else
                    {
                        // Both a failed query and an empty company table are reported as an
                        // invalid database.
                        result.IsSuccess = false;
                        result.ResultMsg = "Invalid database.";
                    }
                }
                else if (!C.IsBlank(CompanyCode))
                {
                    dtbl = null;
                    // Confirms the given company code in the chosen database. A match returns the
                    // code as stored in the table, not as typed.
                    strSql = " select company_pid, companycode from [" + (DBName ?? "").Replace("]", "]]") + "].dbo.tbl_company where companycode = '" + C.StrDBSafe(CompanyCode) + "'";

                    dtbl = obDb.ExecuteDataTable(strSql, out strError);

                    if (dtbl != null && dtbl.Rows.Count > 0)
                    {
                        if (dtbl.Rows.Count == 1)
                        {
                            result.IsSuccess = true;
                            result.ResultMsg = "Registration successful.";
                            result.ShowLogin = true;
                            result.DB = DBName;
                            result.CompanyCode = C.Str(dtbl.Rows[0]["companycode"]);
                        }
                        else if (dtbl.Rows.Count > 1)
                        {
                            result.IsSuccess = true;
                            
                            result.DB = DBName;
                            result.ShowTextBoxforCompanyCode = true;
                        }
                    }
                    else
                    {
                        // No matching row here is also reported as "Invalid database." rather than
                        // as a bad company code.
                        result.IsSuccess = false;
                        result.ResultMsg = "Invalid database.";
                    }
                }
            }
            else
            {
                // Single-database mode ignores SoftKey and DBName and always works in
                // AppManager.DatabaseName.
                if (C.IsBlank(CompanyCode))
                {
                    dtbl = null;
                    strSql = " select company_pid, companycode from " + AppManager.DatabaseName + ".dbo.tbl_company";

                    dtbl = obDb.ExecuteDataTable(strSql, out strError);

                    if (dtbl != null && dtbl.Rows.Count > 0)
                    {
                        if (dtbl.Rows.Count == 1)
                        {
                            result.IsSuccess = true;
                            result.ResultMsg = "Registration successful.";
                            result.ShowLogin = true;

                            result.DB = AppManager.DatabaseName;
                            result.CompanyCode = C.Str(dtbl.Rows[0]["companycode"]);
                        }
                        else
                        {
                            result.IsSuccess = true;
                            result.ResultMsg = "";
                            result.ShowTextBoxforCompanyCode = true;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        // The data tier's error text is appended straight after the message.
                        result.ResultMsg = "Invalid Company Code" + strError;
                    }
                }
                else
                {
                    // A match returns the code as the client typed it.
                    strSql = " select company_pid from " + AppManager.DatabaseName + ".dbo.tbl_company where companycode = '" + C.StrDBSafe(CompanyCode) + "'";

                    dtbl = obDb.ExecuteDataTable(strSql, out strError);

                    if (dtbl != null && dtbl.Rows.Count > 0)
                    {
                        result.IsSuccess = true;
                        result.ResultMsg = "Registration successful.";
                        result.ShowLogin = true;
                        result.DB = AppManager.DatabaseName;
                        result.CompanyCode = CompanyCode;
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.ResultMsg = "Invalid Company Code";
                    }

                }
            }

            // Every stage writes one StartupResult.
            Context.Response.Write(DeSerializer.Serialize(result));
        }

        /// <summary>
        /// Ends the caller's session; Clear and RemoveAll also empty it at once within this
        /// request.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void ClearSesion()
        {
            Session.Abandon();
            Session.Clear();
            Session.RemoveAll();
        }


        /// <summary>
        /// iOS twin of LoginWithoutSession. It does not log and has no version switch: it always
        /// uses the tbl_appmenus query and the grouped menus, so Menus stays null. It also sends
        /// AttendanceSelfie as false.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void LoginWithoutSession_iOS(string loginInfo)
        {
            IDao DBFactory = (IDao)ObjectFactory.CreateObject("Login");
            JavaScriptSerializer DeSerializer = new JavaScriptSerializer();
            // The same keys as LoginWithoutSession are required, and a missing one throws before
            // any reply is written.
            Dictionary<string, string> dclLogin = DeSerializer.Deserialize<Dictionary<string, string>>(loginInfo);

            string str_companycode = dclLogin["companycode"];
            string str_loginUserId = dclLogin["loginuserid"];
            string str_pswd = dclLogin["pswd"];
            string str_dbname = dclLogin["dbname"];
            string str_file_version_install = dclLogin["file_version_install"];
            string str_file_version_update = dclLogin["file_version_update"];
            string str_img_date = dclLogin["imgdate"];
            string str_deviceid = dclLogin["deviceid"];
            string str_apkversion = dclLogin["apkversion"];
            bool isPassEncrypt = false;

            if (dclLogin.ContainsKey("isPassEncrypt"))
                isPassEncrypt = C.Bool(dclLogin["isPassEncrypt"]);

            


            // Same dot-separated character-code decoding as LoginWithoutSession, so an empty part
            // throws here.
            if (isPassEncrypt)
            {
                string[] req = str_pswd.Split('.');
                string res = "";

                for (int i = 0; i < req.Length; i++)
                {
                    res = res + System.Convert.ToChar(int.Parse(req[i])).ToString();
                }


                str_pswd = res;
            }

            // Same application-wide device id store as LoginWithoutSession, overwritten by each
            // call.
            HttpContext.Current.Application["DeviceID"] = str_deviceid;

            if (AppManager.MultiDatabase)
                AppManager.CurrentDatabase = str_dbname;


            string strConn = AppManager.ConnectionStringOf(str_dbname);
            MSDataTier objDal = new MSDataTier(strConn);

            LoginData result = new LoginData();


            HybridDictionary htIn = new HybridDictionary();
            htIn["Mode"] = "D";
            htIn["Type"] = "GetMenuList";
            // Same MOBILE_APP activation query as LoginWithoutSession; no row means the
            // not-activated reply.
            htIn["Sql"] = @" SELECT res_pid
                            FROM tbl_ApplicationResources
                            LEFT JOIN tbl_ApplicationResources_Company ON res_pid = res_fid
                                AND company_fid in (select top 1 company_pid from tbl_company where companycode = '" + C.StrDBSafe(str_companycode) + @"')
                            WHERE isnull(deactivated, 0) = 0
                                AND moduleEP = 1 and res_fid = 'MOBILE_APP' 
                                    and isnull(deactivatedbyclient, 0) = 0 ";

            string strError = "";
            DataTable dtblAppResource = DBFactory.SelectData(htIn, out strError);

            int R_count = 0;
            if (dtblAppResource == null)
                R_count = 0;
            else
                R_count = dtblAppResource.Rows.Count;
            if (!(R_count > 0))
            {
                result.IsSuccess = false;
                result.Msg = "Your mobile app service is not activated, Please contact to your Administrator.";
            }
            else
            {
                HybridDictionary htin = new HybridDictionary();
                htin["Type"] = "CheckLogIn";
                htin["Mode"] = "D";
                htin["DBName"] = str_dbname;
                htin["CompanyCode"] = str_companycode;
                htin["HasCompanyID"] = false;
                htin["LoginName"] = str_loginUserId;
                htin["LoginPassword"] = str_pswd;
                htin["ModuleName"] = "ESS";
                htin["FromMobileApp"] = true;
                htin["WithSession"] = false;

                // WithSession false makes the model return a single DataTable, which the cast
                // below relies on.
                IModel oMod = new M_Login();
                oMod.Load(htin);
                VersionController vc;
                if (oMod.ResultType == Enums.Result.Success)
                {
                    DataTable dtbl = (DataTable)oMod.DataSource;
                    AppManager.ActiveUsers++;

                    result.CompanyID = C.Int(dtbl.Rows[0]["company_fid"]);
                    result.EmployeeID = C.Int(dtbl.Rows[0]["employee_pid"]);
                    result.UserID = C.Int(dtbl.Rows[0]["user_pid"]);
                    if (C.Str(dtbl.Rows[0]["companyname"]) != null)
                    {
                        result.CompanyName = C.Str(dtbl.Rows[0]["companyname"]);
                    }

                    // Same title and gender rule: no title gives "Mr. " for a blank or "m" gender
                    // and "Mrs. " otherwise.
                    if (C.IsBlank(dtbl.Rows[0]["title"]))
                    {
                        if (C.IsBlank(dtbl.Rows[0]["gender"]) || C.Str(dtbl.Rows[0]["gender"]).ToLower() == "m")
                            result.EmployeeName = "Mr. " + C.Str(dtbl.Rows[0]["employeename"]).Trim();
                        else
                            result.EmployeeName = "Mrs. " + C.Str(dtbl.Rows[0]["employeename"]).Trim();
                    }
                    else
                        result.EmployeeName = C.Str(dtbl.Rows[0]["employeename"]).Trim();

                    result.Email = C.Str(dtbl.Rows[0]["email"]);
                    result.IsSuccess = true;
                    result.Msg = "Successful";

                    string gender = C.Str(dtbl.Rows[0]["gender"]);
                    string strError1 = "";
                    string strSql = "";

                    //***** To add new menues as per mobile app version 3
                    strSql = menus_sql;

                    // The seeding batch in menus_sql always runs first, then this SELECT of
                    // active, enabled menus for the company.
                    strSql = strSql + @"  
                                SELECT tbl_appmenus.*
                                FROM tbl_appmenus
                                WHERE isnull(resource_fid, '') = ''
	                                AND isnull(menudisable, 0) = 0

                                UNION ALL

                                SELECT tbl_appmenus.*
                                FROM tbl_appmenus
                                JOIN tbl_applicationresources_company ON tbl_appmenus.resource_fid = res_fid
                                WHERE isnull(tbl_applicationresources_company.deactivatedbyclient, 0) = 0
	                                AND isnull(tbl_appmenus.menudisable, 0) = 0
	                                AND tbl_applicationresources_company.company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]) + @"
                                ORDER BY tbl_appmenus.sortorder ";

                    try
                    {
                        string strSql1 = "";
                        HybridDictionary htInn = new HybridDictionary();
                        htInn["Mode"] = "D";
                        htInn["Type"] = "GetMenuList";
                        htInn["Sql"] = @"" + strSql;

                        // A null dtblMenu leaves lstMenu empty, and the reply then carries an
                        // empty GroupMenus list.
                        DataTable dtblMenu = DBFactory.SelectData(htInn, out strError1);

                        string appMenuResource_sql = "select * from tbl_applicationresources_company" +
                            " where res_fid in ('MOBILE_APP_COSTCENTERAPPLICABLE', 'MOBILE_APP_LOCATION') and company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]) +
                            " and deactivatedbyclient = 0";
                        htInn["Mode"] = "D";
                        htInn["Type"] = "GetMenuList";
                        htInn["Sql"] = @"" + appMenuResource_sql;

                        DataTable dtblMenuResource = DBFactory.SelectData(htInn, out strError1);

                        // Same two optional features as LoginWithoutSession, each switched on by
                        // the presence of its row.
                        if (dtblMenuResource != null && dtblMenuResource.Rows.Count > 0)
                        {
                            DataRow[] foundRows;
                            foundRows = dtblMenuResource.Select("res_fid='MOBILE_APP_COSTCENTERAPPLICABLE'");

                            if (foundRows.Length > 0)
                                result.EnableMAPP_COSTCENTERAPPLICABLE = true;

                            foundRows = dtblMenuResource.Select("res_fid='MOBILE_APP_LOCATION'");

                            if (foundRows.Length > 0)
                                result.EnableLocationService = true;
                        }

                        // Same three passes as LoginWithoutSession: parents, their filtered
                        // children, then removal of childless parents.
                        List<AppMenuGroup> lstMenu = new List<AppMenuGroup>(); //parent child adopted.
                        lstMenu = new List<AppMenuGroup>();

                        List<AppMenuItem> lstSubMenu = new List<AppMenuItem>(); //parent child adopted.
                        AppMenuItem objSubMenus = null; //parent child adopted.

                        if (dtblMenu != null)
                        {
                            AppMenuGroup objMenu = null; //parent child adopted.
                            for (int i = 0; i < dtblMenu.Rows.Count; i++)
                            {
                                if (!C.Bool(dtblMenu.Rows[i]["isparent"]))
                                    continue;

                                objMenu = new AppMenuGroup();

                                objMenu.MenuCode = C.Str(dtblMenu.Rows[i]["appmenu_pid"]);
                                objMenu.GroupMenuName = C.Str(dtblMenu.Rows[i]["menutitle"]);
                                lstMenu.Add(objMenu);
                            }
                            string[] arrDel = new string[lstMenu.Count];
                            for (int j = 0; j < lstMenu.Count; j++)
                            {
                                lstSubMenu = new List<AppMenuItem>();
                                // DefaultView's RowFilter is replaced for each parent and stays
                                // set to the last one after the loop.
                                dtblMenu.DefaultView.RowFilter = "parentid='" + lstMenu[j].MenuCode + "'";
                                if (dtblMenu.DefaultView.Count > 0)
                                {
                                    for (int k = 0; k < dtblMenu.DefaultView.Count; k++)
                                    {
                                        objSubMenus = new AppMenuItem();
                                        objSubMenus.MenuCode = C.Str(dtblMenu.DefaultView[k]["appmenu_pid"]);
                                        objSubMenus.MenuTitle = C.Str(dtblMenu.DefaultView[k]["menutitle"]);
                                        objSubMenus.MenuUrl = C.Str(dtblMenu.DefaultView[k]["url"]);
                                        objSubMenus.MenuImage = C.Str(dtblMenu.DefaultView[k]["imagesource"]);
                                        objSubMenus.QueryString = C.Str(dtblMenu.DefaultView[k]["querystring"]);

                                        lstSubMenu.Add(objSubMenus);

                                    }
                                    lstMenu[j].Menus = lstSubMenu;
                                }
                                else
                                    arrDel[j] = lstMenu[j].MenuCode;

                            }
                            // Groups marked in arrDel are removed only after the loop so lstMenu's
                            // indexes stay valid while it runs.
                            for (int r = 0; r < arrDel.Length; r++)
                            {
                                if (C.IsBlank(arrDel[r]))
                                    continue;
                                else
                                {
                                    var objAppMenuGroup = lstMenu.Find(x => x.MenuCode == arrDel[r]);

                                    if (objAppMenuGroup != null)
                                        lstMenu.Remove(objAppMenuGroup);
                                }
                            }

                        }
                        result.GroupMenus = lstMenu;

                        result.ServerDate = DateTime.Now.Date.ToString("yyyy-MM-dd");

                        result.Gender = C.IsBlank(gender) ? "Male" : C.Str(gender).ToLower() == "M".ToLower() ? "Male" : "Female";

                        strError1 = "";
                        strSql1 = "";
                        strSql1 = @"select top 1 * from tbl_employeeimage
                                where employee_fid = " + C.Int(dtbl.Rows[0]["employee_pid"]) + @"
                                and company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]) + @" order by isnull(employeeimagedefault,0) desc; ";

                        htInn["Type"] = "LoadEmployeeImageAppVersion";
                        htInn["Mode"] = "D";
                        htInn["Sql"] = strSql1;
                        IDao objDAO = (IDao)ObjectFactory.CreateObject("Login");
                        DataSet ds = objDAO.SelectDataSet(htInn, out strError1);

                        // The same picture rules apply: no picture at a gigabyte or more, megabyte
                        // sizes only below 2, and otherwise only when the client's imgdate differs
                        // from a non-blank modifieddate.
                        result.EmpImg = new byte[0];
                        result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                        if (ds != null)
                        {
                            DataTable dtblImg = null;
                            dtblImg = ds.Tables[0];

                            if (dtblImg != null && dtblImg.Rows.Count > 0 && !C.IsBlank(dtblImg.Rows[0]["employeeimage"]))
                            {
                                DataRow dr = dtblImg.Rows[0];
                                byte[] arrImg;

                                arrImg = (byte[])dr["employeeimage"];

                                // A unique temporary file name, which the finally below deletes.
                                string strImgPath = HttpRuntime.AppDomainAppPath + @"view\temp\" + AppManager.GetUniqueString(true) + "_img.jpg";
                                try
                                {
                                    using (Image fullsizeImage = Image.FromStream(new System.IO.MemoryStream(arrImg)))
                                    {
                                        fullsizeImage.Save(strImgPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    }
                                    System.IO.FileInfo fInfo = new System.IO.FileInfo(strImgPath);
                                    string strFileSize = GetFileSize((int)fInfo.Length);

                                    if (strFileSize.Contains("GB"))
                                    {
                                    }
                                    else if (strFileSize.Contains("MB"))
                                    {
                                        if (C.IsBlank(dr["modifieddate"]))
                                        {
                                            if (C.Dbl(strFileSize.Replace("MB", "").Trim()) < 2)
                                            {
                                                result.EmpImg = arrImg;
                                                result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                                            }
                                        }
                                        else if (!C.IsBlank(dr["modifieddate"]))
                                        {
                                            if (C.Date(str_img_date) != C.Date(dr["modifieddate"]))
                                            {
                                                if (C.Dbl(strFileSize.Replace("MB", "").Trim()) < 2)
                                                {
                                                    result.EmpImg = arrImg;
                                                    result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (C.IsBlank(dr["modifieddate"]))
                                        {
                                            result.EmpImg = arrImg;
                                            result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                                        }
                                        else if (!C.IsBlank(dr["modifieddate"]))
                                        {
                                            if (C.Date(str_img_date) != C.Date(dr["modifieddate"]))
                                            {

                                                result.EmpImg = arrImg;
                                                result.ImgDate = DateTime.Now.ToString("yyyy-MM-dd");
                                            }
                                        }
                                    }
                                }
                                catch (Exception exp)
                                {
                                    // Image failures do not stop the login; EmpImg keeps its
                                    // earlier value.
                                    string exp1 = exp.Message;
                                }
                                finally
                                {
                                    System.IO.File.Delete(strImgPath);
                                }
                            }
                        }

                        try
                        {
                            string strSqll = "";
                            strSqll = @" update tbl_employee set mobileapp_deviceid = '" + C.StrDBSafe(dclLogin["deviceid"]) + @"' , mobileapp_registrationtokenid =  '" + C.StrDBSafe(dclLogin["registrationtokenid"]) + @"'
                                where employee_pid = " + C.Int(dtbl.Rows[0]["employee_pid"]) + @"
                                and company_fid = " + C.Int(dtbl.Rows[0]["company_fid"]);

                            htInn["Type"] = "SaveFCMRegistrationTokenID";
                            htInn["Mode"] = "D";
                            htInn["Sql"] = strSqll;
                            // Token save failures, including a missing registrationtokenid key,
                            // are absorbed by the empty catch.
                            int intUpdate = objDAO.InsertData(htInn, out strError1);
                        }
                        catch (Exception ex)
                        {
                        }


                        // All three attendance flags are always sent as false from this method.
                        result.EnableDisable_MarkInMarkoutButtons = false;
                        result.ShowRemarks_MarkInMarkout = false;
                        result.AttendanceSelfie = false;
                    }
                    catch (Exception exp)
                    {
                        // Unlike LoginWithoutSession, the exception is not logged here.
                        result.IsSuccess = false;
                        result.Msg = "Need to update payroll software";
                    }
                }
                else
                {
                    result.IsSuccess = false;
                    result.Msg = oMod.ExceptionMsg;
                }

                vc = new VersionController();
                vc.vm_install = new VersionMatch();
                vc.vm_update = new VersionMatch();
                result.vc = vc;

                // Raised for the same reason as in LoginWithoutSession: the picture's number array
                // can exceed the default JSON length limit.
                DeSerializer.MaxJsonLength = Int32.MaxValue;
            }

            Context.Response.Write(DeSerializer.Serialize(result));

            // The session ends when this request completes, as in LoginWithoutSession.
            Session.Abandon();
            Session.Clear();
            Session.RemoveAll();
        }

        /// <summary>
        /// A T-SQL batch prepended to the tbl_appmenus query by both sessionless logins for clients
        /// above version 29. Each block counts rows with one appmenu_pid and inserts that row only
        /// when the count is zero, so repeated logins add nothing once a row exists. The INSERTs
        /// give no column list, so their values must match tbl_appmenus's column order.
        /// </summary>
        public string menus_sql = @" DECLARE @rcount INT

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'PERSONAL'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('PERSONAL', 'Personal', '', 1, '', '', 0, 1, '', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'ATTENDANCE'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('ATTENDANCE', 'Attendance', '', 1, '', '', 0, 2, '', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'LEAVE'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('LEAVE', 'Leave Applications', '', 1, '', '', 0, 3, '', 'WF_LEAVE')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'ATTREG'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('ATTREG', 'Attendance Regularisation', '', 1, '', '', 0, 4, '', 'WF_LEAVE')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'REIM'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('REIM', 'Reimbursement', '', 1, '', '', 0, 5, '', 'WF_REIMBURSEMENT')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'NOTIFY'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('NOTIFY', 'Notification', '', 1, '', '', 0, 6, '', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'DASHBOARD'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('DASHBOARD', 'Home', 'dashboard.html', 0, 'PERSONAL', '', 0, 1.1, 'Home_F.png', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'USER'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('USER', 'My Profile', 'UserProfile.html', 0, 'PERSONAL', '', 0, 1.2, 'User_F.png', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'PAYSLIPD'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('PAYSLIPD', 'Pay Slip', 'PaySlipHistory.html', 0, 'SALARY', '', 0, 1, 'Payslip_F.png', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'DOCUMENT'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('DOCUMENT', 'Documents', '', 0, 'PERSONAL', '', 0, 1.3, 'Document_F.png', 'WF_CD')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'SUGGESTION'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('SUGGESTION', 'Suggestions', 'Suggestion.html', 0, 'NOTIFY', '', 0, 6.2, 'Suggestion_F.png', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'MARKATT'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('MARKATT', 'Mark Attendance', '', 0, 'ATTENDANCE', '', 0, 2.1, 'Attendance_F.png', 'MOBILE_APP_INOUT')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'APPLEAVE'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('APPLEAVE', 'Apply Leave', 'TestLeaveApplication.html', 0, 'LEAVE', '', 0, 3.1, 'ApplyLeave_F.png', 'WF_LEAVE')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'MYLEAVE'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('MYLEAVE', 'My Leaves', 'MyLeaves.html', 0, 'LEAVE', '', 0, 3.2, 'MyLeave_F.png', 'WF_LEAVE')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'APPROVELEAVE'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('APPROVELEAVE', 'Approve Leaves', 'ApproveLeaves.html', 0, 'LEAVE', '', 0, 3.3, 'ApproveLeave_F.png', 'WF_LEAVE')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'APPATTREG'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('APPATTREG', 'Apply Att Reg', 'AttendanceRegularization.html', 0, 'ATTREG', '', 0, 4.1, 'ApplyLeave_F.png', 'WF_LEAVE')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'MYATTREG'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('MYATTREG', 'My Att Reg', 'MyAttendanceRegularization.html', 0, 'ATTREG', '', 0, 4.2, 'MyLeave_F.png', 'WF_LEAVE')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'APPROVEATTREG'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('APPROVEATTREG', 'Approve Att Reg', 'ApproveAttendanceRegularization.html', 0, 'ATTREG', '', 0, 4.3, 'ApproveLeave_F.png', 'WF_LEAVE')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'REQREIM'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('REQREIM', 'Apply Reimbursement', 'Conveyance.html', 0, 'REIM', '', 0, 5.1, 'ApplyLeave_F.png', 'WF_REIMBURSEMENT')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'MYREIM'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('MYREIM', 'My Reimbursement', 'MyReimbursement.html', 0, 'REIM', '', 0, 5.2, 'MyLeave_F.png', 'WF_REIMBURSEMENT')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'APPREIM'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('APPREIM', 'Approve Reimbursement', 'ApproveReimbursement.html', 0, 'REIM', '', 0, 5.3, 'ApproveLeave_F.png', 'WF_REIMBURSEMENT')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'BDNOTIFY'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('BDNOTIFY', 'Birthday / Anniversary', 'NotificationList.html', 0, 'NOTIFY', '', 0, 6.1, 'Birthday_F.png', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'NEWS'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('NEWS', 'News', '', 0, 'PERSONAL', '', 0, 1.4, 'News_F.png', 'WF_NEWS')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'SALARY'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('SALARY', 'Salary Details', '', 1, '', '', 0, 5.1, '', '')
END

SET @rcount = isnull((
			SELECT count(*)
			FROM tbl_appmenus
			WHERE appmenu_pid = 'ANNOUNCEMENT'
			), 0)

IF @rcount <= 0
BEGIN
	INSERT INTO tbl_appmenus
	VALUES ('ANNOUNCEMENT', 'Announcements', 'testXML.html', 0, 'PERSONAL', '', 0, 1.5, 'Announcement_F.png', 'WF_ANN')
END

SET @rcount = isnull((
            SELECT count(*)
            FROM tbl_appmenus
            WHERE appmenu_pid = 'SURVEY'
            ), 0)

IF @rcount <= 0
BEGIN
    INSERT INTO tbl_appmenus
    VALUES ('SURVEY', 'Survey', 'NewSurvey.html', 0, 'PERSONAL', '', 0, 1.6, 'Survey_F.png', 'WF_SUR')
END

SET @rcount = isnull((
            SELECT count(*)
            FROM tbl_appmenus
            WHERE appmenu_pid = 'POLL'
            ), 0)

IF @rcount <= 0
BEGIN
    INSERT INTO tbl_appmenus
    VALUES ('POLL', 'Poll', 'Poll.html', 0, 'PERSONAL', '', 0, 1.7, 'Poll_F.png', 'WF_POLL')
END

SET @rcount = isnull((
            SELECT count(*)
            FROM tbl_appmenus
            WHERE appmenu_pid = 'CHANGEPWD'
            ), 0)

            IF @rcount <= 0
            BEGIN
                INSERT INTO tbl_appmenus
                VALUES('CHANGEPWD', 'Change Password', 'ChangePassword.html', 0, 'PERSONAL', '', 0, 1.8, 'ChangePassword_F.png', NULL)
            END 

SET @rcount = isnull((
            SELECT count(*)
            FROM tbl_appmenus
            WHERE appmenu_pid = 'MYCALENDER'
            ), 0)

            IF @rcount <= 0
            BEGIN
                INSERT INTO tbl_appmenus
                VALUES('MYCALENDER',	'My Calender (Beta 1.0)',	NULL,	NULL,	'PERSONAL',	NULL,	NULL,	1.21,	'Calendar.png',	NULL)
            END 

          ";
    }
}
