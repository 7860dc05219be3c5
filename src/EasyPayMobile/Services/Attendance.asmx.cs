/*
 * Exposes web methods for a mobile attendance app: marking in and out with an optional selfie,
 * listing cost centers, a day's punch history, branch and department head counts, and GPS tracking
 * history, uploads and time slots. Each method reads its parameters from the request or from a
 * JSON string. It then either authenticates through M_Login, directly or via CheckLogin, or uses
 * the session's EasyPay.Users employee and company. SQL runs through the AttendanceMarkingDaily
 * DAO, and results go into small nested classes that JavaScriptSerializer turns into JSON. Each
 * void method writes the response body itself, and several wrap it in mycallback(...).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using System.Web.Script.Services;
using System.Text;
using System.Collections.Specialized;
using System.Web.Script.Serialization;
using EasyPayMobile.Compute;
using Conversion;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace EasyPayMobile.Services
{
    /// <summary>
    /// Summary description for Attendance
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Attendance : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns a fixed string through the normal web method return path, unlike the other
        /// methods, which clear the response and write their own body.
        /// </summary>
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        #region Attendance Mark In and Out

        /// <summary>
        /// Records an in or out punch from parameters that AllStuff.GetParams reads off the
        /// request. When HasSelfie is true, it also stores the Base64 Selfie as a JPEG file, but
        /// only after the record has been created. Unlike AttendanceMarkInOut, it fills the
        /// HasSelfie and Selfie entries of the record. The result is written directly, wrapped in
        /// mycallback(...).
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void AttendanceMarkInOutPost()
        {
            // Two writers are used in this method: this one for the login and marking steps, and
            // logmark for the selfie file steps.
            LogWriter logwrite = new LogWriter("Attendance Mark IN and OUT");

            JavaScriptSerializer js = new JavaScriptSerializer();
            // The parameters arrive as a HybridDictionary, so a key the client did not send reads
            // as null rather than throwing.
            HybridDictionary hshParams = AllStuff.GetParams<HybridDictionary>(HttpContext.Current.Request);

            bool login = false;

            // The session identity is the default. It is replaced only when BeforeLogin triggers
            // an explicit login below, so with BeforeLogin false the punch is written for whoever
            // EasyPay.Users reports for the current session.
            int NewEmployeeID = EasyPay.Users.LoginEmployeeId;
            int NewCompanyID = EasyPay.Users.CompanyID;

            string deviceidnew = "";
            // A blank DeviceID parameter falls back to the DeviceID held in application state,
            // which every request in the application shares.
            if (C.Str(hshParams["DeviceID"]) == "" || C.Str(hshParams["DeviceID"]) == null)
            { deviceidnew = C.Str(HttpContext.Current.Application["DeviceID"]); }
            else
            { deviceidnew = C.Str(hshParams["DeviceID"]); }



            // isPassEncrypt is read only when the key is present, so a client that omits it is
            // treated as sending a plain password.
            bool hasencrypt = false;
            if (hshParams.Contains("isPassEncrypt"))
                hasencrypt = C.Bool(hshParams["isPassEncrypt"]);

            string loginpassword = "";
            if (hasencrypt)
            {
                // hasSpecialsym -" ."added to empty password
                String tmp = C.Str(hshParams["LoginPassword"]).Trim(new char[] { '.' });
                // The encoded password is a dot-separated list of character codes, with leading
                // and trailing dots trimmed first. For example "72.105." trims to "72.105", splits
                // into 72 and 105, and decodes to "Hi".
                string[] passcodearray = tmp.Split(new char[] { '.' });
                StringBuilder title = new StringBuilder();
                for (int i = 0; i < passcodearray.Length; i++)
                    loginpassword += Convert.ToChar(int.Parse(passcodearray[i])).ToString();
            }
            else
                loginpassword = C.Str(hshParams["LoginPassword"]);


            string errmsg = "";
            AttendanceResult markresult = new AttendanceResult();
            // With BeforeLogin true, the caller's LoginName and password are checked against the
            // company given by DBName and CompanyCode. Otherwise login is assumed and the session
            // identity stands.
            if (C.Bool(hshParams["BeforeLogin"]))
            {
                logwrite.LogWrite("inside login");
                HybridDictionary hshloginPars = new HybridDictionary();
                hshloginPars["Type"] = "CheckLogIn";
                hshloginPars["Mode"] = "D";
                hshloginPars["DBName"] = C.Str(hshParams["DBName"]);
                hshloginPars["CompanyCode"] = C.Str(hshParams["CompanyCode"]);
                hshloginPars["HasCompanyID"] = false;
                hshloginPars["LoginName"] = C.Str(hshParams["LoginName"]);
                hshloginPars["LoginPassword"] = loginpassword;
                hshloginPars["ModuleName"] = "ESS";
                hshloginPars["FromMobileApp"] = true;
                hshloginPars["WithSession"] = false;
                hshloginPars["DeviceID"] = deviceidnew;
                // CurrentDatabase is set to DBName before the login model loads, and it stays set
                // for the marking that follows in this request.
                EasyPay.AppManager.CurrentDatabase = C.Str(hshParams["DBName"]);

                EasyPay.Model.IModel model = new EasyPay.Model.M_Login();
                model.Load(hshloginPars);
                if (model.ResultType == Enums.Result.Success)
                {
                    logwrite.LogWrite("login success");
                    login = true;
                    // A successful login yields a DataTable whose first row supplies employee_pid
                    // and company_fid. These replace the session defaults for the record written
                    // below.
                    DataTable dtemployee = (DataTable)model.DataSource;
                    NewEmployeeID = C.Int(dtemployee.Rows[0]["employee_pid"]);
                    NewCompanyID = C.Int(dtemployee.Rows[0]["company_fid"]);
                }
                else
                    errmsg = model.ExceptionMsg;
            }
            else
                login = true;

            // The result starts as a failure, and only a successful Create without DoNotHaveAccess
            // sets IsSuccess true. A failed login sends "Invalid Login Credentials" to the client,
            // while the model's ExceptionMsg goes only to the log.
            markresult.IsSuccess = false;
            markresult.Message = !login ? "Invalid Login Credentials" : "";
            LogWriter logmark = new LogWriter("mark in mark out");
            if (login)
            {
                try
                {
                    HybridDictionary hshInOut = new HybridDictionary();
                    DateTime newdate = DateTime.Now;
                    // PrevMark moves both the attendance date and the punch time back by exactly
                    // one day, keeping the current clock time.
                    bool prevmark = C.Bool(hshParams["PrevMark"]);
                    string inorout = C.Str(hshParams["AttMode"]).ToLower();
                    if (prevmark)
                        newdate = newdate.AddDays(-1);

                    // The punch time is wrapped in single quotes and uses 12-hour form with AM/PM,
                    // such as 09:05:00 PM. AttendanceDate is quoted the same way in
                    // AppManager.DbDateFormat, while the unused side's time below is the unquoted
                    // text null.
                    string intime = "'" + newdate.ToString("yyyy-MM-dd hh:mm:ss tt") + "'";
                    string intime1 = newdate.ToString("ddd dd-MM-yyyy hh:mm:sss");

                    hshInOut["AttendanceDate"] = "'" + newdate.ToString(EasyPay.AppManager.DbDateFormat) + "'";
                    // The X-Forwarded-For value is used as it stands when present, so behind
                    // proxies it can hold several comma-separated addresses. REMOTE_ADDR is used
                    // only when that header is blank.
                    string clientip = C.Str(HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"]);
                    if (C.IsBlank(clientip))
                        clientip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

                    // AttMode is lowercased first, so "In", "IN" and "in" all make an in punch.
                    // Any other value, including a blank one, makes an out punch. The side not
                    // being punched gets the text null for its time and an empty IP.
                    if (inorout == ("In").ToLower())
                    {
                        hshInOut["Type"] = "InRecord";
                        hshInOut["InTime"] = intime;
                        hshInOut["OutTime"] = "null";
                        hshInOut["InIP"] = clientip;
                        hshInOut["OutIP"] = "";
                    }
                    else
                    {
                        hshInOut["Type"] = "OutRecord";
                        hshInOut["OutTime"] = intime;
                        hshInOut["InTime"] = "null";
                        hshInOut["InIP"] = "";
                        hshInOut["OutIP"] = clientip;
                    }

                    // Location, coordinates, accuracy, provider and fetch time are passed on as
                    // the client sent them. FacilityNo, RecordType "MA" and IsFromMobileApp are
                    // fixed for every punch from this method.
                    hshInOut["Location"] = C.Str(hshParams["Location"]);
                    hshInOut["Latitude"] = C.Dbl(hshParams["Latitude"]);
                    hshInOut["Longitude"] = C.Dbl(hshParams["Longitude"]);
                    hshInOut["FacilityNo"] = "0";
                    hshInOut["EmpID"] = NewEmployeeID;
                    hshInOut["RecordType"] = "MA";
                    hshInOut["Mode"] = "D";
                    hshInOut["IsFromMobileApp"] = true;
                    hshInOut["CompanyID"] = NewCompanyID;
                    hshInOut["LocationAccuracy"] = C.Str(hshParams["LocationAccuracy"]);
                    hshInOut["LocationProvider"] = C.Str(hshParams["LocationProvider"]);
                    hshInOut["LocationFetchTime"] = C.Str(hshParams["LocationFetchTime"]);
                    // AppLocationService comes from the session's EnableMAPP_Location setting
                    // rather than from the request.
                    hshInOut["AppLocationService"] = EasyPay.Users.EnableMAPP_Location;
                    hshInOut["DeviceID"] = deviceidnew;
                    hshInOut["CostCenterID"] = C.Int(hshParams["CostCenterID"]);
                    // DoNotHaveAccess starts false and is read back from this same dictionary
                    // after Create, so only a change made during Create can block the punch.
                    hshInOut["DoNotHaveAccess"] = false;
                    hshInOut["Remarks"] = C.Str(hshParams["Remarks"]);
                    hshInOut["HasSelfie"] = C.Bool(hshParams["HasSelfie"]);
                    hshInOut["Selfie"] = "";
                    String newImgName = "";
                    // The file name embeds the employee id, the company id and the current time to
                    // the second. For example, employee 15 in company 2 gives Img_15_2_ followed
                    // by a 14-digit timestamp and .jpg. It uses the current time even when
                    // PrevMark backdates the punch, and two selfies from one employee in the same
                    // second get the same name.
                    if (C.Bool(hshParams["HasSelfie"]))
                    {
                        newImgName = "Img_" + C.Str(NewEmployeeID) + "_" + C.Str(NewCompanyID) + "_" +
                                    C.Date(DateTime.Now).ToString("yyyyMMddHHmmss") + ".jpg";
                        hshInOut["Selfie"] = newImgName;
                    }
                                        

                    logwrite.LogWrite("before mark");

                    // Create receives the dictionary itself. After it returns, this method reads
                    // only ResultType, ExceptionMsg and the DoNotHaveAccess entry.
                    EasyPay.Model.IModel markmodel = new EasyPay.Model.M_AttendanceMarkingDaily();
                    markmodel.Create(hshInOut);
                    if (C.Bool(hshInOut["DoNotHaveAccess"]))
                    {
                        markresult.IsSuccess = false;
                        markresult.Message = "You do not have access to mark in or mark out.";
                    }
                    else
                    {
                        if (markmodel.ResultType == Enums.Result.Success)
                        {
                            // The image is written only after Create succeeds. The record holds
                            // just the file name set above, not the image bytes.
                            if (!C.IsBlank(newImgName))
                            {
                                // AppDomainAppPath is the application's physical root, so the file
                                // lands in view/selfie under it, created on first use.
                                // AttendanceHistory turns this same folder into a URL.
                                string path = System.Web.HttpRuntime.AppDomainAppPath + "view" + Path.DirectorySeparatorChar + "selfie";
                                bool exists = System.IO.Directory.Exists(path);
                                if (!exists)
                                   System.IO.Directory.CreateDirectory(path);
                                logmark.LogWrite("before creating file");
                                newImgName = path + Path.DirectorySeparatorChar + newImgName;
                                // Selfie must be Base64 image data. It is decoded into an Image
                                // and saved again as JPEG, so any format System.Drawing can read
                                // ends up stored as JPEG. Bad Base64 or unreadable bytes throw
                                // into the catch below, which then reports failure although the
                                // record already exists.
                                byte[] imageBytes = Convert.FromBase64String(C.Str( hshParams["Selfie"]));
                                using (Image image = Image.FromStream(new MemoryStream(imageBytes)))
                                {
                                    image.Save(newImgName, ImageFormat.Jpeg);
                                }

                                logmark.LogWrite("after creating file");
                            }
                        }


                        // Success and message follow the model's ResultType, with "Successfully
                        // updated" on success and the model's ExceptionMsg otherwise.
                        markresult.IsSuccess = markmodel.ResultType == Enums.Result.Success ? true : false;
                        markresult.Message = markmodel.ResultType == Enums.Result.Success ? "Successfully updated" : markmodel.ExceptionMsg;
                    }
                    logwrite.LogWrite("after mark");


                }
                catch (Exception exp)
                {
                    // Any exception while building the record, creating it or saving the selfie
                    // becomes a failed result carrying the exception message instead of an error
                    // response.
                    logwrite.LogWrite("mark exception");
                    markresult.IsSuccess = false;
                    markresult.Message = exp.Message;
                }
            }
            else
                logwrite.LogWrite("Login failed - Exception : " + errmsg);

            // The content type is application/json, but the body is mycallback(...) around the
            // serialized AttendanceResult, so clients must handle that wrapper.
            String json = "mycallback(" + js.Serialize(markresult) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            // complete the request
            HttpContext.Current.ApplicationInstance.CompleteRequest();

        }

        /// <summary>
        /// Follows the same login and marking flow as AttendanceMarkInOutPost, but all parameters
        /// arrive as one JSON string in markData. No selfie is handled here: the record never gets
        /// HasSelfie or Selfie entries. Invalid JSON makes Deserialize throw before any response
        /// body is written.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void AttendanceMarkInOut(string markData)
        {
            LogWriter logwrite = new LogWriter("Attendance Mark IN and OUT");

            JavaScriptSerializer js = new JavaScriptSerializer();
            // The keys match the request parameters of AttendanceMarkInOutPost, such as
            // BeforeLogin, AttMode, PrevMark, Location, Latitude, Longitude, Remarks and
            // CostCenterID.
            HybridDictionary hshParams = js.Deserialize<HybridDictionary>(markData);

            bool login = false;

            int NewEmployeeID = EasyPay.Users.LoginEmployeeId;
            int NewCompanyID = EasyPay.Users.CompanyID;

            string deviceidnew = "";
            // The DeviceID fallback and password decoding behave exactly as in
            // AttendanceMarkInOutPost: a blank DeviceID uses application state, and isPassEncrypt
            // true means dot-separated character codes.
            if (C.Str(hshParams["DeviceID"]) == "" || C.Str(hshParams["DeviceID"]) == null)
            { deviceidnew = C.Str(HttpContext.Current.Application["DeviceID"]); }
            else
            { deviceidnew = C.Str(hshParams["DeviceID"]); }



            bool hasencrypt = false;
            if (hshParams.Contains("isPassEncrypt"))
                hasencrypt = C.Bool(hshParams["isPassEncrypt"]);

            string loginpassword = "";
            if (hasencrypt)
            {
                String tmp = C.Str(hshParams["LoginPassword"]).Trim(new char[] { '.' });
                string[] passcodearray = tmp.Split(new char[] { '.' });
                StringBuilder title = new StringBuilder();
                for (int i = 0; i < passcodearray.Length; i++)
                    loginpassword += Convert.ToChar(int.Parse(passcodearray[i])).ToString();
            }
            else
                loginpassword = C.Str(hshParams["LoginPassword"]);


            string errmsg = "";
            AttendanceResult markresult = new AttendanceResult();
            // The login mirrors AttendanceMarkInOutPost, including switching CurrentDatabase to
            // DBName before M_Login loads. Success replaces the session employee and company with
            // the first row of the login table.
            if (C.Bool(hshParams["BeforeLogin"]))
            {
                logwrite.LogWrite("inside login");
                HybridDictionary hshloginPars = new HybridDictionary();
                hshloginPars["Type"] = "CheckLogIn";
                hshloginPars["Mode"] = "D";
                hshloginPars["DBName"] = C.Str(hshParams["DBName"]);
                hshloginPars["CompanyCode"] = C.Str(hshParams["CompanyCode"]);
                hshloginPars["HasCompanyID"] = false;
                hshloginPars["LoginName"] = C.Str(hshParams["LoginName"]);
                hshloginPars["LoginPassword"] = loginpassword;
                hshloginPars["ModuleName"] = "ESS";
                hshloginPars["FromMobileApp"] = true;
                hshloginPars["WithSession"] = false;
                hshloginPars["DeviceID"] = deviceidnew;
                EasyPay.AppManager.CurrentDatabase = C.Str(hshParams["DBName"]);

                EasyPay.Model.IModel model = new EasyPay.Model.M_Login();
                model.Load(hshloginPars);
                if (model.ResultType == Enums.Result.Success)
                {
                    logwrite.LogWrite("login success");
                    login = true;
                    DataTable dtemployee = (DataTable)model.DataSource;
                    NewEmployeeID = C.Int(dtemployee.Rows[0]["employee_pid"]);
                    NewCompanyID = C.Int(dtemployee.Rows[0]["company_fid"]);
                }
                else
                    errmsg = model.ExceptionMsg;
            }
            else
                login = true;

            markresult.IsSuccess = false;
            // As in the selfie variant, a failed login shows the client only "Invalid Login
            // Credentials", and the model's message is logged.
            markresult.Message = !login ? "Invalid Login Credentials" : "";
            if (login)
            {
                try
                {
                    HybridDictionary hshInOut = new HybridDictionary();
                    DateTime newdate = DateTime.Now;
                    bool prevmark = C.Bool(hshParams["PrevMark"]);
                    string inorout = C.Str(hshParams["AttMode"]).ToLower();
                    if (prevmark)
                        newdate = newdate.AddDays(-1);

                    // Time and date literals are built exactly as in AttendanceMarkInOutPost, so a
                    // PrevMark punch moves both back one day and keeps the 12-hour quoted form.
                    string intime = "'" + newdate.ToString("yyyy-MM-dd hh:mm:ss tt") + "'";
                    string intime1 = newdate.ToString("ddd dd-MM-yyyy hh:mm:sss");

                    hshInOut["AttendanceDate"] = "'" + newdate.ToString(EasyPay.AppManager.DbDateFormat) + "'";
                    string clientip = C.Str(HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"]);
                    if (C.IsBlank(clientip))
                        clientip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

                    if (inorout == ("In").ToLower())
                    {
                        hshInOut["Type"] = "InRecord";
                        hshInOut["InTime"] = intime;
                        hshInOut["OutTime"] = "null";
                        hshInOut["InIP"] = clientip;
                        hshInOut["OutIP"] = "";
                    }
                    else
                    {
                        hshInOut["Type"] = "OutRecord";
                        hshInOut["OutTime"] = intime;
                        hshInOut["InTime"] = "null";
                        hshInOut["InIP"] = "";
                        hshInOut["OutIP"] = clientip;
                    }

                    hshInOut["Location"] = C.Str(hshParams["Location"]);
                    hshInOut["Latitude"] = C.Dbl(hshParams["Latitude"]);
                    hshInOut["Longitude"] = C.Dbl(hshParams["Longitude"]);
                    hshInOut["FacilityNo"] = "0";
                    hshInOut["EmpID"] = NewEmployeeID;
                    hshInOut["RecordType"] = "MA";
                    hshInOut["Mode"] = "D";
                    hshInOut["IsFromMobileApp"] = true;
                    hshInOut["CompanyID"] = NewCompanyID;
                    hshInOut["LocationAccuracy"] = C.Str(hshParams["LocationAccuracy"]);
                    hshInOut["LocationProvider"] = C.Str(hshParams["LocationProvider"]);
                    hshInOut["LocationFetchTime"] = C.Str(hshParams["LocationFetchTime"]);
                    hshInOut["AppLocationService"] = EasyPay.Users.EnableMAPP_Location;
                    hshInOut["DeviceID"] = deviceidnew;
                    hshInOut["CostCenterID"] = C.Int(hshParams["CostCenterID"]);
                    // The record stops at Remarks. Without the selfie entries, the model reads
                    // HasSelfie and Selfie as absent keys.
                    hshInOut["DoNotHaveAccess"] = false;
                    hshInOut["Remarks"] = C.Str(hshParams["Remarks"]);

                    logwrite.LogWrite("before mark");

                    EasyPay.Model.IModel markmodel = new EasyPay.Model.M_AttendanceMarkingDaily();
                    markmodel.Create(hshInOut);
                    // An access refusal signalled through DoNotHaveAccess takes priority over the
                    // model's ResultType.
                    if (C.Bool(hshInOut["DoNotHaveAccess"]))
                    {
                        markresult.IsSuccess = false;
                        markresult.Message = "You do not have access to mark in or mark out.";
                    }
                    else
                    {
                        markresult.IsSuccess = markmodel.ResultType == Enums.Result.Success ? true : false;
                        markresult.Message = markmodel.ResultType == Enums.Result.Success ? "Successfully updated" : markmodel.ExceptionMsg;
                    }
                    logwrite.LogWrite("after mark");


                }
                catch (Exception exp)
                {
                    logwrite.LogWrite("mark exception");
                    markresult.IsSuccess = false;
                    markresult.Message = exp.Message;
                }
            }
            else
                logwrite.LogWrite("Login failed - Exception : " + errmsg);

            // The output uses the same mycallback(...) wrapper and manual response writing as
            // AttendanceMarkInOutPost.
            String json = "mycallback(" + js.Serialize(markresult) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            // complete the request
            HttpContext.Current.ApplicationInstance.CompleteRequest();

        }

        /// <summary>
        /// Lists the cost centers for an employee after an explicit login. Unlike the marking
        /// methods, it always logs in and never falls back to the session identity. The body is
        /// plain JSON {"CostList":[...]} with no mycallback wrapper. Any exception is swallowed, so
        /// the client then gets whatever entries were collected, possibly an empty list.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void GetCostCenterData(string CenterData)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary hshParams = js.Deserialize<HybridDictionary>(CenterData);
            List<CostCenter> center = new List<CostCenter>();
            // centerOject is replaced with a new instance for each row, so every list entry is a
            // distinct object.
            CostCenter centerOject = new CostCenter();

            string attList = "";

            try
            {
                HybridDictionary hshPars = new HybridDictionary();
                string err = "";
                string connection = "";
                bool login = false;
                int employeeId = 0;
                int companyid = 0;

                // In multi-database mode CurrentDatabase is set here. It is set again to DBName,
                // unconditionally, just before the login below.
                if (EasyPay.AppManager.MultiDatabase)
                    EasyPay.AppManager.CurrentDatabase = C.Str(hshParams["DBName"]);

                // The connection string is looked up from DBName directly, separately from the
                // CurrentDatabase setting.
                connection = EasyPay.AppManager.ConnectionStringOf(C.Str(hshParams["DBName"]));

                bool hasencrypt = false;
                if (hshParams.Contains("isPassEncrypt"))
                    hasencrypt = C.Bool(hshParams["isPassEncrypt"]);

                string loginpassword = "";
                if (hasencrypt)
                {

                    String tmp = C.Str(hshParams["LoginPassword"]).Trim(new char[] { '.' });
                    string[] passcodearray = tmp.Split(new char[] { '.' });
                    StringBuilder title = new StringBuilder();
                    for (int i = 0; i < passcodearray.Length; i++)
                        loginpassword += Convert.ToChar(int.Parse(passcodearray[i])).ToString();
                }
                else
                    loginpassword = C.Str(hshParams["LoginPassword"]);


                // The login parameters match the marking methods, except that no DeviceID is
                // passed to M_Login.
                HybridDictionary hshloginPars = new HybridDictionary();
                hshloginPars["Type"] = "CheckLogIn";
                hshloginPars["Mode"] = "D";
                hshloginPars["DBName"] = C.Str(hshParams["DBName"]);
                hshloginPars["CompanyCode"] = C.Str(hshParams["CompanyCode"]);
                hshloginPars["HasCompanyID"] = false;
                hshloginPars["LoginName"] = C.Str(hshParams["LoginName"]);
                hshloginPars["LoginPassword"] = loginpassword;
                hshloginPars["ModuleName"] = "ESS";
                hshloginPars["FromMobileApp"] = true;
                hshloginPars["WithSession"] = false;
                EasyPay.AppManager.CurrentDatabase = C.Str(hshParams["DBName"]);

                EasyPay.Model.IModel model = new EasyPay.Model.M_Login();
                model.Load(hshloginPars);
                // A failed login does not capture ExceptionMsg. The response instead carries one
                // placeholder entry, built in the else branch below.
                if (model.ResultType == Enums.Result.Success)
                {
                    login = true;
                    DataTable dtemployee = (DataTable)model.DataSource;
                    employeeId = C.Int(dtemployee.Rows[0]["employee_pid"]);
                    companyid = C.Int(dtemployee.Rows[0]["company_fid"]);
                }

                if (login)
                {

                    AttendanceResult markresult = new AttendanceResult();
                    markresult.IsSuccess = false;
                    markresult.Message = !login ? "Invalid Login Credentials" : "";
                    // No Sql text is passed. The request is described to SelectObject only by
                    // Type, SubType, Mode, EmployeeID and CompanyID.
                    hshPars["SubType"] = "GetCostCenters";
                    hshPars["Type"] = "AttendanceHistory";
                    hshPars["Mode"] = "D";
                    hshPars["EmployeeID"] = employeeId;
                    hshPars["CompanyID"] = companyid;

                    string errorMsg = "";
                    DAL.MSDataTier dal = new DAL.MSDataTier(connection);
                    EasyPay.Model.DAO.IDao attendanceDao = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();
                    // If SelectObject returns null, dt.Rows throws, and the empty catch turns that
                    // into an empty or partial CostList.
                    DataTable dt = (DataTable)attendanceDao.SelectObject(hshPars, out errorMsg);

                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        centerOject = new CostCenter();
                        // Only costcenter_pid and costcentername are read from each row.
                        centerOject.CostCenterID = C.Int(dt.Rows[j]["costcenter_pid"]);
                        centerOject.CostCenterName = C.Str(dt.Rows[j]["costcentername"]);
                        center.Add(centerOject);
                    }
                }
                else
                {
                    // A failed login gives the client a single entry with id 1 and name "Login
                    // fail" rather than an error flag, so callers have to recognise that name.
                    centerOject = new CostCenter();
                    centerOject.CostCenterID = 1;
                    centerOject.CostCenterName = "Login fail";
                    center.Add(centerOject);
                }

            }
            catch (Exception e) { }

            // Each item serializes with the keys CostCenterID and CostCenterName inside the
            // CostList array.
            attList = "{\"CostList\":" + js.Serialize(center) + "}";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(attList);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        #endregion Attendance Mark In and Out

    
       /// <summary>
       /// Returns one day's punches for the session's employee and company. App marks come from
       /// tbl_attendancetimerecord and device logs from tbl_ta_timelog. It does no login of its
       /// own, so it depends on EasyPay.Users being set for the session. Before querying, it makes
       /// sure the remarks and selfie columns exist. The output is
       /// mycallback({"INOUT":[...],"Hardware":[...]}).
       /// </summary>
       [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void AttendanceHistory(string attDate)
        {
            LogWriter logwrite = new LogWriter("attendance history");



            JavaScriptSerializer js = new JavaScriptSerializer();
            string attList = "";
            string err = "";

            HybridDictionary hshPars = new HybridDictionary();
            // A blank, null or literal "null" date means today in yyyy-MM-dd form. Single quotes
            // are then doubled because attDate is placed inside quoted literals in the SQL text
            // below.
            if (attDate == "" || attDate == null || attDate == "null")
                attDate = DateTime.Now.ToString("yyyy-MM-dd");
            attDate = attDate.Replace("'", "''");

            string connection = "";

            // The connection string is taken for the session's CurrentDatabase, and the server and
            // database names are written to the log.
            connection = EasyPay.AppManager.ConnectionStringOf(EasyPay.AppManager.CurrentDatabase); ;
            logwrite.LogWrite("sonnection:server=" + EasyPay.AppManager.ServerName + ";database=" + EasyPay.AppManager.CurrentDatabase);

            DAL.MSDataTier dal = new DAL.MSDataTier(connection);
            EasyPay.Model.DAO.IDao attendanceDao = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();



            try
            {
                // This schema step runs on every call. Each script adds its column to
                // tbl_attendancetimerecord only when sys.columns shows it missing, so a second run
                // changes nothing.
                attList = @"IF not EXISTS(SELECT 1 FROM sys.columns 
                                  WHERE Name = N'app_mark_inout_remarks'
                                  AND Object_ID = Object_ID(N'tbl_attendancetimerecord'))
                        BEGIN
                            alter table tbl_attendancetimerecord
                            add app_mark_inout_remarks varchar(300)
                        END; ";

                hshPars["Sql"] = attList;
                hshPars["Type"] = "AttendanceHistory";
                hshPars["Mode"] = "D";

                // The first script goes through InsertData with Type AttendanceHistory. Neither
                // resultCount nor err is checked.
                int resultCount = attendanceDao.InsertData(hshPars, out err);



                // The second script adds the selfie column. The history query below reads its
                // value back and treats it as the stored file name.
                attList = @"IF not EXISTS(SELECT 1 FROM sys.columns 
                                  WHERE Name = N'selfie'
                                  AND Object_ID = Object_ID(N'tbl_attendancetimerecord'))
                        BEGIN
                            alter table tbl_attendancetimerecord
                            add selfie image
                        END; ";

                //Executing the script
                hshPars["Sql"] = attList;
                hshPars["Type"] = "BonusDetailSave";
                hshPars["Mode"] = "D";
                // Any failure of either script is swallowed so the history query still runs. If a
                // column is still missing, that query fails instead and INOUT comes back empty.
                resultCount = attendanceDao.InsertData(hshPars, out err);


            }
            catch
            {

            }
            
            // Each timerecord row is viewed twice: the first branch prefers intime as an IN Punch,
            // and the second prefers outtime as an OUT Punch. A row with intime 09:00 and outtime
            // 18:00 therefore yields two rows, IN at 09:00 and OUT at 18:00. A row with only one
            // time yields identical rows from both branches, which UNION merges into one. A blank
            // location falls back to the IP of the chosen side.
            attList = @" select employeecode,attendancetimerecord_pid, attendance_date, (case when isnull(intime, '') = '' then outtime else intime end) as att_time,
                        (case when isnull(intime, '') = '' then 'OUT Punch' else 'IN Punch' end) as att_type,
                        (case when isnull(location,'')= '' then (case when isnull(intime, '') = '' then outip else inip end) else location end) location_ip,
                        app_mark_inout_remarks, selfie
                        from tbl_attendancetimerecord
                        inner join tbl_employee on employee_pid = employee_fid
                        where attendance_date = '" + attDate + @"' 
                        and employee_fid = " + EasyPay.Users.LoginEmployeeId + @" 
                        and tbl_attendancetimerecord.company_fid = " + EasyPay.Users.CompanyID + @"
                        UNION 
                    select employeecode,attendancetimerecord_pid, attendance_date, (case when isnull(outtime, '') = '' then intime else outtime end) as att_time,
                        (case when isnull(outtime, '') = '' then 'IN Punch' else 'OUT Punch' end) as att_type,
                        (case when isnull(location,'')= '' then (case when isnull(outtime, '') = '' then inip else outip end) else location end) location_ip,
                        app_mark_inout_remarks, selfie
                        from tbl_attendancetimerecord
                        inner join tbl_employee on employee_pid = employee_fid
                        where attendance_date = '" + attDate + @"' 
                        and employee_fid = " + EasyPay.Users.LoginEmployeeId + @" 
                        and tbl_attendancetimerecord.company_fid = " + EasyPay.Users.CompanyID + @"
  
                        order by attendancetimerecord_pid desc; ";

            // The reused dictionary gets Type reset from BonusDetailSave to AttendanceHistory, and
            // this query replaces the schema script in Sql.
            hshPars["SubType"] = "";
            hshPars["Sql"] = attList;
            hshPars["Type"] = "AttendanceHistory";
            hshPars["Mode"] = "D";

            logwrite.LogWrite("before select query" + attList);

            // A null table leaves INOUT empty; err goes only to the log.
            DataTable dt = (DataTable)attendanceDao.SelectObject(hshPars, out err);

            logwrite.LogWrite("after select query Error:" + err);
            List<AttendanceHistroy> attData = new List<AttendanceHistroy>();
            {
                logwrite.LogWrite("after creating folder");
                if (dt != null)
                {
                    string newImg = "";
                    AttendanceHistroy attlist = null;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        attlist = new AttendanceHistroy();
                        DataRow dr = dt.Rows[i];
                        // Dates are sent as dd-MM-yyyy and times in 12-hour hh:mm tt form, for
                        // example 06:30 PM.
                        attlist.AttID = C.Int(dr["attendancetimerecord_pid"]);
                        attlist.AttendanceDate = C.Date(dr["attendance_date"]).ToString("dd-MM-yyyy");
                        attlist.AttendanceTime = C.Date(dr["att_time"]).ToString("hh:mm tt");
                        attlist.AttendanceType = C.Str(dr["att_type"]);
                        attlist.Location = C.Str(dr["location_ip"]);

                        logwrite.LogWrite("Domain path:" + System.Web.HttpRuntime.AppDomainAppPath);
                        // MapPath("~") gives the application's physical root. Its last folder name
                        // becomes the path segment of the selfie URL.
                        String serverName = HttpContext.Current.Server.MapPath("~");
                        logwrite.LogWrite("Server path:" + serverName);

                        newImg = "";

                        if(!C.IsBlank( dr["selfie"]))
                        {
                            newImg = Context.Request.Url.Scheme + "://" + Context.Request.Url.Host + serverName.Substring(serverName.LastIndexOfAny(new[] { '\\', '/' })).Replace('\\','/') +  "/view/selfie/" + C.Str( dr["selfie"]);
                        }
                        // ShowSelfie is always true for app marks, with Selfie left empty when no
                        // name is stored. ShowRemarks turns false only when the remarks column is
                        // blank.
                        attlist.ShowRemarks = true;
                        attlist.Selfie = newImg;
                        attlist.ShowSelfie = true;
                        if (C.IsBlank(dr["app_mark_inout_remarks"]))
                            attlist.ShowRemarks = false;
                        attlist.Remarks = C.Str( dr["app_mark_inout_remarks"]);

                        attData.Add(attlist);
                    }
                }
            }

            #region Get hardware attendance

            // Device punches for the whole of attDate are taken from tbl_ta_timelog, using logtime
            // between 00:00:00 and 23:59:59, for the session's employee and company.
            attList = @" select * from tbl_ta_timelog
                        where logtime between '" + attDate + " 00:00:00.000' and '" + attDate + @" 23:59:59.000'
                        and employee_fid = " + EasyPay.Users.LoginEmployeeId + @" 
                        and company_fid = " + EasyPay.Users.CompanyID + @"  ";

            // A new dictionary is used so that no key from the earlier query carries over into
            // this one.
            hshPars = new HybridDictionary();
            hshPars["Sql"] = attList;
            hshPars["Type"] = "AttendanceHistory";
            hshPars["Mode"] = "D";
            dt = null;
            err = "";

            DataTable dt2 = (DataTable)attendanceDao.SelectObject(hshPars, out err);
            List<AttendanceHistroy> attHardware = new List<AttendanceHistroy>();

            if (dt2 != null)
            {
                AttendanceHistroy attlist = null;
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    attlist = new AttendanceHistroy();
                    DataRow dr = dt2.Rows[i];
                    attlist.AttID = C.Int(dr["timelog_pid"]);
                    attlist.AttendanceDate = C.Date(dr["logtime"]).ToString("dd-MM-yyyy");
                    attlist.AttendanceTime = C.Date(dr["logtime"]).ToString("hh:mm tt");
                    // Direction is assigned by position alone. Rows 0, 2 and 4 are IN Punch and
                    // rows 1, 3 and 5 are OUT Punch, in the order the query returns them.
                    if (i % 2 == 0)
                        attlist.AttendanceType = "IN Punch";
                    else
                        attlist.AttendanceType = "OUT Punch";
                    // Location shows logIP after the prefix "Log IP Address ", or stays empty when
                    // logIP is blank.
                    if (C.IsBlank(dr["logIP"]))
                        attlist.Location = "";
                    else
                        attlist.Location = "Log IP Address " + C.Str(dr["logIP"]);

                    attHardware.Add(attlist);
                }
            }

            #endregion Get hardware attendance 
            logwrite.LogWrite("history service ends");
            // Both lists go into one object inside mycallback(...): INOUT for app marks and
            // Hardware for device logs.
            attList = "mycallback({\"INOUT\":" + js.Serialize(attData) + ",\"Hardware\":" + js.Serialize(attHardware) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            // Content-Length is the byte count of the final text in the response encoding, so
            // multi-byte characters are counted correctly. The text must not change after this
            // header is set.
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(attList).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(attList);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Counts, per branch, the distinct employees of the session company who have a
        /// tbl_attendance entry starting on attDate or a tbl_ta_timelog entry on that day. The
        /// output is mycallback({"BranchWiseDetails":[...]}), giving each branch's count, name and
        /// id.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void GetBranchwiseDetails(string attDate)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            string query = "";
            // Only an empty string defaults to today. A null date stays null and concatenates as
            // an empty literal in the query. AttendanceHistory, by contrast, also maps null and
            // "null" to today.
            if (attDate == "")
                attDate = DateTime.Now.ToString("yyyy-MM-dd");
            if (attDate != null)
                attDate = attDate.Replace("'", "''");

            HybridDictionary hshPars = new HybridDictionary();
            // UNION ALL keeps every record, but count(distinct employee_fid) per branch and date
            // means an employee with several records that day counts once. Branches with nobody
            // present do not appear at all, because groups come only from attendance rows.
            query = @" select  employeeCount,B.branchname,B.branch_pid from ( select count(distinct(A.employee_fid)) as employeeCount,branch_fid from tbl_employee E
                inner join (
                select employee_fid, CONVERT(date, attendance_date_from, 101) as attendance_date from tbl_attendance
                UNION ALL
                select employee_fid, CONVERT(date, logtime, 101) as attendance_date from tbl_ta_timelog
                ) A on E.employee_pid=A.employee_fid
                where E.company_fid = " + EasyPay.Users.CompanyID + @"
                group by E.branch_fid,A.attendance_date having A.attendance_date = '" + attDate + @"')as E
                inner join tbl_branch B on E.branch_fid=B.branch_pid";

            hshPars["Sql"] = query;
            hshPars["Type"] = "AttendanceHistory";
            hshPars["Mode"] = "D";

            string errormsg = "";
            EasyPay.Model.DAO.IDao attendanceDao = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();
            // A null table gives an empty list, and errormsg is not passed to the client.
            DataTable dt = (DataTable)attendanceDao.SelectObject(hshPars, out errormsg);

            List<EmployeeCountDetails> detailsList = new List<EmployeeCountDetails>();
            if (dt != null)
            {
                EmployeeCountDetails employeeCount = null;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    employeeCount = new EmployeeCountDetails();
                    DataRow dr = dt.Rows[i];
                    // EmployeeCount is sent as the text of the row value, while Id is numeric.
                    employeeCount.EmployeeCount = dr["employeeCount"].ToString();
                    employeeCount.Name = dr["branchname"].ToString();
                    employeeCount.Id = C.Int(dr["branch_pid"].ToString());
                    detailsList.Add(employeeCount);
                }
            }

            String json = "mycallback({\"BranchWiseDetails\":" + js.Serialize(detailsList) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(json).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Uses the same counting as GetBranchwiseDetails, grouped by department_fid and named from
        /// tbl_department. The output key is DepartmentWiseDetails.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void GetDepartmentwiseDetails(string attDate)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            string query = "";
            if (attDate == "")
                attDate = DateTime.Now.ToString("yyyy-MM-dd");
            if (attDate != null)
                attDate = attDate.Replace("'", "''");

            HybridDictionary hshPars = new HybridDictionary();
            // Only the grouping column and the joined name table differ from the branch query. The
            // same HAVING filter on attDate limits groups to that day.
            query = @"select  employeeCount, D.departmentname,D.department_pid from ( select count(distinct(A.employee_fid)) as employeeCount,department_fid from tbl_employee E
                inner join (
                select employee_fid, CONVERT(date, attendance_date_from, 101) as attendance_date from tbl_attendance
                UNION ALL
                select employee_fid, CONVERT(date, logtime, 101) as attendance_date from tbl_ta_timelog
                ) A on E.employee_pid=A.employee_fid
                where E.company_fid = " + EasyPay.Users.CompanyID + @"
                group by E.department_fid,A.attendance_date having A.attendance_date = '" + attDate + @"')as E
                inner join tbl_department D on E.department_fid=D.department_pid";

            hshPars["Sql"] = query;
            hshPars["Type"] = "AttendanceHistory";
            hshPars["Mode"] = "D";

            string errormsg = "";
            EasyPay.Model.DAO.IDao attendanceDao = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();
            DataTable dt = (DataTable)attendanceDao.SelectObject(hshPars, out errormsg);

            List<EmployeeCountDetails> detailsList = new List<EmployeeCountDetails>();
            if (dt != null)
            {
                EmployeeCountDetails employeeCount = null;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    employeeCount = new EmployeeCountDetails();
                    DataRow dr = dt.Rows[i];
                    employeeCount.EmployeeCount = dr["employeeCount"].ToString();
                    employeeCount.Name = dr["departmentname"].ToString();
                    employeeCount.Id = C.Int(dr["department_pid"].ToString());
                    detailsList.Add(employeeCount);
                }
            }

            String json = "mycallback({\"DepartmentWiseDetails\":" + js.Serialize(detailsList) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(json).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Lists the distinct employees of one department in the session company who have a
        /// tbl_attendance entry starting on attDate or a tbl_ta_timelog entry that day. The output
        /// is mycallback({"data":[...]}), with ID and Name as strings.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void DepartmentwiseEmployeeDetails(string attDate, int DepartmentId)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            string query = "";
            if (attDate == "")
                attDate = DateTime.Now.ToString("yyyy-MM-dd");
            if (attDate != null)
                attDate = attDate.Replace("'", "''");

            HybridDictionary hshPars = new HybridDictionary();
            // The name is fname, mname and lname joined by single spaces, so a blank middle name
            // leaves two spaces. DepartmentId is an int and enters the text as plain digits.
            query = " select distinct(A.employee_fid) as employeeId,E.fname +' '+mname+' '+lname as Name from tbl_employee E"+
            @" inner join (select employee_fid, CONVERT(date, attendance_date_from, 101) as attendance_date from tbl_attendance
            UNION ALL
            select employee_fid, CONVERT(date, logtime, 101) as attendance_date from tbl_ta_timelog) A on E.employee_pid=A.employee_fid
            where E.department_fid = " + DepartmentId + @" and E.company_fid = " + EasyPay.Users.CompanyID + @" and  A.attendance_date = '" + attDate+"'";
            
            hshPars["Sql"] = query;
            hshPars["Type"] = "AttendanceHistory";
            hshPars["Mode"] = "D";

            string errormsg = "";
            EasyPay.Model.DAO.IDao attendanceDao = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();
            DataTable dt = (DataTable)attendanceDao.SelectObject(hshPars, out errormsg);

            List<EmployeeDetails> detailsList = new List<EmployeeDetails>();
            if (dt != null)
            {
                EmployeeDetails employee = null;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    employee = new EmployeeDetails();
                    DataRow dr = dt.Rows[i];
                    // Both values are read with ToString on the row value, so a database NULL
                    // reaches the client as an empty string.
                    employee.ID = dr["employeeId"].ToString();
                    employee.Name = dr["Name"].ToString();
                    detailsList.Add(employee);
                }
            }

            String json = "mycallback({\"data\":" + js.Serialize(detailsList) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(json).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Works the same as DepartmentwiseEmployeeDetails, but filtered on branch_fid = BranchId
        /// instead of the department.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void BranchwiseEmployeeDetails(string attDate, int BranchId)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            string query = "";
            if (attDate == "")
                attDate = DateTime.Now.ToString("yyyy-MM-dd");
            if (attDate != null)
                attDate = attDate.Replace("'", "''");

            HybridDictionary hshPars = new HybridDictionary();
            query = @"select distinct(A.employee_fid) as employeeId,E.fname +' '+mname+' '+lname as Name from tbl_employee E
                inner join (select employee_fid, CONVERT(date, attendance_date_from, 101) as attendance_date from tbl_attendance
                UNION ALL
                select employee_fid, CONVERT(date, logtime, 101) as attendance_date from tbl_ta_timelog) A on E.employee_pid=A.employee_fid
                where E.branch_fid = " + BranchId + @" and E.company_fid = " + EasyPay.Users.CompanyID + @" and  A.attendance_date = '" + attDate+"'";

            hshPars["Sql"] = query;
            hshPars["Type"] = "AttendanceHistory";
            hshPars["Mode"] = "D";

            string errormsg = "";
            EasyPay.Model.DAO.IDao attendanceDao = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();
            DataTable dt = (DataTable)attendanceDao.SelectObject(hshPars, out errormsg);

            List<EmployeeDetails> detailsList = new List<EmployeeDetails>();
            if (dt != null)
            {
                EmployeeDetails employee = null;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    employee = new EmployeeDetails();
                    DataRow dr = dt.Rows[i];
                    employee.ID = dr["employeeId"].ToString();
                    employee.Name = dr["Name"].ToString();
                    detailsList.Add(employee);
                }
            }

            String json = "mycallback({\"data\":" + js.Serialize(detailsList) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(json).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Returns recorded GPS tracking sessions, with their points, for a range of days ending at
        /// TrackDate. It needs an explicit login through CheckLogin, which authenticates only when
        /// BeforeLogin is true; a request without it gets success false and an empty message. The
        /// output is plain JSON of TrackingResult, not wrapped in mycallback.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void AttendanceTrackingHistory()
        {
            TrackingResult<TrackingHistory> response = new TrackingResult<TrackingHistory>();
            List<TrackingHistory> histories = new List<TrackingHistory>();
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary hshParams = AllStuff.GetParams<HybridDictionary>(HttpContext.Current.Request);
            // WithSession false is forced before CheckLogin, and the login result is then read as
            // a DataTable.
            hshParams["WithSession"] = false;
            object dta = null;
            string msg = "";

            int NewEmployeeID = EasyPay.Users.LoginEmployeeId;
            int NewCompanyID = EasyPay.Users.CompanyID;

            if (CheckLogin(hshParams, out dta, out msg))
            {
                DataTable dtemployee = (DataTable)dta;
                NewEmployeeID = C.Int(dtemployee.Rows[0]["employee_pid"]);
                NewCompanyID = C.Int(dtemployee.Rows[0]["company_fid"]);
                // NoOfDays widens the range backwards. TrackDate day 10 with NoOfDays 3 covers
                // days 7 to 10 inclusive, while zero or a negative value keeps just TrackDate.
                int nodays = C.Int(hshParams["NoOfDays"]);
                DateTime trackdate = C.Date(hshParams["TrackDate"]);
                if (nodays > 0)
                    trackdate = trackdate.AddDays(-nodays);

                // The query returns two result sets. The first holds the employee's sessions in
                // range, ordered by trackdate. The second holds the company's tracking details for
                // every session in tbl_tracking, ordered by tracktime. The second set is not
                // narrowed to this employee in SQL; matching to sessions happens per row below.
                string query = @" select * from tbl_tracking where 
                            trackdate between '" + C.Date(trackdate).ToString("yyyy-MM-dd") + @"' and '" + C.Date(hshParams["TrackDate"]).ToString("yyyy-MM-dd") + @"'
                            and employee_fid = " + NewEmployeeID + @" 
                            and company_fid = " + NewCompanyID + @"
                            order by trackdate;

                            select * from tbl_trackingdetails where 
                            tracking_fid in (select tracking_pid from tbl_tracking)
                            and company_fid = " + NewCompanyID + @" order by tracktime; ";

                HybridDictionary hshPars = new HybridDictionary();
                hshPars["Sql"] = query;
                hshPars["Type"] = "AttendanceTrackingHistory";
                hshPars["Mode"] = "D";
                LogWriter logwrite = new LogWriter("Tracking History");
                logwrite.LogWrite("Tracking History Query @@" + query + "@@");
                string err = "";

                EasyPay.Model.DAO.IDao attendanceDao = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();
                // SelectDataSet returns both sets in one DataSet. A null DataSet is reported with
                // err as the message.
                DataSet ds = attendanceDao.SelectDataSet(hshPars, out err);

                List<LocationItem> locations = new List<LocationItem>();
                if (ds != null)
                {
                    DataTable dt = ds.Tables[0];
                    DataTable dt2 = ds.Tables[1];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        logwrite.LogWrite("Tracking Data Rows count (" + dt.Rows.Count + ")");
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            TrackingHistory history = new TrackingHistory();
                            history.TrackID = C.Int(dt.Rows[i]["tracking_pid"]);
                            // Start and end are returned in 12-hour form, yyyy-MM-dd hh:mm:ss tt.
                            history.StartTrackTime = C.Date(dt.Rows[i]["starttime"]).ToString("yyyy-MM-dd hh:mm:ss tt");
                            history.EndTrackTime = C.Date(dt.Rows[i]["endtime"]).ToString("yyyy-MM-dd hh:mm:ss tt");

                            // Points for a session are picked from the second table by
                            // tracking_fid. A session with no points is still returned, with
                            // Locations left null.
                            DataRow[] rows = dt2.Select("tracking_fid = " + C.Int(dt.Rows[i]["tracking_pid"]));
                            if (rows != null && rows.Length > 0)
                            {
                                // A new list is created for each session, so sessions never share
                                // a points list. Only Latitude and Longitude are filled on the way
                                // back.
                                locations = new List<LocationItem>();
                                for (int j = 0; j < rows.Length; j++)
                                {
                                    LocationItem item = new LocationItem();
                                    item.Latitude = C.Dbl(rows[j]["tracklatitude"]);
                                    item.Longitude = C.Dbl(rows[j]["tracklongitude"]);
                                    locations.Add(item);
                                }
                                history.Locations = locations;
                            }
                            else {
                                logwrite.LogWrite("No Tracking records found for the date and time.");
                            }
                            histories.Add(history);
                        }
                        // success is true as soon as at least one session exists, even if none has
                        // points.
                        response.success = true;
                        response.data = histories;
                    }
                    else
                    {
                        logwrite.LogWrite("Record not found");
                        response.success = false;
                        response.message = "Record not found";
                    }
                }
                else
                {
                    logwrite.LogWrite("Tracking Data not found or may be query failed, Query error ##" + err + "##");
                    response.success = false;
                    response.message = err;
                }
                logwrite.LogWrite("Tracking History End");
            }
            else
            {
                response.success = false;
                response.message = msg;
            }

            string json = js.Serialize(response);
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Uploads tracking sessions and their points as one SQL batch after an explicit login.
        /// Each session is matched on employee, company and exact start and end time, and each
        /// point on its session plus exact latitude and longitude. Re-sending the same data
        /// therefore updates rows instead of adding duplicates. The output is plain JSON
        /// TrackingResult with success and message.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void UpdateTracking()
        {
            TrackingResult<TrackingHistory> response = new TrackingResult<TrackingHistory>();
            JavaScriptSerializer js = new JavaScriptSerializer();
            // The whole request body is bound to LocationUpdate. Its login fields are copied into
            // a dictionary because CheckLogin reads a HybridDictionary.
            LocationUpdate track = AllStuff.GetParams<LocationUpdate>(HttpContext.Current.Request);
            HybridDictionary hshParams = new HybridDictionary();
            hshParams["BeforeLogin"] = track.BeforeLogin;
            hshParams["isPassEncrypt"] = track.isPassEncrypt;
            hshParams["DBName"] = track.DBName;
            hshParams["Key"] = track.Key;
            hshParams["CompanyCode"] = track.CompanyCode;
            hshParams["LoginName"] = track.LoginName;
            hshParams["LoginPassword"] = track.LoginPassword;
            hshParams["DeviceID"] = track.DeviceID;
            hshParams["WithSession"] = false;
            object dta = null;
            string msg = "";

            int NewEmployeeID = EasyPay.Users.LoginEmployeeId;
            int NewCompanyID = EasyPay.Users.CompanyID;


            // When login fails, the response keeps its defaults, success false and message null,
            // and nothing is written.
            if (CheckLogin(hshParams, out dta, out msg))
            {
                DataTable dtemployee = (DataTable)dta;
                NewEmployeeID = C.Int(dtemployee.Rows[0]["employee_pid"]);
                NewCompanyID = C.Int(dtemployee.Rows[0]["company_fid"]);
                EasyPay.Model.DAO.IDao attendanceDao = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();
                // A non-empty Trackings list is required. An empty list also returns the default
                // failure.
                if (track != null && track.Trackings.Count > 0)
                {
                    StringBuilder queryBuild = new StringBuilder();

                    LogWriter logwrite = new LogWriter("Updating Tracking");
                    logwrite.LogWrite("Tracking Data Rows count (" + track.Trackings.Count + ")");

                    // A single T-SQL variable, @trackid, is declared once and reused for every
                    // session in the batch.
                    queryBuild.Append(@" declare @trackid int ");
                    for (int i = 0; i < track.Trackings.Count; i++)
                    {
                        var hist = track.Trackings[i];
                        var locations = hist.Locations;

                        // Start and end are formatted as 24-hour yyyy-MM-dd HH:mm:ss for the
                        // lookup. isnull turns a missing session into 0.
                        queryBuild.Append(" set @trackid = isnull((select top 1 tracking_pid from tbl_tracking where employee_fid = " + NewEmployeeID + " and company_fid = " + NewCompanyID + " and [starttime] = '" + C.Date(hist.StartTrackTime).ToString("yyyy-MM-dd HH:mm:ss") + "' and [endtime] = '" + C.Date(hist.EndTrackTime).ToString("yyyy-MM-dd HH:mm:ss") + "'), 0) ");
                        queryBuild.Append(@" if @trackid <= 0 ");
                        // A session row is inserted only when the lookup found none, and
                        // @@identity then supplies its id. trackdate is the date part of the start
                        // time.
                        queryBuild.Append(" insert into [tbl_tracking] (company_fid, employee_fid, trackdate, starttime, endtime) values(" + NewCompanyID + "," + NewEmployeeID + ",'" + C.Date(hist.StartTrackTime).ToString("yyyy-MM-dd") + "','" + C.Date(hist.StartTrackTime).ToString("yyyy-MM-dd HH:mm:ss") + "', '" + C.Date(hist.EndTrackTime).ToString("yyyy-MM-dd HH:mm:ss") + "')");
                        queryBuild.Append(@" if @trackid <= 0 set @trackid = (select @@identity)");

                        // A session with an empty Locations list still gets its tbl_tracking row
                        // but adds no detail statements.
                        if (locations.Count > 0)
                        {
                            for (int j = 0; j < locations.Count; j++)
                            {
                                var item = locations[j];
                               
                                // Each point first tries to update the row with the same session
                                // and exact coordinates, refreshing device id, time, address,
                                // speed, provider, flags, bearing, altitude and accuracy. Here
                                // tracktime uses 12-hour hh:mm:ss tt, unlike the 24-hour session
                                // times.
                                queryBuild.Append(" update [tbl_trackingdetails] set deviceid='" + C.StrDBSafe(hshParams["DeviceID"]) + "', tracktime='" + C.Date(item.RecordTime).ToString("yyyy-MM-dd hh:mm:ss tt") + "',trackaddress='"+C.StrDBSafe( item.Address)+ @"',
                                                speed="+item.Speed+", provider='"+ C.StrDBSafe( item.Provider)+ @"', hasSpeed="+ C.Int( item.HasSpeed) +@", 
                                                hasBearing="+C.Int(item.HasBearing)+", hasAltitude="+C.Int(item.HasAltitude)+", hasAccuracy="+C.Int( item.HasAccuracy)+@", 
                                                bearing="+C.Dbl(item.Bearing)+", altitude="+C.Dbl(item.Altitude)+", accuracy="+C.Dbl(item.Accuracy)+@"
                                                where company_fid = " + NewCompanyID + " and tracking_fid = @trackid and tracklatitude=" + item.Latitude + " and tracklongitude=" + item.Longitude + "");

                                // @@rowcount is read right after the update to decide whether to
                                // insert, so no statement may be placed between the two.
                                queryBuild.Append(@" if @@rowcount <= 0 ");

                                queryBuild.Append(@" insert into [tbl_trackingdetails](company_fid,tracking_fid,tracklatitude,tracklongitude,tracktime,trackaddress,
                                                speed, provider, hasSpeed, hasBearing, hasAltitude, hasAccuracy, bearing, altitude, accuracy, deviceid) 
                                        values(" + NewCompanyID + ",@trackid," + item.Latitude + "," + item.Longitude + ", '" + C.Date(item.RecordTime).ToString("yyyy-MM-dd hh:mm:ss tt") + "','" + C.StrDBSafe(item.Address) + @"',
                                        " + item.Speed + ", '" + C.StrDBSafe(item.Provider) + "', " + C.Int(item.HasSpeed) + ", " + C.Int(item.HasBearing) + ", " + C.Int(item.HasAltitude) + ", " + C.Int(item.HasAccuracy) + ", " + C.Dbl(item.Bearing) + ", " + C.Dbl(item.Altitude) + ", " + C.Dbl(item.Accuracy) + ", '"+ C.StrDBSafe(hshParams["DeviceID"])+"')");
                            }
                            // The batch built so far is logged after each session's points, so
                            // successive log entries repeat the earlier sessions.
                            logwrite.LogWrite("Tracking Update Query @@" + queryBuild.ToString() + "@@");
						}
                    }
                    try
                    {
                        // By this point queryBuild always holds at least the declare statement, so
                        // this block runs whenever Trackings is non-empty.
                        if (queryBuild.Length > 0)
                        {
                            HybridDictionary hshPars = new HybridDictionary();
                            hshPars["Sql"] = queryBuild.ToString();
                            hshPars["Type"] = "UpdateTracking";
                            hshPars["Mode"] = "D";

                            string err = "";
                            // The whole batch runs in one UpdateData call. Success depends only on
                            // err coming back as an empty string.
                            attendanceDao.UpdateData(hshPars, out err);
                            if (err == "")
                            {
                                response.success = true;
                                response.message = "Data updated successfully";
                                logwrite.LogWrite("Data updated successfully");
                            }
                            else
                            {
                                response.success = false;
                                response.message = err;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        response.success = false;
                        response.message = e.Message;
                    }
                }
            }

            string json = js.Serialize(response);
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Works out when the app should track the logged-in employee. It merges the company's
        /// configured time slots into continuous windows and lays them onto today or onto matching
        /// days of this month. Settings rows are kept only where UtilityRights marks them
        /// applicable to the employee. The output is plain JSON TrackingResult, whose data holds
        /// one TrackingTimeSlot per date.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void TrackingTimeSlots()
        {
            string msg = "";
            TrackingResult<TrackingTimeSlot> slot = new TrackingResult<TrackingTimeSlot>();
            slot.success = false;
            LogWriter lg = new LogWriter("Tracking");
            DataTable dtEmp = null;
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary hshParams = AllStuff.GetParams<HybridDictionary>(HttpContext.Current.Request);
            // WithSession is true here, and the login result is read as a DataSet with a
            // tbl_employee table. The tracking history and update methods pass false and read a
            // DataTable.
            hshParams["WithSession"] = true;
            EasyPay.Model.DAO.IDao bonusDao = new EasyPay.Model.DAO.MsSql.Bonus();
            EasyPay.Model.DAO.IDao markIn = new EasyPay.Model.DAO.MsSql.AttendanceMarkingDaily();

            List<TrackingTimeSlot> dtl = new List<TrackingTimeSlot>();

            object dta = null;
            string errmsg = "";
            int empid = EasyPay.Users.LoginEmployeeId;
            int cmpid = EasyPay.Users.CompanyID;

            if (CheckLogin(hshParams, out dta, out errmsg))
            {
                DataSet dtsLogin = (DataSet)dta;
                // The employee row is kept in dtEmp because applicability is checked against it
                // below.
                dtEmp = dtsLogin.Tables["tbl_employee"];
                empid = C.Int(dtEmp.Rows[0]["employee_pid"]);
                cmpid = C.Int(dtEmp.Rows[0]["company_fid"]);
                lg.LogWrite("inside login");

                // The first result set holds the company's tracking settings joined to their
                // utility rights. The second holds every time slot defined for the company.
                string query = @" select * from [tbl_trackingsettings] left join tbl_utilityrights on rights_pid = rights_fid 
                                where tbl_trackingsettings.company_fid = " + cmpid + @"
                                select * from [tbl_trackingtimeslot] where company_fid = " + cmpid + " ";

                HybridDictionary hshPars = new HybridDictionary();
                hshPars["Sql"] = query;
                hshPars["Type"] = "TrackingTimeSlot";
                hshPars["Mode"] = "D";
                lg.LogWrite("Tracking TimeSlot Query @@" + query + "@@");
                try
                {
                    string err = "";
                    DataSet ds = (DataSet)markIn.SelectObject(hshPars, out err);

                    DataTable dtTracks = ds.Tables[0];
                    DataTable dtTracks2 = ds.Tables[1];
                    if (dtTracks != null && dtTracks.Rows.Count > 0)
                    {
                        List<TrackTime> times = new List<TrackTime>();
                        // The applicable column is added before CheckApplicability runs. The
                        // RowFilter keeps only rows marked true, so any row CheckApplicability
                        // leaves unset or false is dropped.
                        dtTracks.Columns.Add("applicable", typeof(bool));
                        lg.LogWrite("Tracking TimeSlot count (" + dtTracks.Rows.Count + ")");
                        EasyPay.Core.UtilityRights.CheckApplicability(dtTracks, dtEmp.Rows[0]);
                        dtTracks.DefaultView.RowFilter = "applicable=1";

                        if (dtTracks.DefaultView.Count > 0)
                        {
                            // Only the first applicable settings row supplies the slot ids, as a
                            // comma list. The windows merged from it are then used for every
                            // applicable row.
                            string[] ids = C.Str(dtTracks.DefaultView[0]["trackingtimeslot_fid"]).Split(',');

                            List<DateTime> ls = new List<DateTime>();
                            TrackTime tt = null;
                            DateTime? tmp = null;

                            // Consecutive slots join when one starts exactly where the previous
                            // one ended, with tmp holding the current end. Take slots 09:00-10:00,
                            // 10:00-11:00 and 13:00-14:00. The first opens a window at 09:00 with
                            // tmp 10:00. The second starts at 10:00, so tmp becomes 11:00. The
                            // third starts at 13:00, so 09:00-11:00 is closed and 13:00-14:00 is
                            // opened and, being last, closed. Ids must be listed in time order to
                            // merge.
                            for (int j = 0; j < ids.Length; j++)
                            {
                                // An id that matches no slot row is skipped.
                                var eachRow = dtTracks2.Select("trackingtimeslot_pid = " + C.Int(ids[j]));
                                if (eachRow != null && eachRow.Length > 0)
                                {
                                    ls.Add(C.Date(eachRow[0]["starttime"]));
                                    ls.Add(C.Date(eachRow[0]["endtime"]));
                                    if (j == 0)
                                    {
                                        tt = new TrackTime();
                                        tt.StartTime = C.Date(eachRow[0]["starttime"]);
                                        tmp = C.Date(eachRow[0]["endtime"]);
                                        // A single id forms one complete window at once.
                                        if (ids.Length == (j + 1))
                                        {
                                            tt.EndTime = C.Date(eachRow[0]["endtime"]);
                                            times.Add(tt);
                                        }

                                    }
                                    else
                                    {
                                        DateTime str = C.Date(eachRow[0]["starttime"]);
                                        // A gap after tmp closes the current window at tmp and
                                        // opens a new one at this slot's start.
                                        if (str != tmp)
                                        {
                                            tt.EndTime = C.Date(tmp);
                                            times.Add(tt);
                                            tmp = C.Date(eachRow[0]["endtime"]);
                                            tt = new TrackTime();
                                            tt.StartTime = C.Date(eachRow[0]["starttime"]);
                                            if (ids.Length == (j + 1))
                                            {
                                                tt.EndTime = C.Date(tmp);
                                                times.Add(tt);
                                            }
                                        }
                                        else
                                        {
                                            // For a contiguous slot the window is extended through
                                            // tmp. EndTime is finalised only when the last id
                                            // closes it.
                                            tt.EndTime = C.Date(eachRow[0]["starttime"]);
                                            tmp = C.Date(eachRow[0]["endtime"]);
                                            if (ids.Length == (j + 1))
                                            {
                                                tt.EndTime = C.Date(tmp);
                                                times.Add(tt);
                                            }
                                        }
                                    }
                                }
                            }

                            lg.LogWrite("Record found");
                            List<TrackingHistory> ths = new List<TrackingHistory>();
                            for (int k = 0; k < dtTracks.DefaultView.Count; k++)
                            {

                                TrackingTimeSlot tslot = null;
                                // datefilter "all" applies the windows to today only.
                                if (C.Str(dtTracks.DefaultView[k]["datefilter"]).ToLower() == "all")
                                {
                                    ths = new List<TrackingHistory>();
                                    // dtl is searched by date first, so several applicable rows
                                    // naming the same day replace that day's windows instead of
                                    // adding a second entry.
                                    tslot = dtl.Find(x => C.Date(x.TrackDate).ToString("dd-MM-yyyy") == C.Date(DateTime.Now).ToString("dd-MM-yyyy"));
                                    if (tslot == null)
                                    {
                                        tslot = new TrackingTimeSlot();
                                        tslot.TrackDate = C.Date(DateTime.Now).ToString("yyyy-MM-dd");
                                        for (int l = 0; l < times.Count; l++)
                                        {
                                            TrackingHistory sh = new TrackingHistory();
                                            // Each window becomes a TrackingHistory whose start
                                            // and end are the date as yyyy-MM-dd followed by a
                                            // 12-hour time such as 09:00:00 AM.
                                            sh.StartTrackTime = C.Date(tslot.TrackDate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].StartTime).ToString("hh:mm:ss tt");
                                            sh.EndTrackTime = C.Date(tslot.TrackDate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].EndTime).ToString("hh:mm:ss tt");
                                            ths.Add(sh);
                                        }
                                        tslot.TrackTimeSlot = ths;

                                        dtl.Add(tslot);
                                    }
                                    else
                                    {
                                        for (int l = 0; l < times.Count; l++)
                                        {
                                            TrackingHistory sh = new TrackingHistory();
                                            sh.StartTrackTime = C.Date(tslot.TrackDate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].StartTime).ToString("hh:mm:ss tt");
                                            sh.EndTrackTime = C.Date(tslot.TrackDate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].EndTime).ToString("hh:mm:ss tt");
                                            ths.Add(sh);
                                        }
                                        tslot.TrackTimeSlot = ths;
                                    }

                                }
                                else if (C.Str(dtTracks.DefaultView[k]["datefilter"]).ToLower() == "date")
                                {
                                    // datefilter "date" reads filtereddates as day numbers in the
                                    // current month and year. For example "5,20" gives the 5th and
                                    // the 20th, and blank entries are skipped.
                                    int add = C.Int(C.Date(DateTime.Now).ToString("dd"));
                                    string[] dates = C.Str(dtTracks.DefaultView[k]["filtereddates"]).Split(',');
                                    for (int m = 0; m < dates.Length; m++)
                                    {
                                        if (C.IsBlank(dates[m]))
                                            continue;

                                        ths = new List<TrackingHistory>();
                                        // A day number that does not exist in the current month
                                        // throws here, and the whole call reports the exception
                                        // message.
                                        DateTime tmpdate = new DateTime(C.Int(C.Date(DateTime.Now).ToString("yyyy")), C.Int(C.Date(DateTime.Now).ToString("MM")), C.Int(dates[m]));
                                        tslot = dtl.Find(x => C.Date(x.TrackDate).ToString("dd-MM-yyyy") == C.Date(tmpdate).ToString("dd-MM-yyyy"));
                                        if (tslot == null)
                                        {
                                            tslot = new TrackingTimeSlot();
                                            tslot.TrackDate = C.Date(tmpdate).ToString("yyyy-MM-dd");
                                            for (int l = 0; l < times.Count; l++)
                                            {
                                                TrackingHistory sh = new TrackingHistory();
                                                sh.StartTrackTime = C.Date(tmpdate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].StartTime).ToString("hh:mm:ss tt");
                                                sh.EndTrackTime = C.Date(tmpdate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].EndTime).ToString("hh:mm:ss tt");
                                                ths.Add(sh);
                                            }
                                            tslot.TrackTimeSlot = ths;
                                            dtl.Add(tslot);
                                        }
                                        else
                                        {
                                            for (int l = 0; l < times.Count; l++)
                                            {
                                                TrackingHistory sh = new TrackingHistory();
                                                sh.StartTrackTime = C.Date(tmpdate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].StartTime).ToString("hh:mm:ss tt");
                                                sh.EndTrackTime = C.Date(tmpdate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].EndTime).ToString("hh:mm:ss tt");
                                                ths.Add(sh);
                                            }
                                            tslot.TrackTimeSlot = ths;
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other datefilter treats filtereddates as weekday names.
                                    // Only an entry equal to today's name, trimmed and lowercased,
                                    // yields a slot for today.
                                    string todaysDay = C.Str(C.Date(DateTime.Now).ToString("dddd")).ToLower();
                                    string[] dates = C.Str(dtTracks.DefaultView[k]["filtereddates"]).Split(',');
                                    for (int m = 0; m < dates.Length; m++)
                                    {
                                        if (C.IsBlank(dates[m]) || dates[m].Trim().ToLower() != todaysDay)
                                            continue;

                                        ths = new List<TrackingHistory>();

                                        // Here the existing entry is found by weekday name rather
                                        // than by full date.
                                        tslot = dtl.Find(x => C.Date(x.TrackDate).ToString("dddd").ToLower() == todaysDay.ToLower());
                                        if (tslot == null)
                                        {
                                            tslot = new TrackingTimeSlot();
                                            tslot.TrackDate = C.Date(DateTime.Now).ToString("yyyy-MM-dd");
                                            for (int l = 0; l < times.Count; l++)
                                            {
                                                TrackingHistory sh = new TrackingHistory();
                                                sh.StartTrackTime = C.Date(tslot.TrackDate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].StartTime).ToString("hh:mm:ss tt");
                                                sh.EndTrackTime = C.Date(tslot.TrackDate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].EndTime).ToString("hh:mm:ss tt");
                                                ths.Add(sh);
                                            }
                                            tslot.TrackTimeSlot = ths;
                                            dtl.Add(tslot);
                                        }
                                        else
                                        {
                                            for (int l = 0; l < times.Count; l++)
                                            {
                                                TrackingHistory sh = new TrackingHistory();
                                                sh.StartTrackTime = C.Date(tslot.TrackDate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].StartTime).ToString("hh:mm:ss tt");
                                                sh.EndTrackTime = C.Date(tslot.TrackDate).ToString("yyyy-MM-dd") + " " + C.Date(times[l].EndTime).ToString("hh:mm:ss tt");
                                                ths.Add(sh);
                                            }
                                            tslot.TrackTimeSlot = ths;
                                        }
                                    }
                                }
                            }
                            // success is true whenever applicable settings exist, even if no date
                            // matched and data is empty.
                            slot.success = true;
                            slot.message = "";
                            slot.data = dtl;
                        }
                        else
                        {
                            lg.LogWrite("Tracking Time slot is not available for this emoployee.");
                            slot.success = false;
                            slot.message = "Tracking Time slot is not available for this emoployee.";
                        }
                    }
                    else
                    {
                        lg.LogWrite("No record found.");
                        slot.success = false;
                        slot.message = "No record found.";
                    }
                }
                catch (Exception e)
                {
                    // Any exception becomes the failure message, for example a missing second
                    // result set or an impossible day number.
                    slot.success = false;
                    slot.message = e.Message;
                }
            }
            else
            {
                slot.success = false;
                slot.message = errmsg;
            }

            string json = js.Serialize(slot);
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(json);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        #region Private Method

        /// <summary>
        /// Authenticates only when BeforeLogin is true. It decodes the password like the marking
        /// methods, calls M_Login with module ESS and the caller's WithSession, and on success
        /// returns the model's DataSource. With BeforeLogin false it returns false, with an empty
        /// msg and a null datasource, so its callers never use the session identity.
        /// CurrentDatabase changes only in multi-database mode.
        /// </summary>
        public bool CheckLogin(HybridDictionary hshParams, out object datasource, out string msg)
        {
            LogWriter lg = new LogWriter("Tracking");
            bool login = false;
            datasource = null;
            msg = "";

            string deviceidnew = "";
            // A blank DeviceID falls back to the application-wide DeviceID, as in the marking
            // methods.
            if (C.Str(hshParams["DeviceID"]) == "" || C.Str(hshParams["DeviceID"]) == null)
                deviceidnew = C.Str(HttpContext.Current.Application["DeviceID"]);
            else
                deviceidnew = C.Str(hshParams["DeviceID"]);

            bool hasencrypt = false;
            if (hshParams.Contains("isPassEncrypt"))
                hasencrypt = C.Bool(hshParams["isPassEncrypt"]);

            string loginpassword = "";
            if (hasencrypt)
            {
                // Encrypted passwords use the same dot-separated character codes as the marking
                // methods: "72.105" decodes to "Hi".
                String tmp = C.Str(hshParams["LoginPassword"]).Trim(new char[] { '.' });
                string[] passcodearray = tmp.Split(new char[] { '.' });
                StringBuilder title = new StringBuilder();
                for (int i = 0; i < passcodearray.Length; i++)
                    loginpassword += Convert.ToChar(int.Parse(passcodearray[i])).ToString();
            }
            else
                loginpassword = C.Str(hshParams["LoginPassword"]);


            if (C.Bool(hshParams["BeforeLogin"]))
            {
                lg.LogWrite("inside login");
                HybridDictionary hshloginPars = new HybridDictionary();
                hshloginPars["Type"] = "CheckLogIn";
                hshloginPars["Mode"] = "D";
                hshloginPars["DBName"] = C.Str(hshParams["DBName"]);
                hshloginPars["CompanyCode"] = C.Str(hshParams["CompanyCode"]);
                hshloginPars["HasCompanyID"] = false;
                hshloginPars["LoginName"] = C.Str(hshParams["LoginName"]);
                hshloginPars["LoginPassword"] = loginpassword;
                hshloginPars["ModuleName"] = "ESS";
                hshloginPars["FromMobileApp"] = true;
                // WithSession comes from the caller. TrackingTimeSlots passes true and reads
                // DataSource as a DataSet, while the other callers pass false and read a
                // DataTable.
                hshloginPars["WithSession"] = C.Bool(hshParams["WithSession"]);
                hshloginPars["DeviceID"] = deviceidnew;

                if (EasyPay.AppManager.MultiDatabase)
                    EasyPay.AppManager.CurrentDatabase = C.Str(hshParams["DBName"]);

                EasyPay.Model.IModel model = new EasyPay.Model.M_Login();
                model.Load(hshloginPars);
                if (model.ResultType == Enums.Result.Success)
                {
                    lg.LogWrite("login success");
                    datasource = model.DataSource;
                    login = true;
                }
                else
                {
                    lg.LogWrite("login failed");
                    login = false;
                    msg = model.ExceptionMsg;
                }
            }

            return login;
        }
        #endregion Private Method

        #region Object

        /// <summary>
        /// One entry of GetCostCenterData's CostList. The property names become the JSON keys.
        /// </summary>
        private class CostCenter
        {
            public int CostCenterID { get; set; }
            public string CostCenterName { get; set; }
        }

        /// <summary>
        /// The result of both marking methods, serialized as IsSuccess and Message inside the
        /// mycallback wrapper.
        /// </summary>
        private class AttendanceResult
        {
            public bool IsSuccess { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// One row of the department and branch employee lists. ID holds the employee id as text.
        /// </summary>
        private class EmployeeDetails
        {
            public string ID { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// One row of the branch and department head counts: EmployeeCount as text, and the Name
        /// and numeric Id of the branch or department.
        /// </summary>
        private class EmployeeCountDetails
        {
            public string EmployeeCount { get; set; }
            public string Name { get; set; }
            public int Id { get; set; }
        }


        /// <summary>
        /// One punch in AttendanceHistory output, used for both app marks and device logs. The
        /// remarks, selfie and Show flags are filled only for app marks, so device rows send them
        /// as false or null.
        /// </summary>
        private class AttendanceHistroy
        {
            public int AttID { get; set; }
            public string AttendanceDate { get; set; }
            public string AttendanceTime { get; set; }
            public string AttendanceType { get; set; }
            public string Location { get; set; }

            public bool ShowRemarks { get; set; }
            public string Remarks { get; set; }

             public bool ShowSelfie { get; set; }
            public string Selfie { get; set; }
        }

        /// <summary>
        /// Envelope for the tracking methods. The lower-case property names give the JSON keys
        /// success, message and data, and data stays null unless set.
        /// </summary>
        public class TrackingResult<T>
        {
            public bool success { get; set; }
            public string message { get; set; }
            public List<T> data { get; set; }
        }

        /// <summary>
        /// One date, as yyyy-MM-dd, with the tracking windows that apply on it.
        /// </summary>
        public class TrackingTimeSlot
        {
            public string TrackDate { get; set; }
            public List<TrackingHistory> TrackTimeSlot { get; set; }
        }

        /// <summary>
        /// The request body bound by UpdateTracking: login fields plus the sessions to store.
        /// </summary>
        public class LocationUpdate
        {
            public bool BeforeLogin { get; set; }
            public bool isPassEncrypt { get; set; }
            public string DBName { get; set; }
            public string Key { get; set; }
            public string CompanyCode { get; set; }
            public string LoginName { get; set; }
            public string LoginPassword { get; set; }
            public string DeviceID { get; set; }
            public List<TrackingHistory> Trackings { get; set; }
        }

        /// <summary>
        /// Used three ways: as an uploaded session with Locations, as a returned session with
        /// TrackID, and as one window of a time slot, where only the two time strings are set.
        /// </summary>
        public class TrackingHistory
        {
            public int EmpID { get; set; }
            public int CompID { get; set; }
            public int TrackID { get; set; }
            public string StartTrackTime { get; set; }
            public string EndTrackTime { get; set; }
            public List<LocationItem> Locations { get; set; }
        }

        /// <summary>
        /// One tracked point. UpdateTracking writes these values into tbl_trackingdetails, and
        /// AttendanceTrackingHistory fills only Latitude and Longitude on the way back. RecordTime
        /// is a string that is converted to a time while the SQL is built.
        /// </summary>
        public class LocationItem
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public string Address { get; set; }
            public string RecordTime { get; set; }


            public float Speed { get; set; }
            public string Provider { get; set; }
            public bool HasSpeed { get; set; }
            public bool HasBearing { get; set; }
            public bool HasAltitude { get; set; }
            public bool HasAccuracy { get; set; }
            public float Bearing { get; set; }
            public double Altitude { get; set; }
            public float Accuracy { get; set; }
        }

        /// <summary>
        /// A merged window of contiguous slots. Only its time of day is used when it is laid onto a
        /// date in TrackingTimeSlots.
        /// </summary>
        public class TrackTime
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
        }

        #endregion Object
    }
}
