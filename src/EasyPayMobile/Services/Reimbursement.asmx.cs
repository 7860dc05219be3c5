/*
 * Serves reimbursement claims to a mobile client through ASMX script methods reached by HTTP GET,
 * most of them taking one JSON string and writing a body of the form mycallback(...) themselves. A
 * claim is built in steps that share ASP.NET session state. Loading the salary-head form deletes
 * the DtRemAttach and RemExpDetails tables, SaveDocuments and SaveExpenses append rows to them,
 * and InsertReimbursement passes the claim to M_WF_Reimbursement.Create and then nulls them. The
 * list, expense, attachment and download methods read stored claims, while the authorisation
 * methods accept, reject or cancel claims and documents through M_WF_Reimbursement.Update. Every
 * WithoutSession method except SaveExpensesWithoutSession first checks credentials from its JSON
 * against M_Login and takes the employee, company and user ids from the returned row.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Data;
using EasyPay;
using EasyPay.Model;
using EasyPay.Utils;
namespace EasyPayMobile.Services
{
    /// <summary>
    /// Script service whose GET methods build their responses by hand: the text is written straight
    /// to HttpContext.Current.Response, so a void return carries nothing. Every method except
    /// HelloWorld enables session. The session-held tables DtRemAttach and RemExpDetails depend on
    /// this, including in the WithoutSession methods that read or write them.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Reimbursement : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns a fixed string through the normal ASMX return path, unlike the void methods
        /// below, and it does not enable session.
        /// </summary>
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        /// <summary>
        /// Returns the claim form's lookup data for the session user: reimbursement groups, each
        /// holding its salary heads with their reimbursement years and cost centers, plus a flat
        /// TDS year list. It also deletes DtRemAttach and RemExpDetails from session. Calling it
        /// therefore starts a new claim and discards expenses or documents staged earlier by
        /// SaveExpenses or SaveDocuments.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetSalaryHeadList(string SalaryHeadInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(SalaryHeadInfo.ToString());
            // Request for M_WF_Reimbursement.Load: Type LoadDdl with Mode D, CheckAuth 0 and
            // FromMobileApp true. After Load, the same dictionary is read back for the
            // tblReimYear, tblCostCenter, tblTDS, tblReimGroup and tblEmployee tables, so it
            // serves as both input and output.
            htOut["Mode"] = "D";
            htOut["Type"] = "LoadDdl";
            htOut["CheckAuth"] = 0;
            htOut["FromMobileApp"] = true;
            IModel objReim = new M_WF_Reimbursement();
            objReim.Load(htOut);
            // DataSource holds the salary-head rows. Every group filter and head mapping below
            // works on this table, and its first row also carries the showgroup flag.
            DataTable dtDetails = (DataTable)objReim.DataSource;
            DataTable dtTb = (DataTable)htOut["tblReimYear"];
            DataTable dtTb1 = (DataTable)htOut["tblCostCenter"];
            DataTable dtTb2 = (DataTable)htOut["tblTDS"];
            DataTable dtTb3 = (DataTable)htOut["tblReimGroup"];
            DataTable dtTb4 = (DataTable)htOut["tblEmployee"];
            List<ReimGroup> reimGroup = new List<ReimGroup>();
            ReimGroup objReimGroup = null;
            SalaryHeads objSH = null;
            CostCenter objCC = null;
            List<TDSYear> tdsYear = new List<TDSYear>();
            TDSYear objTdsYear = null;
            bool ShowGroup = false;
            // An empty salary-head table leaves ShowGroup false, which sends the method into the
            // synthetic All group below.
            if (dtDetails.Rows.Count > 0)
            {
                if (Conversion.C.Bool(dtDetails.Rows[0]["showgroup"])) ShowGroup = true;
            }
            // When grouping is off, the loaded group table is replaced by a one-row table with id
            // -99 and name All. The loop then runs once, and because -99 skips the RowFilter
            // assignment, that single group receives every salary head unfiltered.
            if (!ShowGroup)
            {
                DataTable dtTbl = new DataTable();
                dtTbl.Columns.Add("reimbursementgroup_pid", typeof(int));
                dtTbl.Columns.Add("reimbursementgroupname");
                DataRow dr1 = dtTbl.NewRow();
                dr1["reimbursementgroup_pid"] = -99;
                dr1["reimbursementgroupname"] = "All";
                dtTbl.Rows.Add(dr1);
                dtTb3 = dtTbl;
            }
            // One ReimGroup is built per group row. The RowFilter sits on dtDetails.DefaultView
            // and persists across passes, so each pass narrows the view to the current group
            // before ToTable copies it. Example: groups 3 and 7 give two passes, first filtering
            // on reimbursementgroup_fid = 3 and then on reimbursementgroup_fid = 7.
            for (int i = 0; i < dtTb3.Rows.Count; i++)
            {
                if (Conversion.C.Int(dtTb3.Rows[i]["reimbursementgroup_pid"]) != -99)
                    dtDetails.DefaultView.RowFilter = "reimbursementgroup_fid = " + Conversion.C.Int(dtTb3.Rows[i]["reimbursementgroup_pid"]);
                objReimGroup = new ReimGroup();
                objReimGroup.ReimGroupID = Conversion.C.Int(dtTb3.Rows[i]["reimbursementgroup_pid"]);
                objReimGroup.ReimGroupName = Conversion.C.Str(dtTb3.Rows[i]["reimbursementgroupname"]);
                // EmpOtherInfo is taken from the first tblEmployee row, lower-cased and trimmed.
                // The same value is placed on every group.
                objReimGroup.EmpOtherInfo = Conversion.C.Str(dtTb4.Rows[0]["employeeotherinformation1"]).ToLower().Trim();
                objReimGroup.ShowGroup = ShowGroup;
                DataTable dtTable = dtDetails.DefaultView.ToTable();
                List<SalaryHeads> salaryHeads = new List<SalaryHeads>();
                // A group with no matching heads still gets a one-item SalaryHeadList: a
                // placeholder head with id 0 and empty year and cost-center lists. The client
                // therefore never receives a null list for a group.
                if (dtTable.Rows.Count == 0)
                {
                    objSH = new SalaryHeads();
                    objSH.SalaryHeadID = 0;
                    objSH.RemYear = new List<ReimYear>();
                    objSH.CostCenterList = new List<CostCenter>();
                    salaryHeads.Add(objSH);
                    objReimGroup.SalaryHeadList = salaryHeads;
                    reimGroup.Add(objReimGroup);
                }
                else 
                {
                    for (int rows = 0; rows < dtTable.Rows.Count; rows++)
                    {
                        objSH = new SalaryHeads();
                        DataRow dr = dtTable.Rows[rows];
                        List<ReimYear> reimYear = new List<ReimYear>();
                        List<CostCenter> costCenter = new List<CostCenter>();
                        DataRow[] drs;
                        // Reimbursement years are optional. When Load left tblReimYear null, the
                        // head gets an empty RemYear list; otherwise it gets the years whose
                        // salaryhead_fid equals this head's salaryhead_pid.
                        if (dtTb != null)
                        {
                            ReimYear objRemYr = null;
                            DataRow[] foundRowsMy = dtTb.Select("salaryhead_fid = " + Conversion.C.Int(dr["salaryhead_pid"]));
                            for (int j = 0; j < foundRowsMy.Length; j++)
                            {
                                DataRow dr1 = foundRowsMy[j];
                                objRemYr = new ReimYear();
                                objRemYr.ReimYearID = Conversion.C.Int(dr1["reimbursementyear_pid"]);
                                objRemYr.ReimYearName = Conversion.C.Str(dr1["reimbursementyearname"]);
                                objRemYr.StartMonthVal = Conversion.C.Str(dr1["reimbursementyearstartmonthval"]);
                                objRemYr.EndMonthVal = Conversion.C.Str(dr1["reimbursementyearendmonthval"]);
                                reimYear.Add(objRemYr);
                            }
                        }
                        // Cost centers are matched through the GrpID column against the salary
                        // head id, not the group id. For example, head 12 receives every
                        // tblCostCenter row whose GrpID is 12.
                        drs = dtTb1.Select("GrpID = " + Conversion.C.Int(dr["salaryhead_pid"]));
                        for (int i1 = 0; i1 < drs.Length; i1++)
                        {
                            DataRow dr11 = drs[i1];
                            objCC = new CostCenter();
                            objCC.CostCenterID = Conversion.C.Int(dr11["costcenter_pid"]);
                            objCC.CostCenterName = Conversion.C.Str(dr11["costcentername"]);
                            costCenter.Add(objCC);
                        }
                        objSH.RemYear = reimYear;
                        objSH.CostCenterList = costCenter;
                        objSH.SalaryHeadID = Conversion.C.Int(dr["salaryhead_pid"]);
                        objSH.SalaryHeadName = Conversion.C.Str(dr["salaryheadname"]);
                        // The switches are copied from columns whose names differ from the
                        // properties. For example, isDateOfExpenditure feeds EnableExpDate,
                        // checkOdApplication feeds EnabelOdApp and isCheckField1 feeds
                        // IsCheckOtherInfo, whose label is the trimmed lbltxtfor_CheckField1 text.
                        objSH.EnablePeriod = Conversion.C.Bool(dr["EnablePeriodInput"]);
                        objSH.EnablePlace = Conversion.C.Bool(dr["EnablePlaceInput"]);
                        objSH.EnableDetail = Conversion.C.Bool(dr["EnableDetailInput"]);
                        objSH.EnableExpDate = Conversion.C.Bool(dr["isDateOfExpenditure"]);
                        objSH.EnabelOdApp = Conversion.C.Bool(dr["checkOdApplication"]);
                        objSH.ClaimWithinDays = Conversion.C.Dbl(dr["claimwithindays"]);
                        objSH.IsNotMannualReimSactionAmount = Conversion.C.Bool(dr["IsNotMannualReimSactionAmount"]);
                        objSH.IsCheckOtherInfo = Conversion.C.Bool(dr["isCheckField1"]);
                        objSH.OtherInfoLabel = Conversion.C.Str(dr["lbltxtfor_CheckField1"]).Trim();
                        salaryHeads.Add(objSH);
                    }
                    objReimGroup.SalaryHeadList = salaryHeads;
                    reimGroup.Add(objReimGroup);
                }
            }
            // TDS years are independent of groups and heads. Each tblTDS row becomes one TDSYear,
            // with its start and end month values kept as strings.
            for (int rows = 0; rows < dtTb2.Rows.Count; rows++)
            {
                objTdsYear = new TDSYear();
                DataRow dr = dtTb2.Rows[rows];
                objTdsYear.TDSYearID = Conversion.C.Int(dr["tdsyear_pid"]);
                objTdsYear.TDSYearName = Conversion.C.Str(dr["tdsyearmastername"]);
                objTdsYear.StartMonthVal = Conversion.C.Str(dr["tdsyearmasterstartmonthval"]);
                objTdsYear.EndMonthVal = Conversion.C.Str(dr["tdsyearmasterendmonthval"]);
                tdsYear.Add(objTdsYear);
            }
            // Clearing both staged tables here means a fresh form load cannot submit leftovers
            // from an earlier, abandoned claim.
            SessionValue.DeleteSessionValue("DtRemAttach");
            SessionValue.DeleteSessionValue("RemExpDetails");
            // The keys are serialized separately, so the body reads
            // mycallback({"ReimGroup":[...],"TDSYear":[...]}). This makes it a JavaScript call
            // expression rather than bare JSON, even though the content type says
            // application/json.
            var result = "mycallback({" + js.Serialize("ReimGroup") + ":" + js.Serialize(reimGroup) + "," + js.Serialize("TDSYear") + ":" + js.Serialize(tdsYear) + "})";
            // Response sequence shared by most methods: clear buffered output and set the content
            // type. Then send a Content-Length equal to the response encoding's byte count of the
            // exact text, flush, write the text, and call CompleteRequest so ASP.NET skips the
            // remaining pipeline events for this request.
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Produces the same output shape as GetSalaryHeadList, but the caller is identified by
        /// DBName, CompanyCode, LoginName and LoginPassword in the JSON rather than by session. A
        /// failed login skips all loading and answers with empty ReimGroup and TDSYear arrays in
        /// the same envelope.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetSalaryHeadListWithoutSession(string SalaryHeadInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(SalaryHeadInfo.ToString());

            List<ReimGroup> reimGroup = new List<ReimGroup>();
            List<TDSYear> tdsYear = new List<TDSYear>();
            string connectionString = "";
            bool result = false;
            int userId = 0;
            int companyId = 0;
            int loginUserId = 0;
            string COMPANYGROUP = "";
            string username = "";
            string employeeName = "";
            // With multiple databases, the requested DBName becomes AppManager.CurrentDatabase
            // before the login check and before any model call in this method.
            if (AppManager.MultiDatabase) AppManager.CurrentDatabase = Conversion.C.Str(Info["DBName"]);
            connectionString = AppManager.ConnectionStringOf(Conversion.C.Str(Info["DBName"]));
            DAL.MSDataTier dt = new DAL.MSDataTier(connectionString);
            // Builds the CheckLogIn request for M_Login from the caller's database, company code
            // and credentials, fixed to module ESS with FromMobileApp true and WithSession false.
            HybridDictionary appLoginHashTable = new HybridDictionary();
            appLoginHashTable["Type"] = "CheckLogIn";
            appLoginHashTable["Mode"] = "D";
            appLoginHashTable["DBName"] = Conversion.C.Str(Info["DBName"]);
            appLoginHashTable["CompanyCode"] = Conversion.C.Str(Info["CompanyCode"]);
            appLoginHashTable["LoginName"] = Conversion.C.Str(Info["LoginName"]);
            appLoginHashTable["LoginPassword"] = Conversion.C.Str(Info["LoginPassword"]);
            appLoginHashTable["ModuleName"] = "ESS";
            appLoginHashTable["FromMobileApp"] = true;
            appLoginHashTable["WithSession"] = false;
            IModel obj = new M_Login();
            obj.Load(appLoginHashTable);
            // On success, the first DataSource row supplies the employee, company and user ids,
            // plus company group, employee code and employee name. On failure these locals stay 0
            // or empty, and the result flag gates everything that follows.
            if (obj.ResultType == Enums.Result.Success)
            {
                result = true;
                DataTable dtDetails = (DataTable)obj.DataSource;
                userId = Conversion.C.Int(dtDetails.Rows[0]["employee_pid"]);
                companyId = Conversion.C.Int(dtDetails.Rows[0]["company_fid"]);
                loginUserId = Conversion.C.Int(dtDetails.Rows[0]["user_pid"]);
                COMPANYGROUP = Conversion.C.Str(dtDetails.Rows[0]["companygroup"]);
                username = Conversion.C.Str(dtDetails.Rows[0]["employeecode"]);
                employeeName = Conversion.C.Str(dtDetails.Rows[0]["employeename"]);
            }
            if (result)
            {
                // LoadDdlWithoutSession is given CompanyID and EmployeeID explicitly from the
                // login row. From here the method repeats the GetSalaryHeadList steps: same output
                // tables, same ShowGroup rule, same mapping.
                htOut["Mode"] = "D";
                htOut["Type"] = "LoadDdlWithoutSession";
                htOut["CheckAuth"] = 0;
                htOut["FromMobileApp"] = true;
                htOut["CompanyID"] = companyId;
                htOut["EmployeeID"] = userId;
                IModel objReim = new M_WF_Reimbursement();
                objReim.Load(htOut);
                DataTable dtDetails = (DataTable)objReim.DataSource;
                DataTable dtTb = (DataTable)htOut["tblReimYear"];
                DataTable dtTb1 = (DataTable)htOut["tblCostCenter"];
                DataTable dtTb2 = (DataTable)htOut["tblTDS"];
                DataTable dtTb3 = (DataTable)htOut["tblReimGroup"];
                DataTable dtTb4 = (DataTable)htOut["tblEmployee"];

                ReimGroup objReimGroup = null;
                SalaryHeads objSH = null;
                CostCenter objCC = null;
                TDSYear objTdsYear = null;
                bool ShowGroup = false;
                if (dtDetails.Rows.Count > 0)
                {
                    if (Conversion.C.Bool(dtDetails.Rows[0]["showgroup"])) ShowGroup = true;
                }
                // The same -99 All substitution applies: with grouping off, one unfiltered group
                // holds every head.
                if (!ShowGroup)
                {
                    DataTable dtTbl = new DataTable();
                    dtTbl.Columns.Add("reimbursementgroup_pid", typeof(int));
                    dtTbl.Columns.Add("reimbursementgroupname");
                    DataRow dr1 = dtTbl.NewRow();
                    dr1["reimbursementgroup_pid"] = -99;
                    dr1["reimbursementgroupname"] = "All";
                    dtTbl.Rows.Add(dr1);
                    dtTb3 = dtTbl;
                }
                // The group loop matches GetSalaryHeadList. The persistent DefaultView filter
                // narrows heads per group, and the -99 row leaves the view unfiltered.
                for (int i = 0; i < dtTb3.Rows.Count; i++)
                {
                    if (Conversion.C.Int(dtTb3.Rows[i]["reimbursementgroup_pid"]) != -99)
                        dtDetails.DefaultView.RowFilter = "reimbursementgroup_fid = " + Conversion.C.Int(dtTb3.Rows[i]["reimbursementgroup_pid"]);
                    objReimGroup = new ReimGroup();
                    objReimGroup.ReimGroupID = Conversion.C.Int(dtTb3.Rows[i]["reimbursementgroup_pid"]);
                    objReimGroup.ReimGroupName = Conversion.C.Str(dtTb3.Rows[i]["reimbursementgroupname"]);
                    objReimGroup.EmpOtherInfo = Conversion.C.Str(dtTb4.Rows[0]["employeeotherinformation1"]).ToLower().Trim();
                    objReimGroup.ShowGroup = ShowGroup;
                    DataTable dtTable = dtDetails.DefaultView.ToTable();
                    List<SalaryHeads> salaryHeads = new List<SalaryHeads>();
                    // A group with no heads again gets a single placeholder head with id 0 and
                    // empty lists.
                    if (dtTable.Rows.Count == 0)
                    {
                        objSH = new SalaryHeads();
                        objSH.SalaryHeadID = 0;
                        objSH.RemYear = new List<ReimYear>();
                        objSH.CostCenterList = new List<CostCenter>();
                        salaryHeads.Add(objSH);
                        objReimGroup.SalaryHeadList = salaryHeads;
                        reimGroup.Add(objReimGroup);
                    }
                    else
                    {
                        for (int rows = 0; rows < dtTable.Rows.Count; rows++)
                        {
                            objSH = new SalaryHeads();
                            DataRow dr = dtTable.Rows[rows];
                            List<ReimYear> reimYear = new List<ReimYear>();
                            List<CostCenter> costCenter = new List<CostCenter>();
                            DataRow[] drs;
                            if (dtTb != null)
                            {
                                ReimYear objRemYr = null;
                                DataRow[] foundRowsMy = dtTb.Select("salaryhead_fid = " + Conversion.C.Int(dr["salaryhead_pid"]));
                                for (int j = 0; j < foundRowsMy.Length; j++)
                                {
                                    DataRow dr1 = foundRowsMy[j];
                                    objRemYr = new ReimYear();
                                    objRemYr.ReimYearID = Conversion.C.Int(dr1["reimbursementyear_pid"]);
                                    objRemYr.ReimYearName = Conversion.C.Str(dr1["reimbursementyearname"]);
                                    objRemYr.StartMonthVal = Conversion.C.Str(dr1["reimbursementyearstartmonthval"]);
                                    objRemYr.EndMonthVal = Conversion.C.Str(dr1["reimbursementyearendmonthval"]);
                                    reimYear.Add(objRemYr);
                                }
                            }
                            // Cost centers are matched by GrpID against the salary head id, as in
                            // the session-based method.
                            drs = dtTb1.Select("GrpID = " + Conversion.C.Int(dr["salaryhead_pid"]));
                            for (int i1 = 0; i1 < drs.Length; i1++)
                            {
                                DataRow dr11 = drs[i1];
                                objCC = new CostCenter();
                                objCC.CostCenterID = Conversion.C.Int(dr11["costcenter_pid"]);
                                objCC.CostCenterName = Conversion.C.Str(dr11["costcentername"]);
                                costCenter.Add(objCC);
                            }
                            objSH.RemYear = reimYear;
                            objSH.CostCenterList = costCenter;
                            objSH.SalaryHeadID = Conversion.C.Int(dr["salaryhead_pid"]);
                            objSH.SalaryHeadName = Conversion.C.Str(dr["salaryheadname"]);
                            objSH.EnablePeriod = Conversion.C.Bool(dr["EnablePeriodInput"]);
                            objSH.EnablePlace = Conversion.C.Bool(dr["EnablePlaceInput"]);
                            objSH.EnableDetail = Conversion.C.Bool(dr["EnableDetailInput"]);
                            objSH.EnableExpDate = Conversion.C.Bool(dr["isDateOfExpenditure"]);
                            objSH.EnabelOdApp = Conversion.C.Bool(dr["checkOdApplication"]);
                            objSH.ClaimWithinDays = Conversion.C.Dbl(dr["claimwithindays"]);
                            objSH.IsNotMannualReimSactionAmount = Conversion.C.Bool(dr["IsNotMannualReimSactionAmount"]);
                            objSH.IsCheckOtherInfo = Conversion.C.Bool(dr["isCheckField1"]);
                            objSH.OtherInfoLabel = Conversion.C.Str(dr["lbltxtfor_CheckField1"]).Trim();
                            salaryHeads.Add(objSH);
                        }
                        objReimGroup.SalaryHeadList = salaryHeads;
                        reimGroup.Add(objReimGroup);
                    }
                }
                for (int rows = 0; rows < dtTb2.Rows.Count; rows++)
                {
                    objTdsYear = new TDSYear();
                    DataRow dr = dtTb2.Rows[rows];
                    objTdsYear.TDSYearID = Conversion.C.Int(dr["tdsyear_pid"]);
                    objTdsYear.TDSYearName = Conversion.C.Str(dr["tdsyearmastername"]);
                    objTdsYear.StartMonthVal = Conversion.C.Str(dr["tdsyearmasterstartmonthval"]);
                    objTdsYear.EndMonthVal = Conversion.C.Str(dr["tdsyearmasterendmonthval"]);
                    tdsYear.Add(objTdsYear);
                }
                // The staged session tables are cleared only after a successful login. After a
                // failed one, any earlier DtRemAttach and RemExpDetails remain in session.
                SessionValue.DeleteSessionValue("DtRemAttach");
                SessionValue.DeleteSessionValue("RemExpDetails");
            }
            // Built outside the login branch so both outcomes return the same envelope. It is
            // named jsonresult because result is already the bool login flag.
            var jsonresult = "mycallback({" + js.Serialize("ReimGroup") + ":" + js.Serialize(reimGroup) + "," + js.Serialize("TDSYear") + ":" + js.Serialize(tdsYear) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(jsonresult).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(jsonresult);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
        /// <summary>
        /// Discards the staged attachment and expense tables, the same reset GetSalaryHeadList
        /// performs, but writes no response body.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void DeleteSessionValues()
        {
            SessionValue.DeleteSessionValue("DtRemAttach");
            SessionValue.DeleteSessionValue("RemExpDetails");
        }
        /// <summary>
        /// Reloads the reimbursement years of one salary head, sent as SalaryHeadID in the JSON. It
        /// calls the WF_Reimbursement DAO directly with Type LoadReimbursementYear instead of going
        /// through the model. A null table gives an empty ReimYear array, and the DAO's text in ex
        /// is not reported.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetReimYear(string SalaryHeadInfo)
        {
            string ex = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(SalaryHeadInfo.ToString());
            htOut["Mode"] = "D";
            htOut["Type"] = "LoadReimbursementYear";
            htOut["SHead"] = Conversion.C.Int(Info["SalaryHeadID"]);
            htOut["skip"] = false;
            htOut["FromMobileApp"] = true;
            EasyPay.Model.DAO.IDao objDao = new EasyPay.Model.DAO.MsSql.WF_Reimbursement();
            DataTable dtTb = objDao.SelectData(htOut, out ex);
            List<ReimYear> reimYear = new List<ReimYear>();
            ReimYear objRemYr = null;
            if (dtTb != null)
            {
                for (int i = 0; i < dtTb.Rows.Count; i++)
                {
                    objRemYr = new ReimYear();
                    DataRow dr = dtTb.Rows[i];
                    objRemYr.ReimYearID = Conversion.C.Int(dr["reimbursementyear_pid"]);
                    objRemYr.ReimYearName = Conversion.C.Str(dr["reimbursementyearname"]);
                    objRemYr.StartMonthVal = Conversion.C.Str(dr["reimbursementyearstartmonthval"]);
                    objRemYr.EndMonthVal = Conversion.C.Str(dr["reimbursementyearendmonthval"]);
                    reimYear.Add(objRemYr);
                }
            }
            var result = "mycallback({" + js.Serialize("ReimYear") + ":" + js.Serialize(reimYear) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Stages one uploaded document in the session table DtRemAttach. FileArray (base64),
        /// FileName, ActualFileName and FileDesc come from a JSON object, whereas SaveDocuments
        /// takes them as separate parameters. Staged rows stay until InsertReimbursement submits
        /// them or a form load or DeleteSessionValues discards them.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SaveDocuments1(string DocData)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = js.Deserialize<HybridDictionary>(DocData);
            DataTable DtRemAttach = null;
            // The is DataTable test covers both a missing key and a value of another type; either
            // way, a new table with the attachment schema is built below.
            if (SessionValue.GetSessionValue("DtRemAttach") is DataTable)
                DtRemAttach = (DataTable)SessionValue.GetSessionValue("DtRemAttach");

            if (DtRemAttach == null)
            {
                // Schema for staged attachments. document holds raw bytes, approved starts at 0
                // with approved_status Not Approved, and Reimbursement_fid and RemApplicationId
                // stay 0 until the claim is created.
                DtRemAttach = new DataTable();
                DtRemAttach.Columns.Add("reimbursement_document_pid", typeof(int));
                DtRemAttach.Columns.Add("Reimbursement_fid", typeof(int));
                DtRemAttach.Columns.Add("document", typeof(byte[]));
                DtRemAttach.Columns.Add("documentdate", typeof(DateTime));
                DtRemAttach.Columns.Add("documentname");
                DtRemAttach.Columns.Add("actualname");
                DtRemAttach.Columns.Add("documentdescription");
                DtRemAttach.Columns.Add("approved", typeof(int));
                DtRemAttach.Columns.Add("approved_status");
                DtRemAttach.Columns.Add("employee_fid", typeof(int));
                DtRemAttach.Columns.Add("RemApplicationId");
            }
            string result = "mycallback('successful')";
            try
            {
                string filebase64string = Conversion.C.Str(htOut["FileArray"]);
                DataRow dr = DtRemAttach.NewRow();
                // Local ids are 1-based positions: with two rows already staged, the new document
                // gets id 3.
                dr["reimbursement_document_pid"] = DtRemAttach.Rows.Count + 1;
                dr["Reimbursement_fid"] = 0;
                // Spaces are turned back into plus signs before decoding, because form-style URL
                // decoding of a GET query string reads + as a space. A string that is still not
                // valid base64 makes FromBase64String throw FormatException, which the catch below
                // reports, and no row is added.
                dr["document"] = Convert.FromBase64String(filebase64string.Replace(" ", "+"));
                dr["documentname"] = htOut["FileName"];
                dr["documentdate"] = System.DateTime.Now;
                dr["actualname"] = Conversion.C.Str(htOut["ActualFileName"]);
                dr["documentdescription"] = Conversion.C.Str(htOut["FileDesc"]);
                dr["approved_status"] = "Not Approved";
                dr["approved"] = 0;
                dr["employee_fid"] = Users.LoginEmployeeId;
                dr["RemApplicationId"] = 0;
                DtRemAttach.Rows.Add(dr);
                result = "mycallback('successful + 1')";
            }
            catch (Exception ex)
            {
                // The exception message becomes the callback argument inside single quotes. The
                // table is still written back to session, without the failed row.
                result = "mycallback('" + ex.Message.ToString() + "')";
            }
            SessionValue.SetSessionValue("DtRemAttach", DtRemAttach);
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Parameter-based twin of SaveDocuments1. FileArray carries the base64 content and the
        /// other arguments fill documentname, actualname and documentdescription directly. It
        /// applies the same 1-based id, space-to-plus repair and session write-back.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SaveDocuments(string FileArray, string FileName, string ActualFileName, string FileDesc)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            DataTable DtRemAttach = null;
            if (SessionValue.GetSessionValue("DtRemAttach") is DataTable)
                DtRemAttach = (DataTable)SessionValue.GetSessionValue("DtRemAttach");

            if (DtRemAttach == null)
            {
                DtRemAttach = new DataTable();
                DtRemAttach.Columns.Add("reimbursement_document_pid", typeof(int));
                DtRemAttach.Columns.Add("Reimbursement_fid", typeof(int));
                DtRemAttach.Columns.Add("document", typeof(byte[]));
                DtRemAttach.Columns.Add("documentdate", typeof(DateTime));
                DtRemAttach.Columns.Add("documentname");
                DtRemAttach.Columns.Add("actualname");
                DtRemAttach.Columns.Add("documentdescription");
                DtRemAttach.Columns.Add("approved", typeof(int));
                DtRemAttach.Columns.Add("approved_status");
                DtRemAttach.Columns.Add("employee_fid", typeof(int));
                DtRemAttach.Columns.Add("RemApplicationId");
            }
            string result = "mycallback('successful')";
            try
            {
                string filebase64string = Conversion.C.Str(FileArray);
                DataRow dr = DtRemAttach.NewRow();
                dr["reimbursement_document_pid"] = DtRemAttach.Rows.Count + 1;
                dr["Reimbursement_fid"] = 0;
                // As in SaveDocuments1, plus signs lost to query-string decoding are restored
                // before the base64 decode; a failure leaves the table unchanged.
                dr["document"] = Convert.FromBase64String(filebase64string.Replace(" ", "+"));
                dr["documentname"] = FileName;
                dr["documentdate"] = System.DateTime.Now;
                dr["actualname"] = ActualFileName;
                dr["documentdescription"] = FileDesc;
                dr["approved_status"] = "Not Approved";
                dr["approved"] = 0;
                // employee_fid is stamped from Users.LoginEmployeeId. At submission,
                // InsertReimbursement stamps it again, and InsertReimbursementWithoutSession
                // replaces it with the id from its own login check.
                dr["employee_fid"] = Users.LoginEmployeeId;
                dr["RemApplicationId"] = 0;
                DtRemAttach.Rows.Add(dr);
                result = "mycallback('successful + 1')";
            }
            catch (Exception ex)
            {
                result = "mycallback('" + ex.Message.ToString() + "')";
            }
            SessionValue.SetSessionValue("DtRemAttach", DtRemAttach);
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Stages one expense line in the session table RemExpDetails from ExpenseDate,
        /// ExpenseDesc, FLocation, TLocation, Amount and Narration. InsertReimbursement later sums
        /// the amount column into the claimed amount and can drop rows by reim_detail_pid.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SaveExpenses(string expInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = js.Deserialize<HybridDictionary>(expInfo);
            DataTable RemExpDetails = null;
            if (SessionValue.GetSessionValue("RemExpDetails") is DataTable)
                RemExpDetails = (DataTable)SessionValue.GetSessionValue("RemExpDetails");

            if (RemExpDetails == null)
            {
                // Schema for staged expense lines. amount is a float column, reimbursement_fid and
                // verifiercomment are not filled here, and remapplicationid is 0 until submission.
                RemExpDetails = new DataTable();
                RemExpDetails.Columns.Add("reimbursement_fid", typeof(int));
                RemExpDetails.Columns.Add("expensedate", typeof(DateTime));
                RemExpDetails.Columns.Add("expensename");
                RemExpDetails.Columns.Add("fromlocation");
                RemExpDetails.Columns.Add("tolocation");
                RemExpDetails.Columns.Add("amount", typeof(float));
                RemExpDetails.Columns.Add("narration");
                RemExpDetails.Columns.Add("verifiercomment");
                RemExpDetails.Columns.Add("remapplicationid");
                RemExpDetails.Columns.Add("reim_detail_pid", typeof(int));
            }
            DataRow dr = RemExpDetails.NewRow();
            dr["expensedate"] = Conversion.C.Date(htOut["ExpenseDate"]);
            dr["expensename"] = Conversion.C.Str((htOut["ExpenseDesc"]));
            dr["fromlocation"] = Conversion.C.Str((htOut["FLocation"]));
            dr["tolocation"] = Conversion.C.Str((htOut["TLocation"]));
            dr["amount"] = Conversion.C.Flt((htOut["Amount"]));
            dr["narration"] = Conversion.C.Str((htOut["Narration"]));
            dr["remapplicationid"] = 0;
            // reim_detail_pid is the 1-based position at insert time: with rows 1, 2 and 3 staged,
            // the next line gets 4. These are the ids InsertReimbursement matches against the
            // pipe-delimited ExpDelIDs list.
            dr["reim_detail_pid"] = RemExpDetails.Rows.Count + 1;
            RemExpDetails.Rows.Add(dr);
            SessionValue.SetSessionValue("RemExpDetails", RemExpDetails);
            var result = "mycallback('successful')";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Its body matches SaveExpenses statement for statement. It reads no credentials and
        /// stages the line in the session table RemExpDetails, which
        /// InsertReimbursementWithoutSession later reads from the same session.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SaveExpensesWithoutSession(string expInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = js.Deserialize<HybridDictionary>(expInfo);
            DataTable RemExpDetails = null;
            if (SessionValue.GetSessionValue("RemExpDetails") is DataTable)
                RemExpDetails = (DataTable)SessionValue.GetSessionValue("RemExpDetails");

            if (RemExpDetails == null)
            {
                RemExpDetails = new DataTable();
                RemExpDetails.Columns.Add("reimbursement_fid", typeof(int));
                RemExpDetails.Columns.Add("expensedate", typeof(DateTime));
                RemExpDetails.Columns.Add("expensename");
                RemExpDetails.Columns.Add("fromlocation");
                RemExpDetails.Columns.Add("tolocation");
                RemExpDetails.Columns.Add("amount", typeof(float));
                RemExpDetails.Columns.Add("narration");
                RemExpDetails.Columns.Add("verifiercomment");
                RemExpDetails.Columns.Add("remapplicationid");
                RemExpDetails.Columns.Add("reim_detail_pid", typeof(int));
            }
            DataRow dr = RemExpDetails.NewRow();
            dr["expensedate"] = Conversion.C.Date(htOut["ExpenseDate"]);
            dr["expensename"] = Conversion.C.Str((htOut["ExpenseDesc"]));
            dr["fromlocation"] = Conversion.C.Str((htOut["FLocation"]));
            dr["tolocation"] = Conversion.C.Str((htOut["TLocation"]));
            dr["amount"] = Conversion.C.Flt((htOut["Amount"]));
            dr["narration"] = Conversion.C.Str((htOut["Narration"]));
            dr["remapplicationid"] = 0;
            dr["reim_detail_pid"] = RemExpDetails.Rows.Count + 1;
            RemExpDetails.Rows.Add(dr);
            SessionValue.SetSessionValue("RemExpDetails", RemExpDetails);
            var result = "mycallback('successful')";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Submits the current claim for the session user. The JSON fields are extended into the
        /// request for M_WF_Reimbursement.Create: dates become quoted literal text, employee name
        /// and code come from Users, the staged expense table becomes DtRemDetail, and the claimed
        /// amount is recomputed from it. The outcome returns as a ReimbursementResult, and the
        /// staged session tables are cleared whether Create succeeded or not.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void InsertReimbursement(string ReimData)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            ReimbursementResult objResult = new ReimbursementResult();
            HybridDictionary htOut = js.Deserialize<HybridDictionary>(ReimData);
            // ClaimDate is server time formatted with AppManager.DbDateTimeFormat and wrapped in
            // single quotes, so it travels as literal text rather than as a DateTime.
            htOut["ClaimDate"] = "'" + DateTime.Now.ToString(AppManager.DbDateTimeFormat) + "'";
            htOut["SanAmount"] = 0;
            // Optional dates become quoted text with embedded single quotes doubled, or the
            // unquoted word null when blank. For example, a value a'b becomes 'a''b', and an empty
            // value becomes null.
            if (!Conversion.C.IsBlank(htOut["ExpenditureDate"])) htOut["ExpenditureDate"] = "'" + Conversion.C.Str(htOut["ExpenditureDate"]).Replace("'", "''") + "'"; else htOut["ExpenditureDate"] = "null";
            if (!Conversion.C.IsBlank(htOut["PeriodFrom"])) htOut["PeriodFrom"] = "'" + Conversion.C.Str(htOut["PeriodFrom"]).Replace("'", "''") + "'"; else htOut["PeriodFrom"] = "null";
            if (!Conversion.C.IsBlank(htOut["PeriodTo"])) htOut["PeriodTo"] = "'" + Conversion.C.Str(htOut["PeriodTo"]).Replace("'", "''") + "'"; else htOut["PeriodTo"] = "null";
            // Joining first, middle and last names leaves a double space when the middle name is
            // empty, and the Replace collapses it to one.
            htOut["EmployeeName"] = (Users.LoginEmployeeFName + " " + Users.LoginEmployeeMName + " " + Users.LoginEmployeeLName).Replace("  ", " ");
            htOut["EmployeeCode"] = Users.LoginEmployeeCode;
            // DtRemDetail is an empty string unless IsDetails is true. In that case it is replaced
            // below by the staged table, by its filtered copy, or by null.
            htOut["DtRemDetail"] = "";

            // The client's ClaimedAmount survives only when no staged expense rows remain.
            // Otherwise the sum of the amount column replaces it.
            double ClaimAmt = Conversion.C.Dbl(htOut["ClaimedAmount"]);
            bool IsDetails = Conversion.C.Bool(htOut["IsDetails"]);
            if (IsDetails)
            {
                DataTable DtRemDetail = null;
                if (SessionValue.GetSessionValue("RemExpDetails") is DataTable)
                {
                    DtRemDetail = (DataTable)SessionValue.GetSessionValue("RemExpDetails");
                    DataTable NewDtRemDetail = DtRemDetail.Clone();
                    // Deletion runs only when ExpDelIDs has content other than commas, and ids are
                    // matched as pipe-wrapped tokens. With ExpDelIDs |2| and staged rows 1, 2 and
                    // 3, rows 1 and 3 are copied into the clone and row 2 is dropped. A blank
                    // ExpDelIDs leaves the staged table as it is.
                    if (!Conversion.C.IsBlank(Conversion.C.Str(htOut["ExpDelIDs"]).Trim(','))) 
                    {
                        string ExpDelIDs = Conversion.C.Str(htOut["ExpDelIDs"]);
                        for (int n = 0; n < DtRemDetail.Rows.Count; n++)
                        {
                            if (ExpDelIDs.IndexOf("|" + Conversion.C.Int(DtRemDetail.Rows[n]["reim_detail_pid"]) + "|") == -1)
                                NewDtRemDetail.Rows.Add(DtRemDetail.Rows[n].ItemArray);
                        }
                        // The source table is emptied, and the local now refers to the filtered
                        // clone, which is what Create receives as DtRemDetail.
                        DtRemDetail.Rows.Clear();
                        DtRemDetail = NewDtRemDetail;
                    }
                }
                // DtRemDetail is null here when session held no expense table, which also leaves
                // ClaimAmt at the client's value.
                htOut["DtRemDetail"] = DtRemDetail;
                if (DtRemDetail != null)
                {
                    if (DtRemDetail.Rows.Count > 0)
                    {
                        // Example: remaining amounts 100 and 250.5 give ClaimAmt 350.5, whatever
                        // ClaimedAmount the client sent.
                        ClaimAmt = 0;
                        for (int i = 0; i < DtRemDetail.Rows.Count; i++)
                            ClaimAmt = ClaimAmt + Conversion.C.Dbl(DtRemDetail.Rows[i]["amount"]);
                    }
                }
            }
            htOut["ClaimedAmount"] = ClaimAmt;

            // With IsAttachment set, every staged attachment row is stamped with the session
            // employee id before Create. The table itself is not placed in htOut.
            bool IsAttachment = Conversion.C.Bool(htOut["IsAttachment"]);
            if (IsAttachment)
            {
                DataTable DtRemAttach = null;
                if (SessionValue.GetSessionValue("DtRemAttach") is DataTable)
                {
                    DtRemAttach = (DataTable)SessionValue.GetSessionValue("DtRemAttach");
                    for (int i = 0; i < DtRemAttach.Rows.Count; i++) DtRemAttach.Rows[i]["employee_fid"] = Users.LoginEmployeeId;
                }
            }

            IModel obj=new M_WF_Reimbursement();
            obj.Create(htOut);

            var successMsg = "Reimbursement submitted successfully.";
            objResult.IsSuccess = (obj.ResultType == Enums.Result.Success);
            // Message precedence: the fixed success text first, then ExceptionMsg when it is not
            // blank, then the model's Message.
            objResult.Message = (obj.ResultType == Enums.Result.Success ? successMsg : Conversion.C.IsBlank(obj.ExceptionMsg) ? obj.Message : obj.ExceptionMsg);
            // All staged state, including the RemAttachment key, is reset whatever the outcome.
            // After a failed submit, expenses and documents must be staged again.
            SessionValue.SetSessionValue("RemExpDetails", null);
            SessionValue.SetSessionValue("RemAttachment", null);
            SessionValue.SetSessionValue("DtRemAttach", null);

            var result = "mycallback(" + js.Serialize(objResult) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Submit path for a caller identified by DBName, CompanyCode, LoginName and LoginPassword
        /// inside ReimData. After a successful login it adds ModuleName, CompanyID, EmployeeID,
        /// CompanyGroup and UserID, takes EmployeeName and EmployeeCode from the login row, then
        /// follows InsertReimbursement's date, expense and amount steps. A failed login skips
        /// Create and the session reset, returning IsSuccess false with a null Message.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void InsertReimbursementWithoutSession(string ReimData)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            ReimbursementResult objResult = new ReimbursementResult();
            HybridDictionary htOut = js.Deserialize<HybridDictionary>(ReimData);
            string connectionString = "";
            bool result = false;
            int userId = 0;
            int companyId = 0;
            int loginUserId = 0;
            string COMPANYGROUP = "";
            string username = "";
            string employeeName = "";
            if (AppManager.MultiDatabase) AppManager.CurrentDatabase = Conversion.C.Str(htOut["DBName"]);
            connectionString = AppManager.ConnectionStringOf(Conversion.C.Str(htOut["DBName"]));
            DAL.MSDataTier dt = new DAL.MSDataTier(connectionString);
            HybridDictionary appLoginHashTable = new HybridDictionary();
            appLoginHashTable["Type"] = "CheckLogIn";
            appLoginHashTable["Mode"] = "D";
            appLoginHashTable["DBName"] = Conversion.C.Str(htOut["DBName"]);
            appLoginHashTable["CompanyCode"] = Conversion.C.Str(htOut["CompanyCode"]);
            appLoginHashTable["LoginName"] = Conversion.C.Str(htOut["LoginName"]);
            appLoginHashTable["LoginPassword"] = Conversion.C.Str(htOut["LoginPassword"]);
            appLoginHashTable["ModuleName"] = "ESS";
            appLoginHashTable["FromMobileApp"] = true;
            appLoginHashTable["WithSession"] = false;
            IModel obj = new M_Login();
            obj.Load(appLoginHashTable);
            if (obj.ResultType == Enums.Result.Success)
            {
                result = true;
                DataTable dtDetails = (DataTable)obj.DataSource;
                userId = Conversion.C.Int(dtDetails.Rows[0]["employee_pid"]);
                companyId = Conversion.C.Int(dtDetails.Rows[0]["company_fid"]);
                loginUserId = Conversion.C.Int(dtDetails.Rows[0]["user_pid"]);
                COMPANYGROUP = Conversion.C.Str(dtDetails.Rows[0]["companygroup"]);
                username = Conversion.C.Str(dtDetails.Rows[0]["employeecode"]);
                employeeName = Conversion.C.Str(dtDetails.Rows[0]["employeename"]);
            }
            if (result)
            {
                // These ids come from the login row rather than from session. They are what set
                // this request apart from the session-based submit.
                htOut["ModuleName"] = "ESS";
                htOut["CompanyID"] = companyId;
                htOut["EmployeeID"] = userId;
                htOut["CompanyGroup"] = COMPANYGROUP;
                htOut["UserID"] = loginUserId;
                htOut["ClaimDate"] = "'" + DateTime.Now.ToString(AppManager.DbDateTimeFormat) + "'";
                htOut["SanAmount"] = 0;
                // Same literal-text rule as the session submit: quoted with doubled quotes when
                // present, the word null when blank.
                if (!Conversion.C.IsBlank(htOut["ExpenditureDate"])) htOut["ExpenditureDate"] = "'" + Conversion.C.Str(htOut["ExpenditureDate"]).Replace("'", "''") + "'"; else htOut["ExpenditureDate"] = "null";
                if (!Conversion.C.IsBlank(htOut["PeriodFrom"])) htOut["PeriodFrom"] = "'" + Conversion.C.Str(htOut["PeriodFrom"]).Replace("'", "''") + "'"; else htOut["PeriodFrom"] = "null";
                if (!Conversion.C.IsBlank(htOut["PeriodTo"])) htOut["PeriodTo"] = "'" + Conversion.C.Str(htOut["PeriodTo"]).Replace("'", "''") + "'"; else htOut["PeriodTo"] = "null";
                htOut["EmployeeName"] = employeeName;
                htOut["EmployeeCode"] = username;
                htOut["DtRemDetail"] = "";

                double ClaimAmt = Conversion.C.Dbl(htOut["ClaimedAmount"]);
                bool IsDetails = Conversion.C.Bool(htOut["IsDetails"]);
                if (IsDetails)
                {
                    DataTable DtRemDetail = null;
                    if (SessionValue.GetSessionValue("RemExpDetails") is DataTable)
                    {
                        DtRemDetail = (DataTable)SessionValue.GetSessionValue("RemExpDetails");
                        DataTable NewDtRemDetail = DtRemDetail.Clone();
                        if (!Conversion.C.IsBlank(Conversion.C.Str(htOut["ExpDelIDs"]).Trim(',')))
                        {
                            string ExpDelIDs = Conversion.C.Str(htOut["ExpDelIDs"]);
                            for (int n = 0; n < DtRemDetail.Rows.Count; n++)
                            {
                                // Same pipe-token filter: a row survives only when |id| does not
                                // appear in ExpDelIDs.
                                if (ExpDelIDs.IndexOf("|" + Conversion.C.Int(DtRemDetail.Rows[n]["reim_detail_pid"]) + "|") == -1)
                                    NewDtRemDetail.Rows.Add(DtRemDetail.Rows[n].ItemArray);
                            }
                            DtRemDetail.Rows.Clear();
                            DtRemDetail = NewDtRemDetail;
                        }
                    }
                    htOut["DtRemDetail"] = DtRemDetail;
                    if (DtRemDetail != null)
                    {
                        if (DtRemDetail.Rows.Count > 0)
                        {
                            ClaimAmt = 0;
                            for (int i = 0; i < DtRemDetail.Rows.Count; i++)
                                ClaimAmt = ClaimAmt + Conversion.C.Dbl(DtRemDetail.Rows[i]["amount"]);
                        }
                    }
                }
                htOut["ClaimedAmount"] = ClaimAmt;

                bool IsAttachment = Conversion.C.Bool(htOut["IsAttachment"]);
                if (IsAttachment)
                {
                    DataTable DtRemAttach = null;
                    if (SessionValue.GetSessionValue("DtRemAttach") is DataTable)
                    {
                        DtRemAttach = (DataTable)SessionValue.GetSessionValue("DtRemAttach");
                        // Attachment rows are stamped with the employee id from the login check
                        // instead of Users.LoginEmployeeId.
                        for (int i = 0; i < DtRemAttach.Rows.Count; i++) DtRemAttach.Rows[i]["employee_fid"] = userId;
                    }
                }

                IModel objR = new M_WF_Reimbursement();
                objR.Create(htOut);

                var successMsg = "Reimbursement submitted successfully.";
                objResult.IsSuccess = (objR.ResultType == Enums.Result.Success);
                // The success text, ExceptionMsg or Message are chosen in the same order as in
                // InsertReimbursement.
                objResult.Message = (objR.ResultType == Enums.Result.Success ? successMsg : Conversion.C.IsBlank(objR.ExceptionMsg) ? objR.Message : objR.ExceptionMsg);
                SessionValue.SetSessionValue("RemExpDetails", null);
                SessionValue.SetSessionValue("RemAttachment", null);
                SessionValue.SetSessionValue("DtRemAttach", null);
            }

            var jsonresult = "mycallback(" + js.Serialize(objResult) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(jsonresult).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(jsonresult);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Accepts or rejects one or more documents of one claim. The JSON holds ReimID and, under
        /// a key equal to that id as text, an object keyed 0, 1 and so on, each entry holding
        /// AttachmentPid, SalaryHeadID and Action. Example:
        /// {"ReimID":15,"15":{"0":{...},"1":{...}}}. Each entry goes to M_WF_Reimbursement.Update
        /// in turn.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void AttachmentAuthorisation(string AttachmentData)
        {
            string successMsg = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            ReimbursementResult objResult = new ReimbursementResult();
            IModel obj = new M_WF_Reimbursement();
            Dictionary<string, object> result = js.Deserialize<Dictionary<string, object>>(AttachmentData);
            HybridDictionary htOut = new HybridDictionary();
            int ReimID = Conversion.C.Int(result["ReimID"]);
            var attachData = (Dictionary<string, object>)result[Conversion.C.Str(ReimID)];
            string failMsg = "";
            // Entries are read by the position keys 0 to Count-1, so the inner object must use
            // consecutive numeric keys starting at 0. A gap makes the dictionary indexer throw
            // KeyNotFoundException.
            for (int i = 0; i < attachData.Count; i++)
            {
                // One dictionary is cleared and refilled per entry, so no key from an earlier
                // attachment, such as ACCEPT or REJECT, carries into the next Update.
                htOut.Clear();
                var resO = (Dictionary<string, object>)attachData[Conversion.C.Str(i)];
                htOut["AttachmentPid"] = Conversion.C.Str(resO["AttachmentPid"]);
                htOut["ResultType"] = "Action";
                string action = Conversion.C.Str(resO["Action"]).ToLower();
                htOut["Type"] = "AttachmentApproval";
                htOut["TmpReimID"] = 0;
                htOut["Mode"] = "D";
                htOut["SH"] = "0";
                // SH maps the attachment id to its salary head id. The same salary head id is also
                // passed flat as SalaryHeadAttachment.
                HybridDictionary SalHead = new HybridDictionary();
                SalHead.Add(Conversion.C.Str(htOut["AttachmentPid"]), Conversion.C.Str(resO["SalaryHeadID"]));
                htOut["SH"] = SalHead;
                htOut["SalaryHeadAttachment"] = Conversion.C.Str(resO["SalaryHeadID"]);
                htOut["GetDate"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                // Accept sets approved to 1 and Reject sets it to 2, matching the Accepted and
                // Rejected statuses the attachment lists show for myapproved. Any other action
                // leaves approved unset, but Update is still called.
                if (action == "ACCEPT".ToLower())
                {
                    htOut["approved"] = "1";
                    htOut["ACCEPT"] = "ACCEPT";
                    successMsg = "Reimbursement attachment accepted successfully.";
                }
                else if (action == "REJECT".ToLower())
                {
                    htOut["approved"] = "2";
                    htOut["REJECT"] = "REJECT";
                    successMsg = "Reimbursement attachment rejected successfully.";
                }
                obj.Update(htOut);
                // Only the first failure's message is kept; later entries are still processed.
                if (obj.ResultType != Enums.Result.Success && failMsg == "") failMsg = Conversion.C.IsBlank(obj.ExceptionMsg) ? obj.Message : obj.ExceptionMsg;
            }
            // Overall success needs no recorded failure and a successful last Update. successMsg
            // reflects only the last entry's action, so a mixed batch reports that one action.
            objResult.IsSuccess = (obj.ResultType == Enums.Result.Success) && failMsg == "";
            objResult.Message = (objResult.IsSuccess ? successMsg : failMsg != "" ? failMsg : Conversion.C.IsBlank(obj.ExceptionMsg) ? obj.Message : obj.ExceptionMsg);

            var jsonresult = "mycallback(" + js.Serialize(objResult) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(jsonresult).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(jsonresult);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Runs the same batch as AttachmentAuthorisation, with DBName and credentials added to the
        /// JSON. After a successful login, each entry also carries CompanyID and EmployeeID and
        /// uses Type AttachmentApprovalWithoutSession.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void AttachmentAuthorisationWithoutSession(string AttachmentData)
        {
            string successMsg = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            ReimbursementResult objResult = new ReimbursementResult();
            IModel obj = new M_WF_Reimbursement();
            Dictionary<string, object> result = js.Deserialize<Dictionary<string, object>>(AttachmentData);
            int ReimID = Conversion.C.Int(result["ReimID"]);
            string connectionString = "";
            string failMsg = "";
            bool g_result = false;
            int userId = 0;
            int companyId = 0;
            int loginUserId = 0;
            if (AppManager.MultiDatabase) AppManager.CurrentDatabase = Conversion.C.Str(result["DBName"]);
            connectionString = AppManager.ConnectionStringOf(Conversion.C.Str(result["DBName"]));
            DAL.MSDataTier dt = new DAL.MSDataTier(connectionString);
            HybridDictionary appLoginHashTable = new HybridDictionary();
            appLoginHashTable["Type"] = "CheckLogIn";
            appLoginHashTable["Mode"] = "D";
            appLoginHashTable["DBName"] = Conversion.C.Str(result["DBName"]);
            appLoginHashTable["CompanyCode"] = Conversion.C.Str(result["CompanyCode"]);
            appLoginHashTable["LoginName"] = Conversion.C.Str(result["LoginName"]);
            appLoginHashTable["LoginPassword"] = Conversion.C.Str(result["LoginPassword"]);
            appLoginHashTable["ModuleName"] = "ESS";
            appLoginHashTable["FromMobileApp"] = true;
            appLoginHashTable["WithSession"] = false;
            IModel objU = new M_Login();
            objU.Load(appLoginHashTable);
            if (objU.ResultType == Enums.Result.Success)
            {
                g_result = true;
                DataTable dtDetails = (DataTable)objU.DataSource;
                userId = Conversion.C.Int(dtDetails.Rows[0]["employee_pid"]);
                companyId = Conversion.C.Int(dtDetails.Rows[0]["company_fid"]);
                loginUserId = Conversion.C.Int(dtDetails.Rows[0]["user_pid"]);
            }
            // After a failed login no entry is processed. The result then comes from the unused
            // model's ResultType, with an empty successMsg.
            if (g_result)
            {
                HybridDictionary htOut = new HybridDictionary();
                var attachData = (Dictionary<string, object>)result[Conversion.C.Str(ReimID)];
                for (int i = 0; i < attachData.Count; i++)
                {
                    htOut.Clear();
                    var resO = (Dictionary<string, object>)attachData[Conversion.C.Str(i)];
                    htOut["AttachmentPid"] = Conversion.C.Str(resO["AttachmentPid"]);
                    htOut["ResultType"] = "Action";
                    string action = Conversion.C.Str(resO["Action"]).ToLower();
                    htOut["Type"] = "AttachmentApprovalWithoutSession";
                    htOut["TmpReimID"] = 0;
                    htOut["Mode"] = "D";
                    htOut["SH"] = "0";
                    htOut["CompanyID"] = companyId;
                    htOut["EmployeeID"] = userId;
                    HybridDictionary SalHead = new HybridDictionary();
                    SalHead.Add(Conversion.C.Str(htOut["AttachmentPid"]), Conversion.C.Str(resO["SalaryHeadID"]));
                    htOut["SH"] = SalHead;
                    htOut["SalaryHeadAttachment"] = Conversion.C.Str(resO["SalaryHeadID"]);
                    htOut["GetDate"] = System.DateTime.Now.ToString("yyyy-MM-dd");
                    if (action == "ACCEPT".ToLower())
                    {
                        htOut["approved"] = "1";
                        htOut["ACCEPT"] = "ACCEPT";
                        successMsg = "Reimbursement attachment accepted successfully.";
                    }
                    else if (action == "REJECT".ToLower())
                    {
                        htOut["approved"] = "2";
                        htOut["REJECT"] = "REJECT";
                        successMsg = "Reimbursement attachment rejected successfully.";
                    }
                    obj.Update(htOut);
                    if (obj.ResultType != Enums.Result.Success && failMsg == "") failMsg = Conversion.C.IsBlank(obj.ExceptionMsg) ? obj.Message : obj.ExceptionMsg;
                }
            }
            objResult.IsSuccess = (obj.ResultType == Enums.Result.Success) && failMsg == "";
            objResult.Message = (objResult.IsSuccess ? successMsg : failMsg != "" ? failMsg : Conversion.C.IsBlank(obj.ExceptionMsg) ? obj.Message : obj.ExceptionMsg);
            var jsonresult = "mycallback(" + js.Serialize(objResult) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(jsonresult).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(jsonresult);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Accepts, rejects or cancels a whole claim. The JSON carries ID, SalaryHeadID and Action,
        /// plus SanctionedAmount for accept. The shared Users.ModuleName is set to ESS before any
        /// model call. Any other action leaves objResult at its defaults, IsSuccess false and
        /// Message null.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void ReimAuthorisation(string ReimAuthData)
        {
            string successMsg = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            ReimbursementResult objResult = new ReimbursementResult();
            IModel obj = new M_WF_Reimbursement();
            HybridDictionary htOut = js.Deserialize<HybridDictionary>(ReimAuthData);
            string action = Conversion.C.Str(htOut["Action"]).ToLower();
            // SH maps the claim id to its salary head id, the same id-keyed shape the attachment
            // methods use.
            HybridDictionary SalHead = new HybridDictionary();
            SalHead.Add(Conversion.C.Str(htOut["ID"]), Conversion.C.Str(htOut["SalaryHeadID"]));
            htOut["SH"] = SalHead;
            htOut["ModuleName"] = "ESS";
            EasyPay.Users.ModuleName = "ESS";
            // Accept is two-stage: a CheckAttachment Update on the same model must succeed before
            // AcceptREM runs. If it fails, the model's Message is returned and nothing is
            // accepted.
            if (action == "Accept".ToLower())
            {
                HybridDictionary CheckHash = new HybridDictionary();
                CheckHash["ID"] = Conversion.C.Str(htOut["ID"]);
                CheckHash["Mode"] = "D";
                CheckHash["Type"] = "CheckAttachment";
                CheckHash["TmpReimID"] = Conversion.C.Str(htOut["ID"]);
                obj.Update(CheckHash);
                if (obj.ResultType == Enums.Result.Success)
                {
                    HybridDictionary SanHead = new HybridDictionary();
                    // SanAmount maps the claim id to the sanctioned amount; for example, ID 42
                    // with 1200 gives {42: 1200}.
                    SanHead.Add(Conversion.C.Str(htOut["ID"]), Conversion.C.Dbl(htOut["SanctionedAmount"]));
                    htOut["SanAmount"] = SanHead;
                    htOut["Type"] = "AcceptREM";
                    obj.Update(htOut);
                    successMsg = "Reimbursement application accepted successfully.";
                    // ErrorMSG is read back from the dictionary after Update. A non-blank value
                    // overrides the model result, and the non-greedy pattern removes its HTML
                    // tags, so <b>Limit</b> exceeded becomes Limit exceeded.
                    if (!Conversion.C.IsBlank(htOut["ErrorMSG"]))
                    {
                        objResult.IsSuccess = false;
                        objResult.Message = System.Text.RegularExpressions.Regex.Replace(Conversion.C.Str(htOut["ErrorMSG"]), "<.*?>", string.Empty);
                    }
                    else
                    {
                        objResult.IsSuccess = (obj.ResultType == Enums.Result.Success);
                        objResult.Message = (obj.ResultType == Enums.Result.Success ? successMsg : Conversion.C.IsBlank(obj.ExceptionMsg) ? obj.Message : obj.ExceptionMsg);
                    }
                }
                else
                {
                    objResult.IsSuccess = false;
                    objResult.Message = obj.Message;
                }
            }
            else if (action == "Reject".ToLower())
            {
                // Reject and Cancel send the dictionary unchanged apart from Type, with no
                // attachment check first.
                htOut["Type"] = "RejectREM";
                obj.Update(htOut);
                successMsg = "Reimbursement application rejected successfully.";
                objResult.IsSuccess = (obj.ResultType == Enums.Result.Success);
                objResult.Message = (obj.ResultType == Enums.Result.Success ? successMsg : Conversion.C.IsBlank(obj.ExceptionMsg) ? obj.Message : obj.ExceptionMsg);
            }
            else if (action == "Cancel".ToLower())
            {
                htOut["Type"] = "CancelREM";
                obj.Update(htOut);
                successMsg = "Reimbursement application Cancel successfully.";
                objResult.IsSuccess = (obj.ResultType == Enums.Result.Success);
                objResult.Message = (obj.ResultType == Enums.Result.Success ? successMsg : Conversion.C.IsBlank(obj.ExceptionMsg) ? obj.Message : obj.ExceptionMsg);
            }
            var result = "mycallback(" + js.Serialize(objResult) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Credential-checked twin of ReimAuthorisation that adds identity from the login row to
        /// each request. The attachment check gets EmployeeID, CompanyID and UserID; accept and
        /// reject also get CompanyGroup, EmployeeCode and EmployeeName; cancel gets only
        /// EmployeeID. It sets no ModuleName, and a failed login answers with the default
        /// objResult.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void ReimAuthorisationWithoutSession(string ReimAuthData)
        {
            string successMsg = "";
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = js.Deserialize<HybridDictionary>(ReimAuthData);
            string connectionString = "";
            bool result = false;
            int userId = 0;
            int companyId = 0;
            int loginUserId = 0;
            string COMPANYGROUP = "";
            string username = "";
            string employeeName = "";
            if (AppManager.MultiDatabase) AppManager.CurrentDatabase = Conversion.C.Str(htOut["DBName"]);
            connectionString = AppManager.ConnectionStringOf(Conversion.C.Str(htOut["DBName"]));
            DAL.MSDataTier dt = new DAL.MSDataTier(connectionString);
            HybridDictionary appLoginHashTable = new HybridDictionary();
            appLoginHashTable["Type"] = "CheckLogIn";
            appLoginHashTable["Mode"] = "D";
            appLoginHashTable["DBName"] = Conversion.C.Str(htOut["DBName"]);
            appLoginHashTable["CompanyCode"] = Conversion.C.Str(htOut["CompanyCode"]);
            appLoginHashTable["LoginName"] = Conversion.C.Str(htOut["LoginName"]);
            appLoginHashTable["LoginPassword"] = Conversion.C.Str(htOut["LoginPassword"]);
            appLoginHashTable["ModuleName"] = "ESS";
            appLoginHashTable["FromMobileApp"] = true;
            appLoginHashTable["WithSession"] = false;
            IModel obj = new M_Login();
            obj.Load(appLoginHashTable);
            if (obj.ResultType == Enums.Result.Success)
            {
                result = true;
                DataTable dtDetails = (DataTable)obj.DataSource;
                userId = Conversion.C.Int(dtDetails.Rows[0]["employee_pid"]);
                companyId = Conversion.C.Int(dtDetails.Rows[0]["company_fid"]);
                loginUserId = Conversion.C.Int(dtDetails.Rows[0]["user_pid"]);
                COMPANYGROUP = Conversion.C.Str(dtDetails.Rows[0]["companygroup"]);
                username = Conversion.C.Str(dtDetails.Rows[0]["employeecode"]);
                employeeName = Conversion.C.Str(dtDetails.Rows[0]["employeename"]);
            }
            ReimbursementResult objResult = new ReimbursementResult();
            IModel objU = new M_WF_Reimbursement();
            if (result)
            {
                string action = Conversion.C.Str(htOut["Action"]).ToLower();
                HybridDictionary SalHead = new HybridDictionary();
                SalHead.Add(Conversion.C.Str(htOut["ID"]), Conversion.C.Str(htOut["SalaryHeadID"]));
                htOut["SH"] = SalHead;
                // As in ReimAuthorisation, AcceptREMWithoutSession runs only after
                // CheckAttachmentWithoutSession succeeds on the same model.
                if (action == "Accept".ToLower())
                {
                    HybridDictionary CheckHash = new HybridDictionary();
                    CheckHash["ID"] = Conversion.C.Str(htOut["ID"]);
                    CheckHash["Mode"] = "D";
                    CheckHash["Type"] = "CheckAttachmentWithoutSession";
                    CheckHash["TmpReimID"] = Conversion.C.Str(htOut["ID"]);
                    CheckHash["EmployeeID"] = userId;
                    CheckHash["CompanyID"] = companyId;
                    CheckHash["UserID"] = loginUserId;
                    objU.Update(CheckHash);
                    if (objU.ResultType == Enums.Result.Success)
                    {
                        HybridDictionary SanHead = new HybridDictionary();
                        SanHead.Add(Conversion.C.Str(htOut["ID"]), Conversion.C.Dbl(htOut["SanctionedAmount"]));
                        htOut["SanAmount"] = SanHead;
                        htOut["Type"] = "AcceptREMWithoutSession";
                        htOut["EmployeeID"] = userId;
                        htOut["CompanyID"] = companyId;
                        htOut["UserID"] = loginUserId;
                        htOut["CompanyGroup"] = COMPANYGROUP;
                        htOut["EmployeeCode"] = username;
                        htOut["EmployeeName"] = employeeName;
                        objU.Update(htOut);
                        successMsg = "Reimbursement application accepted successfully.";
                        // A non-blank ErrorMSG left in htOut by Update wins over the model result,
                        // with HTML tags stripped.
                        if (!Conversion.C.IsBlank(htOut["ErrorMSG"]))
                        {
                            objResult.IsSuccess = false;
                            objResult.Message = System.Text.RegularExpressions.Regex.Replace(Conversion.C.Str(htOut["ErrorMSG"]), "<.*?>", string.Empty);
                        }
                        else
                        {
                            objResult.IsSuccess = (objU.ResultType == Enums.Result.Success);
                            objResult.Message = (objU.ResultType == Enums.Result.Success ? successMsg : Conversion.C.IsBlank(objU.ExceptionMsg) ? objU.Message : objU.ExceptionMsg);
                        }
                    }
                    else
                    {
                        objResult.IsSuccess = false;
                        objResult.Message = objU.Message;
                    }
                }
                else if (action == "Reject".ToLower())
                {
                    htOut["Type"] = "RejectREMWithoutSession";
                    htOut["EmployeeID"] = userId;
                    htOut["CompanyID"] = companyId;
                    htOut["UserID"] = loginUserId;
                    htOut["CompanyGroup"] = COMPANYGROUP;
                    htOut["EmployeeCode"] = username;
                    htOut["EmployeeName"] = employeeName;
                    objU.Update(htOut);
                    successMsg = "Reimbursement application rejected successfully.";
                    objResult.IsSuccess = (objU.ResultType == Enums.Result.Success);
                    objResult.Message = (objU.ResultType == Enums.Result.Success ? successMsg : Conversion.C.IsBlank(objU.ExceptionMsg) ? objU.Message : objU.ExceptionMsg);
                }
                else if (action == "Cancel".ToLower())
                {
                    htOut["Type"] = "CancelREMWithoutSession";
                    htOut["EmployeeID"] = userId;
                    objU.Update(htOut);
                    successMsg = "Reimbursement application Cancel successfully.";
                    objResult.IsSuccess = (objU.ResultType == Enums.Result.Success);
                    objResult.Message = (objU.ResultType == Enums.Result.Success ? successMsg : Conversion.C.IsBlank(objU.ExceptionMsg) ? objU.Message : objU.ExceptionMsg);
                }
                
            }           
            var jsonresult = "mycallback(" + js.Serialize(objResult) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(jsonresult).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(jsonresult);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Lists claims in three buckets for the session user, using the ShowREM data set with
        /// IsAuth 1 and an empty RGCODE. Mode my reads the first table, where pending means SUBMIT
        /// with SEND; any other mode reads the third table, where pending means SUBMIT with
        /// RECEIVE. Approved and rejected use ACCEPT or REJECT with RECEIVE in both cases. The DAO
        /// error text and the SQL stored in GetCurrentSql are logged.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetReimbursementList(string reimInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            LogWriter objLog = new LogWriter("Reimbursement");
            objLog.LogWrite("GetReimbursementList Start");
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(reimInfo);
            htOut = new HybridDictionary();
            htOut["Mode"] = "D";
            htOut["Type"] = "ShowREM";
            htOut["IsAuth"] = "1";
            htOut["RGCODE"] = "";
            EasyPay.Model.DAO.IDao objDao = new EasyPay.Model.DAO.MsSql.WF_Reimbursement();
            string ex = "";
            // The buckets start as the literal text [], so the envelope stays valid JSON when the
            // data set is null.
            string pending = "[]";
            string approved = "[]";
            string rejected = "[]";
            objLog.LogWrite("GetReimbursementList before dataset");
            DataSet dsData = objDao.SelectDataSet(htOut, out ex);
            objLog.LogWrite("GetReimbursementList query exception : " + ex);
            objLog.LogWrite("GetReimbursementList query ## " + Conversion.C.Str(htOut["GetCurrentSql"]) + " ##");
            if (dsData != null)
            {
                if (Conversion.C.Str(Info["Mode"]).ToLower() == "my")
                {
                    DataTable dtData = dsData.Tables[0];
                    // All three filters reuse one DefaultView. Each RowFilter replaces the
                    // previous one, and ToTable snapshots the matching rows before the next
                    // assignment, so each filter must stay paired with its ToTable.
                    dtData.DefaultView.RowFilter = "action = 'SUBMIT' and subaction = 'SEND'";
                    pending=js.Serialize(GetList("my", "SUBMIT", dtData.DefaultView.ToTable()));
                    // The logged count is that of the view still under the filter just serialized.
                    objLog.LogWrite("GetReimbursementList submit count : " +  dtData.DefaultView.Count);
                    dtData.DefaultView.RowFilter = "action = 'ACCEPT' and subaction = 'RECEIVE'";
                    approved = js.Serialize(GetList("my", "ACCEPT", dtData.DefaultView.ToTable()));
                    objLog.LogWrite("GetReimbursementList accept count : " +  dtData.DefaultView.Count);
                    dtData.DefaultView.RowFilter = "action = 'REJECT' and subaction = 'RECEIVE'";
                    rejected = js.Serialize(GetList("my", "REJECT", dtData.DefaultView.ToTable()));
                    objLog.LogWrite("GetReimbursementList reject count : " +  dtData.DefaultView.Count);
                }
                else
                {
                    // Outside my mode, the third table of the data set is used and a pending claim
                    // is one received with action SUBMIT.
                    DataTable dtData = dsData.Tables[2];
                    dtData.DefaultView.RowFilter = "action = 'SUBMIT' and subaction = 'RECEIVE'";
                    pending = js.Serialize(GetList("", "SUBMIT", dtData.DefaultView.ToTable()));
                    dtData.DefaultView.RowFilter = "action = 'ACCEPT' and subaction = 'RECEIVE'";
                    approved = js.Serialize(GetList("", "ACCEPT", dtData.DefaultView.ToTable()));
                    dtData.DefaultView.RowFilter = "action = 'REJECT' and subaction = 'RECEIVE'";
                    rejected = js.Serialize(GetList("", "REJECT", dtData.DefaultView.ToTable()));
                }
            }

            objLog.LogWrite("GetReimbursementList service complete ");
            // The buckets are already serialized, so they are spliced in as raw JSON arrays rather
            // than serialized a second time.
            var result = "mycallback({" + js.Serialize("Pending") + ":" + pending + "," + js.Serialize("Approved") + ":" + approved + "," + js.Serialize("Rejected") + ":" + rejected + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Returns the same buckets as GetReimbursementList for a caller identified by credentials
        /// in reimInfo. It passes employee_pid, company_fid, user_pid and companygroup from the
        /// login row to ShowREMWithoutSession. The login also carries HasCompanyID false,
        /// CurrentDatabase is set even without multiple databases, and nothing is logged.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetReimbursementListWithoutSession(string reimInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(reimInfo);

            string connectionString = "";
            bool result = false;
            int userId = 0;
            int companyId = 0;
            int loginUserId = 0;
            string COMPANYGROUP = "";
            string pending = "[]"; 
            string approved = "[]"; 
            string rejected = "[]";
            if (AppManager.MultiDatabase) AppManager.CurrentDatabase = Conversion.C.Str(Info["DBName"]);
            connectionString = AppManager.ConnectionStringOf(Conversion.C.Str(Info["DBName"]));
            DAL.MSDataTier dt = new DAL.MSDataTier(connectionString);
            HybridDictionary appLoginHashTable = new HybridDictionary();
            appLoginHashTable["Type"] = "CheckLogIn";
            appLoginHashTable["Mode"] = "D";
            appLoginHashTable["DBName"] = Conversion.C.Str(Info["DBName"]);
            appLoginHashTable["CompanyCode"] = Conversion.C.Str(Info["CompanyCode"]);
            appLoginHashTable["HasCompanyID"] = false;
            appLoginHashTable["LoginName"] = Conversion.C.Str(Info["LoginName"]);
            appLoginHashTable["LoginPassword"] = Conversion.C.Str(Info["LoginPassword"]);
            appLoginHashTable["ModuleName"] = "ESS";
            appLoginHashTable["FromMobileApp"] = true;
            appLoginHashTable["WithSession"] = false;
            AppManager.CurrentDatabase = Conversion.C.Str(Info["DBName"]);
            IModel obj = new M_Login();
            obj.Load(appLoginHashTable);
            if (obj.ResultType == Enums.Result.Success)
            {
                result = true;
                DataTable dtDetails = (DataTable)obj.DataSource;
                userId = Conversion.C.Int(dtDetails.Rows[0]["employee_pid"]);
                companyId = Conversion.C.Int(dtDetails.Rows[0]["company_fid"]);
                loginUserId = Conversion.C.Int(dtDetails.Rows[0]["user_pid"]);
                COMPANYGROUP = Conversion.C.Str(dtDetails.Rows[0]["companygroup"]);
            }
            if (result)
            {
                htOut = new HybridDictionary();
                htOut["Mode"] = "D";
                htOut["Type"] = "ShowREMWithoutSession";
                htOut["IsAuth"] = "1";
                htOut["RGCODE"] = "";
                htOut["employee_pid"] = userId;
                htOut["company_fid"] = companyId;
                htOut["user_pid"] = loginUserId;
                htOut["companygroup"] = COMPANYGROUP;
                EasyPay.Model.DAO.IDao objDao = new EasyPay.Model.DAO.MsSql.WF_Reimbursement();
                string ex = "";
                DataSet dsData = objDao.SelectDataSet(htOut, out ex);
                if (dsData != null)
                {
                    if (Conversion.C.Str(Info["Mode"]).ToLower() == "my")
                    {
                        DataTable dtData = dsData.Tables[0];
                        dtData.DefaultView.RowFilter = "action = 'SUBMIT' and subaction = 'SEND'";
                        pending = js.Serialize(GetList("my", "SUBMIT", dtData.DefaultView.ToTable()));
                        dtData.DefaultView.RowFilter = "action = 'ACCEPT' and subaction = 'RECEIVE'";
                        approved = js.Serialize(GetList("my", "ACCEPT", dtData.DefaultView.ToTable()));
                        dtData.DefaultView.RowFilter = "action = 'REJECT' and subaction = 'RECEIVE'";
                        rejected = js.Serialize(GetList("my", "REJECT", dtData.DefaultView.ToTable()));
                    }
                    else
                    {
                        DataTable dtData = dsData.Tables[2];
                        dtData.DefaultView.RowFilter = "action = 'SUBMIT' and subaction = 'RECEIVE'";
                        pending = js.Serialize(GetList("", "SUBMIT", dtData.DefaultView.ToTable()));
                        dtData.DefaultView.RowFilter = "action = 'ACCEPT' and subaction = 'RECEIVE'";
                        approved = js.Serialize(GetList("", "ACCEPT", dtData.DefaultView.ToTable()));
                        dtData.DefaultView.RowFilter = "action = 'REJECT' and subaction = 'RECEIVE'";
                        rejected = js.Serialize(GetList("", "REJECT", dtData.DefaultView.ToTable()));
                    }
                }
            }
            var jsonresult = "mycallback({" + js.Serialize("Pending") + ":" + pending + "," + js.Serialize("Approved") + ":" + approved + "," + js.Serialize("Rejected") + ":" + rejected + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(jsonresult).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(jsonresult);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Maps each row of a filtered claim table to a ReimbursementItem and composes ReimDetails,
        /// a display sentence that can contain HTML line breaks. mode my changes only the submit
        /// wording, while action both names the bucket and supplies the verb. Although marked as a
        /// WebMethod, it is called directly by the list methods above.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public List<ReimbursementItem> GetList(string mode, string action, DataTable dtData)
        {
            List<ReimbursementItem> List = new List<ReimbursementItem>();
            ReimbursementItem ris = null;
            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                DataRow dr = dtData.Rows[i];
                ris = new ReimbursementItem();
                ris.EmpID = Conversion.C.Int(dr["employeeid"]);
                ris.ReimID = Conversion.C.Int(dr["Reimbursement_pid"]);
                // Claim dates are returned as text in the dd MMM yyyy pattern: two-digit day,
                // abbreviated month, four-digit year.
                ris.ClaimDate = Conversion.C.Date(dr["claimdate"]).ToString("dd MMM yyyy");
                ris.SalaryHeadID = Conversion.C.Int(dr["salaryhead_pid"]);
                ris.SalaryHeadName = Conversion.C.Str(dr["salaryheadname"]);
                ris.Level = Conversion.C.Int(dr["level"]);
                ris.ClaimAmount = Conversion.C.Dbl(dr["ClaimedAmount"]);
                ris.ReimYearID = Conversion.C.Int(dr["reimbursementyear_fid"]);
                ris.TDSYearID = Conversion.C.Int(dr["tdsyear_fid"]);
                ris.CostCenterID = Conversion.C.Int(dr["costcenter_fid"]);
                ris.ExpenseCount = Conversion.C.Int(dr["detailscount"]);
                ris.AttachmentCount = Conversion.C.Int(dr["docscount"]);
                ris.SanctionedAmount = Conversion.C.Dbl(dr["sanctionedamount"]);
                string details = "Reimbursement application";
                // For submit, own claims read is submitted for claim amount Rs. and others read is
                // received. Other actions append ed to the lower-cased action, so ACCEPT gives is
                // accepted and REJECT gives is rejected.
                if (action.ToLower() == "submit")
                {
                    if (mode.ToLower() == "my")
                        details = details + " is submitted for claim amount Rs. " + Conversion.C.Dbl(dr["ClaimedAmount"]);
                    else
                        details = details + " is received for claim amount Rs. " + Conversion.C.Dbl(dr["ClaimedAmount"]);
                }
                else
                    details = details + " is " + action.ToLower() + "ed for claim amount Rs. " + Conversion.C.Dbl(dr["ClaimedAmount"]);                
                // Own submitted claims say to followed by empname, and every other case says by.
                // Example: action ACCEPT with amount 1500 gives Reimbursement application is
                // accepted for claim amount Rs. 1500 by, then the empname value.
                if (action.ToLower() == "submit")
                {
                    if (mode.ToLower() == "my")
                        details = details + " to " + Conversion.C.Str(dr["empname"]);
                    else
                        details = details + " by " + Conversion.C.Str(dr["empname"]);
                }
                else
                    details = details + " by " + Conversion.C.Str(dr["empname"]);
                // The period and place lines appear only when their start value is present, and
                // the end part only when it is present too. Each line starts with a <br/> tag, and
                // period dates use MMM dd without a year.
                string prd = "";
                if (!Conversion.C.IsBlank(dr["periodfrom"]))
                {
                    prd = "<br/>For period " + Conversion.C.Date(dr["periodfrom"]).ToString("MMM dd");
                    if (!Conversion.C.IsBlank(dr["periodto"]))
                        prd = prd + " to " + Conversion.C.Date(dr["periodto"]).ToString("MMM dd");
                }
                string plc = "";
                if (!Conversion.C.IsBlank(dr["placefrom"]))
                {
                    plc = "<br/>From place " + Conversion.C.Str(dr["placefrom"]);
                    if (!Conversion.C.IsBlank(dr["placeto"]))
                        plc = plc + " to " + Conversion.C.Str(dr["placeto"]);
                }
                ris.ReimDetails = details + prd + plc;
                List.Add(ris);
            }
            return List;
        }

        /// <summary>
        /// Returns the stored expense lines of one claim, whose ID comes from the JSON, using the
        /// DAO's GetReimExpenseList query. Each row becomes an ExpenseItem with its date as dd MMM
        /// yyyy text, inside mycallback({"Expense":[...]}).
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExpenseList(string expInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(expInfo);
            List<ExpenseItem> List = new List<ExpenseItem>();
            htOut = new HybridDictionary();
            htOut["Mode"] = "D";
            htOut["Type"] = "GetReimExpenseList";
            htOut["ReimID"] = Info["ID"];
            EasyPay.Model.DAO.IDao objDao = new EasyPay.Model.DAO.MsSql.WF_Reimbursement();
            string ex = "";
            DataTable dtData = objDao.SelectData(htOut, out ex);
            ExpenseItem et = null;
            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                DataRow dr = dtData.Rows[i];
                et = new ExpenseItem();
                et.ExpenseID = Conversion.C.Int(dr["reim_detail_pid"]);
                et.ExpDate = Conversion.C.Date(dr["expensedate"]).ToString("dd MMM yyyy");
                et.ExpTitle = Conversion.C.Str(dr["expensename"]);
                et.FormLocation = Conversion.C.Str(dr["fromlocation"]);
                et.ToLocation = Conversion.C.Str(dr["tolocation"]);
                et.Amount = Conversion.C.Dbl(dr["amount"]);
                et.Narration = Conversion.C.Str(dr["narration"]);
                List.Add(et);
            }
            var result = "mycallback({" + js.Serialize("Expense") + ":" + js.Serialize(List) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Credential-checked twin of GetExpenseList that adds UserID and CompanyID from the login
        /// row to the GetReimExpenseListWithoutSession query. A failed login returns an empty
        /// Expense array.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetExpenseListWithoutSession(string expInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(expInfo);
            List<ExpenseItem> List = new List<ExpenseItem>();
            htOut = new HybridDictionary();
            htOut["Mode"] = "D";
            htOut["Type"] = "GetReimExpenseListWithoutSession";
            htOut["ReimID"] = Info["ID"];
            int userId = 0;
            int companyId = 0;
            int loginUserId = 0;
            string connectionString = "";
            bool result = false;
            if (AppManager.MultiDatabase) AppManager.CurrentDatabase = Conversion.C.Str(Info["DBName"]);
            connectionString = AppManager.ConnectionStringOf(Conversion.C.Str(Info["DBName"]));
            DAL.MSDataTier dt = new DAL.MSDataTier(connectionString);
            HybridDictionary appLoginHashTable = new HybridDictionary();
            appLoginHashTable["Type"] = "CheckLogIn";
            appLoginHashTable["Mode"] = "D";
            appLoginHashTable["DBName"] = Conversion.C.Str(Info["DBName"]);
            appLoginHashTable["CompanyCode"] = Conversion.C.Str(Info["CompanyCode"]);
            appLoginHashTable["HasCompanyID"] = false;
            appLoginHashTable["LoginName"] = Conversion.C.Str((Info["LoginName"]));
            appLoginHashTable["LoginPassword"] = Conversion.C.Str((Info["LoginPassword"]));
            appLoginHashTable["ModuleName"] = "ESS";
            appLoginHashTable["FromMobileApp"] = true;
            appLoginHashTable["WithSession"] = false;
            IModel obj = new M_Login();
            obj.Load(appLoginHashTable);
            if (obj.ResultType == Enums.Result.Success)
            {
                result = true;
                DataTable dtDetails = (DataTable)obj.DataSource;
                userId = Conversion.C.Int(dtDetails.Rows[0]["employee_pid"]);
                companyId = Conversion.C.Int(dtDetails.Rows[0]["company_fid"]);
                loginUserId = Conversion.C.Int(dtDetails.Rows[0]["user_pid"]);
            }
            if (result)
            {
                htOut["UserID"] = loginUserId;
                htOut["CompanyID"] = companyId;
                EasyPay.Model.DAO.IDao objDao = new EasyPay.Model.DAO.MsSql.WF_Reimbursement();
                string ex = "";
                DataTable dtData = objDao.SelectData(htOut, out ex);
                ExpenseItem et = null;
                for (int i = 0; i < dtData.Rows.Count; i++)
                {
                    DataRow dr = dtData.Rows[i];
                    et = new ExpenseItem();
                    et.ExpenseID = Conversion.C.Int(dr["reim_detail_pid"]);
                    et.ExpDate = Conversion.C.Date(dr["expensedate"]).ToString("dd MMM yyyy");
                    et.ExpTitle = Conversion.C.Str(dr["expensename"]);
                    et.FormLocation = Conversion.C.Str(dr["fromlocation"]);
                    et.ToLocation = Conversion.C.Str(dr["tolocation"]);
                    et.Amount = Conversion.C.Dbl(dr["amount"]);
                    et.Narration = Conversion.C.Str(dr["narration"]);
                    List.Add(et);
                }
            }
            var jsonresult = "mycallback({" + js.Serialize("Expense") + ":" + js.Serialize(List) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(jsonresult).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(jsonresult);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Lists the documents of one claim through LoadAttachment. Besides the rows, the DAO
        /// leaves a CheckAttach table in the request dictionary. When that table has rows, Approved
        /// is true for each document whose myapproved is non-zero; when it is empty, every document
        /// reports Approved false.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetAttachmentList(string atchInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(atchInfo);
            List<AttachmentItem> List = new List<AttachmentItem>();
            htOut = new HybridDictionary();
            htOut["Mode"] = "D";
            htOut["Type"] = "LoadAttachment";
            htOut["ID"] = Info["ID"];
            EasyPay.Model.DAO.IDao objDao = new EasyPay.Model.DAO.MsSql.WF_Reimbursement();
            string ex = "";
            DataTable dtData = objDao.SelectData(htOut, out ex);
            AttachmentItem et = null;
            DataTable dtBool = (DataTable)htOut["CheckAttach"];
            bool ActionBool = true;
            if (!(dtBool.Rows.Count > 0)) ActionBool = false;
            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                DataRow dr = dtData.Rows[i];
                et = new AttachmentItem();
                et.AttachmentID = Conversion.C.Int(dr["reimbursement_document_pid"]);
                et.AttachName = Conversion.C.Str(dr["documentname"]);
                et.Description = Conversion.C.Str(dr["documentdescription"]);
                et.Approved = ActionBool && Conversion.C.Int(dr["myapproved"]) != 0;
                // myapproved values 0, 1 and 2 map to Submitted, Accepted and Rejected; any other
                // value leaves Status null. ActionDate is filled, as MMM dd, only when actiondate
                // is present.
                if (Conversion.C.Int(dr["myapproved"]) == 0) et.Status = "Submitted";
                if (Conversion.C.Int(dr["myapproved"]) == 1) et.Status = "Accepted";
                if (Conversion.C.Int(dr["myapproved"]) == 2) et.Status = "Rejected";
                if (!Conversion.C.IsBlank(dr["actiondate"])) et.ActionDate = Conversion.C.Date(dr["actiondate"]).ToString("MMM dd");
                et.EmpName = Conversion.C.Str(dr["empname"]);
                List.Add(et);
            }
            var result = "mycallback({" + js.Serialize("AttachmentList") + ":" + js.Serialize(List) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Credential-checked twin of GetAttachmentList. UserID and CompanyID from the login row go
        /// into LoadAttachmentWithoutSession, and the same CheckAttach and myapproved rules shape
        /// each item.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetAttachmentListWithoutSession(string atchInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary htOut = new HybridDictionary();
            Dictionary<string, string> Info = js.Deserialize<Dictionary<string, string>>(atchInfo);
            List<AttachmentItem> List = new List<AttachmentItem>();
            htOut = new HybridDictionary();
            htOut["Mode"] = "D";
            htOut["Type"] = "LoadAttachmentWithoutSession";
            htOut["ID"] = Info["ID"];
            int userId = 0;
            int companyId = 0;
            int loginUserId = 0;
            string connectionString = "";
            bool result = false;
            if (AppManager.MultiDatabase) AppManager.CurrentDatabase = Conversion.C.Str(Info["DBName"]);
            connectionString = AppManager.ConnectionStringOf(Conversion.C.Str(Info["DBName"]));
            DAL.MSDataTier dt = new DAL.MSDataTier(connectionString);
            HybridDictionary appLoginHashTable = new HybridDictionary();
            appLoginHashTable["Type"] = "CheckLogIn";
            appLoginHashTable["Mode"] = "D";
            appLoginHashTable["DBName"] = Conversion.C.Str(Info["DBName"]);
            appLoginHashTable["CompanyCode"] = Conversion.C.Str(Info["CompanyCode"]);
            appLoginHashTable["HasCompanyID"] = false;
            appLoginHashTable["LoginName"] = Conversion.C.Str((Info["LoginName"]));
            appLoginHashTable["LoginPassword"] = Conversion.C.Str((Info["LoginPassword"]));
            appLoginHashTable["ModuleName"] = "ESS";
            appLoginHashTable["FromMobileApp"] = true;
            appLoginHashTable["WithSession"] = false;
            IModel obj = new M_Login();
            obj.Load(appLoginHashTable);
            if (obj.ResultType == Enums.Result.Success)
            {
                result = true;
                DataTable dtDetails = (DataTable)obj.DataSource;
                userId = Conversion.C.Int(dtDetails.Rows[0]["employee_pid"]);
                companyId = Conversion.C.Int(dtDetails.Rows[0]["company_fid"]);
                loginUserId = Conversion.C.Int(dtDetails.Rows[0]["user_pid"]);
            }
            if (result)
            {
                htOut["UserID"] = loginUserId;
                htOut["CompanyID"] = companyId;
                EasyPay.Model.DAO.IDao objDao = new EasyPay.Model.DAO.MsSql.WF_Reimbursement();
                string ex = "";
                DataTable dtData = objDao.SelectData(htOut, out ex);
                AttachmentItem et = null;
                DataTable dtBool = (DataTable)htOut["CheckAttach"];
                bool ActionBool = true;
                if (!(dtBool.Rows.Count > 0)) ActionBool = false;
                for (int i = 0; i < dtData.Rows.Count; i++)
                {
                    DataRow dr = dtData.Rows[i];
                    et = new AttachmentItem();
                    et.AttachmentID = Conversion.C.Int(dr["reimbursement_document_pid"]);
                    et.AttachName = Conversion.C.Str(dr["documentname"]);
                    et.Description = Conversion.C.Str(dr["documentdescription"]);
                    et.Approved = ActionBool && Conversion.C.Int(dr["myapproved"]) != 0;
                    if (Conversion.C.Int(dr["myapproved"]) == 0) et.Status = "Submitted";
                    if (Conversion.C.Int(dr["myapproved"]) == 1) et.Status = "Accepted";
                    if (Conversion.C.Int(dr["myapproved"]) == 2) et.Status = "Rejected";
                    if (!Conversion.C.IsBlank(dr["actiondate"])) et.ActionDate = Conversion.C.Date(dr["actiondate"]).ToString("MMM dd");
                    et.EmpName = Conversion.C.Str(dr["empname"]);
                    List.Add(et);
                }
            }
            var jsonresult = "mycallback({" + js.Serialize("AttachmentList") + ":" + js.Serialize(List) + "})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(jsonresult).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(jsonresult);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Copies one stored reimbursement document, whose FileID comes from the JSON, into a
        /// uniquely named file under view/temp in the application folder and returns that file's
        /// name. The result starts as Success false with Error File not found., which is what comes
        /// back when no row or a blank actualname is found. The body is a plain serialized
        /// ReimDocumentResult, without the mycallback wrapper or the clear, length and
        /// CompleteRequest steps.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void DownloadReimAttachedDocument(string docInfo)
        {
            LogWriter objLog = new LogWriter("DownloadAttachment");
            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<string, string> RInfo = js.Deserialize<Dictionary<string, string>>(docInfo.ToString());
            ReimDocumentResult objReimDocResult = new ReimDocumentResult();
            objReimDocResult.Success = false;
            objReimDocResult.Error = "File not found.";

            try
            {
                HybridDictionary htOut = new HybridDictionary();
                htOut["Mode"] = "D";
                htOut["Type"] = "PrintReimDocument";
                htOut["ID"] = RInfo["FileID"];
                htOut["FromMobileApp"] = true;
                htOut["DocType"] = "Reim";
                string connectionString = "";
                // The database defaults to AppManager.DatabaseName. With multiple databases the
                // request's DBName replaces it, and the empty catch keeps the default when DBName
                // is missing from the JSON.
                string dbName = AppManager.DatabaseName;
                if (AppManager.MultiDatabase)
                {
                    try
                    {
                        AppManager.CurrentDatabase = Conversion.C.Str(RInfo["DBName"]);
                        dbName = Conversion.C.Str(RInfo["DBName"]);
                    }
                    catch { }
                }
                connectionString = AppManager.ConnectionStringOf(dbName);
                objLog.LogWrite("download db conn : server=" + AppManager.ServerName + ";database=" + dbName);
                DAL.MSDataTier dt = new DAL.MSDataTier(connectionString);
                IModel obj = new M_WF_Reimbursement();
                obj.Load(htOut);
                objLog.LogWrite("download after query load: ");
                DataTable dtTmp = (DataTable)obj.DataSource;
                objLog.LogWrite("download after query load: " + (dtTmp == null ? 0 : dtTmp.Rows.Count));
                if (dtTmp != null && dtTmp.Rows.Count > 0)
                {
                    try
                    {
                        // Only the first returned row is used: document must hold a byte array,
                        // and actualname gives the stored file name.
                        byte[] buffer = (byte[])dtTmp.Rows[0]["document"];
                        string FileName = Conversion.C.Str(dtTmp.Rows[0]["actualname"]).Replace(" ", "_"); 
                        objLog.LogWrite("download File Name: " + FileName);
                        if (FileName != "")
                        {                            
                            string fileType = System.IO.Path.GetExtension(FileName);
                            string fileName = "";
                            // Example: actualname bill copy.pdf becomes bill_copy, followed by a
                            // 32-character GUID without hyphens and .pdf, so repeated downloads of
                            // one document write separate files.
                            string Path = System.Web.HttpRuntime.AppDomainAppPath + "view/temp/" + System.IO.Path.GetFileNameWithoutExtension(FileName) + Guid.NewGuid().ToString().Replace("-", "") + fileType;
                            fileName = Path;
                            objLog.LogWrite("download File path: " + Path);
                            File.WriteAllBytes(fileName, buffer);
                            // Only the bare generated file name goes into DownloadPath, not the
                            // full server path.
                            fileName = System.IO.Path.GetFileName(fileName);
                            objReimDocResult.Success = true;
                            objReimDocResult.DownloadPath = fileName;
                            objReimDocResult.Error = "File created successfully";
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while reading the row or writing the file lands here and
                        // replaces the default error with the exception message.
                        objReimDocResult.Error = ex.Message;
                        objLog.LogWrite("download Exception: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                objReimDocResult.Error = ex.Message;
                objLog.LogWrite("download Exception: " + ex.Message);
            }
            objLog.LogWrite("download service complete.");
            Context.Response.Write(js.Serialize(objReimDocResult));
        }
        /// <summary>
        /// Serialized shape of one reimbursement group in the salary-head output. When ShowGroup is
        /// false, the only group has ReimGroupID -99 and ReimGroupName All.
        /// </summary>
        private class ReimGroup
        {
            public int ReimGroupID { get; set; }

            public string ReimGroupName { get; set; }

            public bool ShowGroup { get; set; }

            public string EmpOtherInfo { get; set; }

            /// <summary>
            /// Never empty in the output: a group without heads carries a single placeholder head
            /// with id 0.
            /// </summary>
            public List<SalaryHeads> SalaryHeadList { get; set; }
        }

        /// <summary>
        /// One claimable salary head, holding the input switches and claim window read from its row
        /// and the years and cost centers matched to its id.
        /// </summary>
        private class SalaryHeads
        {
            public int SalaryHeadID { get; set; }

            public string SalaryHeadName { get; set; }

            public bool EnablePeriod { get; set; }

            public bool EnablePlace { get; set; }

            public bool EnableDetail { get; set; }

            public bool EnableExpDate { get; set; }

            public bool EnabelOdApp { get; set; }

            public double ClaimWithinDays { get; set; }

            public bool IsNotMannualReimSactionAmount { get; set; }

            public bool IsCheckOtherInfo { get; set; }

            public string OtherInfoLabel { get; set; }

            public List<ReimYear> RemYear { get; set; }

            public List<CostCenter> CostCenterList { get; set; }
        }
        /// <summary>
        /// A reimbursement year offered for a head; its start and end month values pass through as
        /// text.
        /// </summary>
        private class ReimYear
        {
            public int ReimYearID { get; set; }

            public string ReimYearName { get; set; }

            public string StartMonthVal { get; set; }

            public string EndMonthVal { get; set; }

        }

        /// <summary>
        /// A TDS year row from tblTDS, independent of salary heads.
        /// </summary>
        private class TDSYear
        {
            public int TDSYearID { get; set; }

            public string TDSYearName { get; set; }

            public string StartMonthVal { get; set; }

            public string EndMonthVal { get; set; }
        }

        private class CostCenter
        {
            public int CostCenterID { get; set; }

            public string CostCenterName { get; set; }
        }

        /// <summary>
        /// Outcome returned by the submit and authorisation methods. An instance left untouched
        /// serializes as IsSuccess false and Message null.
        /// </summary>
        private class ReimbursementResult
        {
            public bool IsSuccess { get; set; }

            public string Message { get; set; }
        }

        public class ReimAttachment
        {
            public int DocumentID { get; set; }

            public byte[] Document { get; set; }

            public string DocumentDate { get; set; }

            public string ActualFileName { get; set; }

            public string Description { get; set; }

            public int Approved { get; set; }

            public string ActionDate { get; set; }

            public string EmpName { get; set; }
        }

        /// <summary>
        /// One claim in the Pending, Approved or Rejected lists built by GetList. ClaimDate is
        /// preformatted text and ReimDetails may contain &lt;br/&gt; tags.
        /// </summary>
        public class ReimbursementItem
        {
            public int ReimID { get; set; }

            public string ClaimDate { get; set; }

            public int EmpID { get; set; }

            public string EmpName { get; set; }

            public int SalaryHeadID { get; set; }

            public string SalaryHeadName { get; set; }

            public int Level { get; set; }

            public double ClaimAmount { get; set; }

            public int ReimYearID { get; set; }

            public int TDSYearID { get; set; }

            public int CostCenterID { get; set; }

            public string ReimDetails { get; set; }

            public int ExpenseCount { get; set; }

            public int AttachmentCount { get; set; }

            public double SanctionedAmount { get; set; }       
        }

        /// <summary>
        /// Stored expense line returned by the expense list methods, with ExpDate preformatted as
        /// dd MMM yyyy.
        /// </summary>
        public class ExpenseItem
        {
            public int ExpenseID { get; set; }

            public string ExpDate { get; set; }

            public string ExpTitle { get; set; }

            public string FormLocation { get; set; }

            public string ToLocation { get; set; }

            public double Amount { get; set; }

            public string Narration { get; set; }

            public string Comment { get; set; }
        }

        /// <summary>
        /// Document entry in the attachment lists; Approved combines the CheckAttach result with
        /// the document's myapproved value.
        /// </summary>
        public class AttachmentItem
        {
            public int AttachmentID { get; set; }

            public string AttachName { get; set; }

            public string Description { get; set; }

            public bool Approved { get; set; }

            public string Status { get; set; }

            public string ActionDate { get; set; }

            public string EmpName { get; set; }
        }

        /// <summary>
        /// Download outcome. DownloadPath holds only the generated file name and is set only on
        /// success, while Error carries a status text even when Success is true.
        /// </summary>
        public class ReimDocumentResult
        {
            public bool Success { get; set; }

            public string Error { get; set; }

            public string DownloadPath { get; set; }
        }
    }
}
