/*
 * Serves a mobile client's leave and attendance-regularisation workflow: listing applications,
 * loading leave types with compensatory-off days and optional holidays, and creating, accepting or
 * rejecting applications. It also builds notifications and handles attachments. Each web method
 * decodes a JSON string argument and fills a HybridDictionary whose "Type" entry selects the
 * operation M_WF_LAConfig or a DAO performs. It then maps result rows to small DTO classes and
 * writes the text straight into the HTTP response, mostly wrapped in mycallback(...). The session
 * entry "DtAttach" is shared: SaveDocuments appends attachment rows, InsertLeave prunes and then
 * clears it, and LoadLeaveTypes removes it, so uploads belong between loading the form and
 * submitting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mail;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Text;
using System.IO;
using System.Collections.Specialized;
using EasyPay;
using EasyPay.Model;
using DAO = EasyPay.Model.DAO;
using EasyPay.Utils;
using EasyPay.Model.DAO;
using Conversion;

using DAL;
using jsLibrary;
using EasyPay.DAL;

namespace EasyPayMobile.Services
{
    /// <summary>
    /// With ScriptService and ScriptMethod(UseHttpGet = true), the methods can be called from
    /// script by HTTP GET, so each argument arrives as one query-string value; structured inputs
    /// come as a single JSON string that the method deserializes itself.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class LeaveRequest : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns a fixed string without touching session or data; it is the only web method here
        /// that returns its value instead of writing to the response.
        /// </summary>
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        /// <summary>
        /// Lists the applications of the last 30 days split into Pending, Approved and Rejected
        /// arrays. AppTypeInfo must be a JSON object holding "RequestType", passed on as LACode,
        /// and "Mode"; a missing key throws KeyNotFoundException from the Dictionary indexer. Mode
        /// "my", in any letter case, reads table 0 of the loaded DataSet and names the authoriser
        /// from column empname; any other value reads table 2 and uses empnamesender. The reply is
        /// mycallback({"Pending":[...],"Approved":[...],"Rejected":[...]}).
        /// </summary>
        [WebMethod(EnableSession = true, Description = "Method for getting employee leaves")]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetLeaveList(string AppTypeInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary hdNames = new HybridDictionary();
            Dictionary<string, string> AppTypes = js.Deserialize<Dictionary<string, string>>(AppTypeInfo.ToString());
            hdNames["Mode"] = "D";
            hdNames["Type"] = "ShowLA";
            hdNames["BrowseMode"] = "Page";
            hdNames["IsAuth"] = 0;
            hdNames["IsDateFilter"] = 1;
            hdNames["IsMss"] = 0;
            hdNames["LACode"] = AppTypes["RequestType"];
            hdNames["FromMobileApp"] = true;

            // The window runs from midnight 30 days back to 23:59:59.999 today. Both bounds are
            // strings that already contain their surrounding single quotes, so they are passed as
            // text fragments, not DateTime values. The lower bound uses a fixed yyyy-MM-dd format
            // while the upper bound uses AppManager.DbDateFormat.
            hdNames["FromDate"] = "'" + DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd") + " 00:00:00'";
            hdNames["ToDate"] = "'" + DateTime.Now.ToString(AppManager.DbDateFormat) + " 23:59:59.999'";

            IModel Attconfig = new M_WF_LAConfig();
            Attconfig.Load(hdNames);
            // The ShowLA load yields a DataSet. The code below needs at least three tables, since
            // it reads indexes 0 and 2. Their rows must carry the columns GetList reads plus
            // action, subaction and displaymovementdate.
            DataSet dsData = (DataSet)Attconfig.DataSource;


            DataTable dtFiltered = new DataTable();

            string FilteredPendingData = "", FilteredApprovedData = "", FilteredRejectedData = "";
            string Pending_list = "", Approved_list = "", Rejected_list = "";

            for (int i = 0; i < dsData.Tables[0].Rows.Count; i++)
            {
                Pending_list += C.Str(dsData.Tables[0].Rows[i]["lamovement_pid"]) + ",";
            }

            for (int i = 0; i < dsData.Tables[2].Rows.Count; i++)
            {
                Pending_list += C.Str(dsData.Tables[2].Rows[i]["lamovement_pid"]) + ",";
            }
            
            if (C.Str(AppTypes["Mode"]).ToLower() == "my")
            {
                //Filtering pending applications
                dtFiltered = dsData.Tables[0];
                // dtFiltered is the same DataTable as dsData.Tables[0], not a copy, so the three
                // groups come from re-setting RowFilter on one DefaultView. Each ToTable snapshot
                // has to be taken and serialized before the next filter is assigned, otherwise
                // every group would reflect the last filter. Pending here means SUBMIT rows with
                // subaction SEND.
                dtFiltered.DefaultView.RowFilter = "(action = 'SUBMIT' and subaction = 'SEND') ";
                dtFiltered.DefaultView.Sort = " displaymovementdate desc ";
                FilteredPendingData = js.Serialize(GetList("my", dtFiltered.DefaultView.ToTable()));

                //Filtering Approved applications
                dtFiltered.DefaultView.RowFilter = "(action = 'ACCEPT' and subaction = 'RECEIVE') or action = 'CANCEL-REJECT' and subaction = 'RECEIVE'";
                // In the approved filter above, AND binds tighter than OR, so it selects
                // ACCEPT/RECEIVE rows or CANCEL-REJECT/RECEIVE rows; a CANCEL-REJECT row with any
                // other subaction is left out. Sorting by displaymovementdate descending puts the
                // latest movement first in every group.
                dtFiltered.DefaultView.Sort = " displaymovementdate desc ";
                FilteredApprovedData = js.Serialize(GetList("my", dtFiltered.DefaultView.ToTable()));

                //Filtering Rejected applications
                dtFiltered.DefaultView.RowFilter = "(action = 'REJECT' and subaction = 'RECEIVE')";
                dtFiltered.DefaultView.Sort = " displaymovementdate desc ";
                FilteredRejectedData = js.Serialize(GetList("my", dtFiltered.DefaultView.ToTable()));
            }
            else
            {
                //Filtering pending applications
                dtFiltered = dsData.Tables[2];
                // On this side the subactions are reversed. Pending items are SUBMIT rows with
                // RECEIVE. The approved group takes ACCEPT or CANCEL-REJECT rows and the rejected
                // group takes REJECT rows, both with subaction SEND.
                dtFiltered.DefaultView.RowFilter = "action = 'SUBMIT' and subaction = 'RECEIVE'";
                dtFiltered.DefaultView.Sort = " displaymovementdate desc ";
                // An empty mode makes GetList fill AuthoriserName from empnamesender instead of
                // empname.
                FilteredPendingData = js.Serialize(GetList("", dtFiltered.DefaultView.ToTable()));

                //Filtering Approved applications
                dtFiltered.DefaultView.RowFilter = "action in ('ACCEPT', 'CANCEL-REJECT') and subaction = 'SEND' ";
                dtFiltered.DefaultView.Sort = " displaymovementdate desc ";
                FilteredApprovedData = js.Serialize(GetList("", dtFiltered.DefaultView.ToTable()));

                //Filtering Rejected applications
                dtFiltered.DefaultView.RowFilter = "action = 'REJECT' and subaction = 'SEND'";
                dtFiltered.DefaultView.Sort = " displaymovementdate desc ";
                FilteredRejectedData = js.Serialize(GetList("", dtFiltered.DefaultView.ToTable()));
            }

            // The envelope is assembled by hand: each key is serialized to a quoted JSON string
            // and each value is already a serialized array, so the pieces are concatenated raw.
            // With no matching rows the reply is
            // mycallback({"Pending":[],"Approved":[],"Rejected":[]}).
            string leaveData = "mycallback({" + js.Serialize("Pending") + ":" + FilteredPendingData + "," + js.Serialize("Approved")
                + ":" + FilteredApprovedData + "," + js.Serialize("Rejected") + ":" + FilteredRejectedData + "})";
            // Response.End raises ThreadAbortException to stop the request right after the write,
            // so nothing more is appended to the body; the other methods finish with
            // CompleteRequest, which does not abort the thread.
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Write(leaveData);
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// Maps every row of dtData, in the table's current order, to a LeaveItem; the callers pass
        /// DefaultView.ToTable() output, so the sort set on the view is kept. Every column read
        /// below must exist in the table, otherwise the DataRow indexer throws ArgumentException. A
        /// mode of exactly "my", compared case-sensitively, takes AuthoriserName from empname;
        /// anything else takes it from empnamesender. The half-day flags and DisplayLaDate of
        /// LeaveItem are not filled here and serialize with their default values.
        /// </summary>
        public List<LeaveItem> GetList(string mode, DataTable dtData)
        {
            List<LeaveItem> arLeaveList = new List<LeaveItem>();
            LeaveItem objItem = null;

            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                DataRow dr = dtData.Rows[i];
                objItem = new LeaveItem();
                objItem.EmpID = C.Int(dr["employeeid"]);
                objItem.LAID = C.Int(dr["la_pid"]);
                // LaAppDate and the two display dates are formatted here, while FromDate, ToDate
                // and MovementDate pass on the column's text form, so the client receives both raw
                // and display versions of the same dates.
                objItem.LaAppDate = C.Date(dr["tmp_ladate"]).ToString("dd-MM-yyyy");
                objItem.LeaveTypeID = C.Int(dr["attendancetype_fid"]);
                objItem.FromDate = C.Str(dr["fromdate"]);
                objItem.ToDate = C.Str(dr["todate"]);
                objItem.Level = C.Int(dr["Level"]);
                // A blank reason becomes "NA"; a blank remark stays as the text returned for it.
                // Both pass through ReplaceSpecialChars, so quotes, brackets and line breaks in
                // user text reach the JSON as spaces.
                objItem.Reason = C.IsBlank(dr["LeaveReason"]) ? "NA" : ReplaceSpecialChars(C.Str(dr["LeaveReason"]));
                objItem.Remarks = ReplaceSpecialChars(C.Str(dr["laremarks"]));
                objItem.LeaveType = C.Str(dr["attendancetypedisplayname"]);
                objItem.TotalDays = C.Dbl(dr["totaldays"]);
                if (mode == "my")
                    objItem.AuthoriserName = C.Str(dr["empname"]);
                else
                    objItem.AuthoriserName = C.Str(dr["empnamesender"]);
                objItem.Action = C.Str(dr["action"]);
                objItem.MovementDate = C.Str(dr["movementdate"]);
                objItem.DisplayFromDate = C.Date(dr["fromdate"]).ToString("MMM dd");
                objItem.DisplayToDate = C.Date(dr["todate"]).ToString("MMM dd");
                objItem.AttachmentCount = C.Int(dr["totalAttachCount"]);
                objItem.NotApproved_AttachmentCount = C.Int(dr["NotApprovedAttachCount"]);

                string strDate = "";
                // DisplayStatusDate depends on the clock at request time. When the movement falls
                // on today's date, the minutes since it decide the label. A movement at 09:10 with
                // the request at 09:25 gives 15 and "Just Now"; at 10:00 it gives 50 and "Today".
                // Any other day shows as "MMM dd". The int cast truncates the minutes, and a
                // movement later today than now gives a negative count, which also shows "Just
                // Now".
                if (DateTime.Now.ToString("yyyy-MM-dd") == C.Date(dr["displaymovementdate"]).ToString("yyyy-MM-dd"))
                {
                    int minutes = (int)(DateTime.Now - C.Date(dr["displaymovementdate"])).TotalMinutes;
                    if (minutes < 30)
                        strDate = "Just Now";
                    else
                        strDate = "Today";
                }
                else
                    strDate = C.Date(dr["displaymovementdate"]).ToString("MMM dd");

                objItem.DisplayStatusDate = strDate;
                arLeaveList.Add(objItem);
            }
            
            return arLeaveList;
        }

        /// <summary>
        /// Replaces each listed character with one space, so neighbouring words stay apart. For
        /// example, Fever "high" &lt;3 days&gt; becomes Fever  high   3 days followed by a space.
        /// str must not be null, because Replace is called on it directly.
        /// </summary>
        public string ReplaceSpecialChars(string str)
        {
            return str.Replace("\"", " ").Replace("<", " ").Replace(">", " ").Replace("#", " ").Replace("%", " ").Replace("{", " ").Replace("}", " ")
                        .Replace("|", " ").Replace("\\", " ").Replace("^", " ").Replace("~", " ").Replace("[", " ").Replace("]", " ").Replace("`", " ")
                        .Replace("'", " ").Replace("'", " ").Replace(@"\u0027", " ").Replace("\n", " ").Replace("\r", " ").Replace("\b", " ");
        }

        /// <summary>
        /// Returns the leave types open to an employee, the compensatory-off days that can still be
        /// used and the optional holidays, as
        /// mycallback({"LeaveTypes":[...],"CompensaotryData":[...],"OptionalData":[...]}).
        /// LeaveInfo must be a JSON object with "CategoryType" and "EmpID". The category is first
        /// normalised in lower case: "leave" or "0" gives "0", "adjustment" or "1" gives "1", and
        /// "attendance" or "4" gives "4". Anything else, such as "Overtime", falls back to "0".
        /// Comp-off days are computed only for "0".
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void LoadLeaveTypes(string LeaveInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<string, string> apptype = js.Deserialize<Dictionary<string, string>>(LeaveInfo.ToString());
            string categoryType = "";
            if (C.Str(apptype["CategoryType"]).ToLower() == "leave" || C.Str(apptype["CategoryType"]).ToLower() == "0")
                categoryType = "0";
            else if (C.Str(apptype["CategoryType"]).ToLower() == "adjustment" || C.Str(apptype["CategoryType"]).ToLower() == "1")
                categoryType = "1";
            else if (C.Str(apptype["CategoryType"]).ToLower() == "attendance" || C.Str(apptype["CategoryType"]).ToLower() == "4")
                categoryType = "4";
            else categoryType = "0";

            HybridDictionary hdNames = new HybridDictionary();
            hdNames["Type"] = "LoadDdl";
            hdNames["Mode"] = "D";
            hdNames["CheckAuth"] = false;
            // The normalised code is sent both as IsCompensatory and as LeaveAppType, so both
            // always carry the same value.
            hdNames["IsCompensatory"] = categoryType;
            hdNames["ID"] = 0;
            hdNames["LeaveAppType"] = categoryType;
            // An EmpID that reads as 0 falls back to the logged-in employee; EmpID and TmpEmpID
            // always carry the same value.
            hdNames["EmpID"] = C.Int(apptype["EmpID"]) == 0 ? Users.LoginEmployeeId : C.Int(apptype["EmpID"]);
            hdNames["TmpEmpID"] = C.Int(apptype["EmpID"]) == 0 ? Users.LoginEmployeeId : C.Int(apptype["EmpID"]);

            IModel Leaveconfig = new M_WF_LAConfig();
            Leaveconfig.Load(hdNames);
            // For the LoadDdl request DataSource is a DataTable, not a DataSet; when it is null no
            // leave types are returned and att_categoryid stays 0.
            DataTable dt = (DataTable)Leaveconfig.DataSource;

            List<LeaveTypes> dataList = new List<LeaveTypes>();

            // Holds the attendance category of the compensatory leave type. If several rows are
            // marked isCompensatory, the last one in table order wins. It stays 0 when none is,
            // which skips the first policy lookup further down.
            int att_categoryid = 0;
            if (dt != null)
            {
                DataTable dtRes = null;
                if (categoryType == "0")
                {
                    // Leave (0) and adjustment (1) both offer only rows with isleave=1, while
                    // attendance (4) offers rows that are neither leave nor shift types. RowFilter
                    // on DefaultView leaves dt itself unfiltered, and ToTable copies only the
                    // visible rows.
                    dt.DefaultView.RowFilter = "isleave=1";
                    dtRes = dt.DefaultView.ToTable();
                }
                else if (categoryType == "1")
                {
                    dt.DefaultView.RowFilter = "isleave=1";
                    dtRes = dt.DefaultView.ToTable();
                }
                else if (categoryType == "4")
                {
                    dt.DefaultView.RowFilter = "isleave=0 and isshifttype = 0";
                    dtRes = dt.DefaultView.ToTable();
                }
                else
                {
                    dtRes = dt;
                }

                for (int i = 0; i < dtRes.Rows.Count; i++)
                {
                    DataRow dr = dtRes.Rows[i];
                    if (C.Bool(dr["isCompensatory"]))
                        att_categoryid = C.Int(dr["attendancecategory_pid"]);

                    LeaveTypes objData = new LeaveTypes();
                    objData.LeaveID = C.Int(dr["attendancetype_fid"]);
                    objData.LeaveCategoryID = C.Int(dr["attendancecategory_pid"]);
                    objData.LeaveType = C.Str(dr["attendancetypedisplayname"]);
                    objData.LeaveTypeCode = C.Str(dr["attendancetypecode"]);
                    objData.IsCompensatory = C.Bool(dr["isCompensatory"]);
                    objData.IsFutureDaysBlocked = C.Bool(dr["isfuturedateblocked"]);
                    objData.IsCompulsoryReason = C.Bool(dr["isreasoncompulsory"]);
                    objData.LeaveBalance = C.Dbl(dr["displaybalanceleave"]);
                    objData.IsOptional = C.Bool(dr["isOptional"]);
                    objData.NotapplicableToMale = C.Bool(dr["notapplicabletomale"]);
                    objData.NotApplicableToFemale = C.Bool(dr["notapplicabletofemale"]);
                    objData.IsOTHR = C.Bool(dr["isothr"]);
                    objData.IsONDUTY = C.Bool(dr["isOnDuty"]);
                    objData.IsWaiver = C.Bool(dr["waiver"]);
                    objData.AttachPolicyDays = C.Dbl(dr["attachpolicydays"]);
                    objData.IsSubType = C.Bool(dr["isSubType"]);
                    objData.IsPredefinedReason = C.Bool(dr["ispredefinedreason"]);
                    objData.ReasonLength = C.Int(dr["reasonminchar"]);
                    // These two flags come from the logged-in user's settings, not from the row,
                    // so every leave type in the reply carries the same values.
                    objData.RestrictODDayBasis = Users.RestrictODDayBasis;
                    objData.RestrictODHourBasis = Users.RestrictODHourBasis;
                    objData.RestrictHourBasis = C.Bool(dr["restrict_hourbasis"]);
                    objData.RestrictDayBasis = C.Bool(dr["restrict_daybasis"]);
                    objData.RestrictHalfDay = C.Bool(dr["restrict_halfday"]);
                    if (dr["enablemultipleodappfortimebasis"] != null)
                        objData.EnablemultipleDatefortimebasis = C.Bool(dr["enablemultipleodappfortimebasis"]);
                    dataList.Add(objData);
                }
            }

            List<CopensatoryLeaveData> dataList_comp = new List<CopensatoryLeaveData>();

            if (categoryType == "0")
            {

                CopensatoryLeaveData objData_comp = null;

                // att_categoryid was read from a row that was also added to dataList, so whenever
                // it is above 0 this Find returns that type; obj is used only inside the
                // att_categoryid > 0 branch.
                LeaveTypes obj = dataList.Find(leaveType => leaveType.LeaveCategoryID == att_categoryid);

                // Nothing in this method sets CompensatoryLeaveData before the LoadDdl call, so a
                // DataSet found here came back through the parameter dictionary passed to that
                // Load; when it is absent, no comp-off days are offered. Its tables are used by
                // position: 0 as dtCompensatoryWork, 1 as dt_alreadyutilised, 2 as dt_policy and 3
                // as dt_monthval.
                DataSet dsCompensatoryData = (DataSet)hdNames["CompensatoryLeaveData"];
                if (dsCompensatoryData != null)
                {
                    DataTable dt_policy = dsCompensatoryData.Tables[2];
                    DataTable dt_monthval = dsCompensatoryData.Tables[3];
                    // The used-days table is narrowed to rows whose employee_fid is the logged-in
                    // employee's id.
                    dsCompensatoryData.Tables[1].DefaultView.RowFilter = "employee_fid = " + Users.LoginEmployeeId;
                    DataTable dt_alreadyutilised = dsCompensatoryData.Tables[1].DefaultView.ToTable();
                    DataTable dtCompensatoryWork = dsCompensatoryData.Tables[0];

                    bool IsCompensatoryOffUtilisation = false;

                    if (att_categoryid > 0)
                    {
                        // A policy matches when it is branch-specific (ApplicabletoCompany=false)
                        // for the compensatory category and the employee's branch and grade, or
                        // company-wide for that category and grade. Branch and grade come from the
                        // first row of Users.DtEmployee.
                        dt_policy.DefaultView.RowFilter = " (ApplicabletoCompany=false and attendancecategory_fid=" + att_categoryid + " and branch_fid=" + C.Int(Users.DtEmployee.Rows[0]["branch_fid"]) + " and grade_fid=" + C.Int(Users.DtEmployee.Rows[0]["grade_fid"])
                            + ") or (ApplicabletoCompany=true and Attendancecategory_fid=" + att_categoryid + " and grade_fid=" + C.Int(Users.DtEmployee.Rows[0]["grade_fid"]) + ")";
                        if (dt_policy.DefaultView.Count > 0)
                        {
                            // Only the first matching policy is read. The flag is the value of the
                            // first attribute of the first IsCompensatoryOffUtilisation element,
                            // whatever that attribute is called; XML that does not parse throws
                            // XmlException out of the method.
                            string xmltext = C.Str(dt_policy.DefaultView[0]["attendancepolicyxml"]);
                            System.Xml.XmlDocument attpolicyxml = new System.Xml.XmlDocument();
                            attpolicyxml.LoadXml(xmltext);
                            if (attpolicyxml.GetElementsByTagName("IsCompensatoryOffUtilisation").Count > 0)
                            {
                                IsCompensatoryOffUtilisation = C.Bool(attpolicyxml.GetElementsByTagName("IsCompensatoryOffUtilisation").Item(0).Attributes[0].Value);
                                obj.IsCompensatoryOffUtilisation = IsCompensatoryOffUtilisation;
                            }
                        }
                    }

                    // Each worked record is matched against policies by its own category, branch
                    // and grade, not the employee's. It is then walked day by day from fromdate to
                    // todate inclusive, and each day not yet used is offered.
                    for (int i = 0; i < dtCompensatoryWork.Rows.Count; i++)
                    {
                        dt_policy.DefaultView.RowFilter = " (ApplicabletoCompany=false and attendancecategory_fid=" + C.Int(dtCompensatoryWork.Rows[i]["attendancecategory_pid"]) + " and branch_fid=" + C.Int(dtCompensatoryWork.Rows[i]["branch_pid"])
                            + " and grade_fid=" + C.Int(dtCompensatoryWork.Rows[i]["grade_pid"])
                            + ") or (ApplicabletoCompany=true and Attendancecategory_fid=" + C.Int(dtCompensatoryWork.Rows[i]["attendancecategory_pid"]) + " and grade_fid=" + C.Int(dtCompensatoryWork.Rows[i]["grade_pid"]) + ")";
                        if (dt_policy.DefaultView.Count > 0)
                        {
                            List<DateTime> restricted_compdates_list = new List<DateTime>();
                            DateTime startdate = (DateTime)dtCompensatoryWork.Rows[i]["fromdate"];
                            DateTime enddate = (DateTime)dtCompensatoryWork.Rows[i]["todate"];
                            DateTime current_date_count = (DateTime)dtCompensatoryWork.Rows[i]["fromdate"];
                            DateTime current_date_end_count = (DateTime)dtCompensatoryWork.Rows[i]["todate"];
                            int IsStartHalf = C.Int(dtCompensatoryWork.Rows[i]["fromdatehalf"]);
                            int IsEndHalf = C.Int(dtCompensatoryWork.Rows[i]["todatehalf"]);
                            // Example: fromdate on the 3rd and todate on the 5th give the days 3,
                            // 4 and 5, each tested against the used-days table and the policy
                            // limit.
                            while (current_date_count <= current_date_end_count)
                            {
                                if (C.Str("PageType") == "A")
                                    dt_alreadyutilised.DefaultView.RowFilter = " compwork_date ='" + current_date_count + "' ";
                                else
                                    dt_alreadyutilised.DefaultView.RowFilter = " compwork_date ='" + current_date_count + "' and isdeleted = 0 ";
                                // A day found in the used-days table is skipped without any policy
                                // check, so it is not offered again.
                                if (dt_alreadyutilised.DefaultView.Count <= 0)
                                {
                                    // The unconditional break at the end of this body means only
                                    // the first matching policy, in view order, decides each day.
                                    for (int j = 0; j < dt_policy.DefaultView.Count; j++)
                                    {
                                        string xmltext = C.Str(dt_policy.DefaultView[j]["attendancepolicyxml"]);
                                        System.Xml.XmlDocument attpolicyxml = new System.Xml.XmlDocument();
                                        attpolicyxml.LoadXml(xmltext);
                                        if (attpolicyxml.GetElementsByTagName("IsCompensatoryOffUtilisation").Count > 0)
                                        {
                                            bool IsUtilisationAllowed = C.Bool(attpolicyxml.GetElementsByTagName("IsCompensatoryOffUtilisation").Item(0).Attributes[0].Value);
                                            // When the utilisation element exists, the
                                            // RestrictUtlistationTo and RestrictUtlistationValue
                                            // elements must exist too; otherwise Item(0) is null
                                            // and reading InnerText throws NullReferenceException.
                                            string RestrictUtilisationType = C.Str(attpolicyxml.GetElementsByTagName("RestrictUtlistationTo").Item(0).InnerText);
                                            int RestrictUtilisationValue = C.Int(attpolicyxml.GetElementsByTagName("RestrictUtlistationValue").Item(0).InnerText);
                                            if (IsUtilisationAllowed)
                                            {
                                                // This flag is declared outside the record loop.
                                                // Once any policy allows utilisation it stays true
                                                // for all later records and days, including those
                                                // whose own policy has no utilisation element.
                                                IsCompensatoryOffUtilisation = true;
                                                DateTime currentdate = DateTime.Now;
                                                // The restriction type sets how old a worked day may
                                                // be before it is withheld. For "days" the age is
                                                // now minus the worked date, including the current
                                                // time of day, so a day worked 10 days ago against a
                                                // limit of 7 is withheld.
                                                if (RestrictUtilisationType.ToLower() == "days")
                                                {
                                                    TimeSpan span = currentdate - current_date_count;
                                                    int CalculatedDateDifference = C.Int(span.TotalDays);
                                                    if (CalculatedDateDifference > RestrictUtilisationValue)
                                                        restricted_compdates_list.Add(current_date_count);
                                                }
                                                else if (RestrictUtilisationType.ToLower() == "weeks")
                                                {
                                                    // Weeks are fractional: a day worked 15 days ago
                                                    // gives about 2.14 weeks, which exceeds a limit of
                                                    // 2, so the day is withheld.
                                                    TimeSpan span = currentdate - current_date_count;
                                                    double CalculatedWeeks = span.TotalDays / 7;
                                                    if (CalculatedWeeks > RestrictUtilisationValue)
                                                        restricted_compdates_list.Add(current_date_count);
                                                }
                                                else if (RestrictUtilisationType.ToLower() == "months")
                                                {
                                                    double CalculatedMonths = 0;
                                                    // Months count calendar boundaries and ignore the
                                                    // day of month. A worked day in month 11 checked in
                                                    // month 2 of the next year gives (1 × 12) + 2 − 11 =
                                                    // 3. That is withheld under a limit of 2 even when
                                                    // fewer than 90 days have passed.
                                                    CalculatedMonths = ((currentdate.Year - current_date_count.Year) * 12) + currentdate.Month - current_date_count.Month;
                                                    if (CalculatedMonths > RestrictUtilisationValue)
                                                        restricted_compdates_list.Add(current_date_count);
                                                }
                                                else if (RestrictUtilisationType.ToLower() == "calendar")
                                                {
                                                    // Calendar mode allows only days inside the current
                                                    // calendar month. end is midnight of the last day,
                                                    // so a worked date on that day with a later time of
                                                    // day falls outside.
                                                    DateTime date = currentdate;
                                                    DateTime start = new DateTime(date.Year, date.Month, 1);
                                                    DateTime end = start.AddMonths(1).AddDays(-1);
                                                    if (!(start <= current_date_count && current_date_count <= end))
                                                        restricted_compdates_list.Add(current_date_count);
                                                }
                                                else if (RestrictUtilisationType.ToLower() == "payroll")
                                                {
                                                    // Payroll mode looks up the period row whose
                                                    // monthval equals the worked day's year × 100 +
                                                    // month. It withholds the day when the day lies
                                                    // outside that period's start and end dates. With no
                                                    // period row for that month, the day is not
                                                    // withheld.
                                                    dt_monthval.DefaultView.RowFilter = " monthval = " + C.Int(current_date_count.ToString("yyyyMM"));
                                                    if (dt_monthval.DefaultView.Count > 0)
                                                    {
                                                        DateTime StartDateOfPayroll = C.Date(dt_monthval.DefaultView[0]["monthstartdate"]);
                                                        DateTime EndDateOfPayroll = C.Date(dt_monthval.DefaultView[0]["monthenddate"]);
                                                        if (!(StartDateOfPayroll <= current_date_count && current_date_count <= EndDateOfPayroll))
                                                            restricted_compdates_list.Add(current_date_count);
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    // When no policy has allowed utilisation yet, the else branch
                                    // breaks out of the day loop. The rest of this record's days
                                    // are then not examined, but the next record is still
                                    // processed.
                                    if (IsCompensatoryOffUtilisation)
                                    {
                                        objData_comp = new CopensatoryLeaveData();
                                        // DataValue carries the date in DateTime's default string
                                        // form, which follows the server culture, while DataText
                                        // uses dd-MM-yyyy.
                                        objData_comp.DataValue = current_date_count.ToString();
                                        DateTime UtiliseDate = current_date_count;

                                        // Half-day records give 0.5 only on their half-day edge: a
                                        // record from the 3rd, with the first day as a half, to
                                        // the 5th offers the 3rd at 0.5 and the other days at 1.
                                        // The end-half block runs after the start-half block, so
                                        // when both flags are set its label and value are the ones
                                        // kept for each day.
                                        if (C.Bool(IsStartHalf))
                                        {
                                            if (startdate == UtiliseDate)
                                            {
                                                objData_comp.DataText = current_date_count.ToString("dd-MM-yyyy") + " (Half Day)";
                                                objData_comp.LaValue = 0.5;
                                            }
                                            else
                                            {
                                                objData_comp.DataText = current_date_count.ToString("dd-MM-yyyy");
                                                objData_comp.LaValue = 1;
                                            }
                                        }
                                        if (C.Bool(IsEndHalf))
                                        {
                                            if (enddate == UtiliseDate)
                                            {
                                                objData_comp.DataText = current_date_count.ToString("dd-MM-yyyy") + " (Half Day)";
                                                objData_comp.LaValue = 0.5;
                                            }
                                            else
                                            {
                                                objData_comp.DataText = current_date_count.ToString("dd-MM-yyyy");
                                                objData_comp.LaValue = 1;
                                            }
                                        }
                                        if (!C.Bool(IsStartHalf) && !C.Bool(IsEndHalf))
                                        {
                                            objData_comp.DataText = current_date_count.ToString("dd-MM-yyyy");
                                            objData_comp.LaValue = 1;
                                        }

                                        objData_comp.IsFromDateHalf = C.Bool(IsStartHalf);
                                        objData_comp.IsToDateHalf = C.Bool(IsEndHalf);
                                        objData_comp.WorkLeaveID = C.Int(dtCompensatoryWork.Rows[i]["la_pid"]);
                                        // Days listed in restricted_compdates_list, which only
                                        // holds this record's days, are left out of the reply even
                                        // though an entry was built for them.
                                        bool Isadd = true;
                                        for (int k = 0; k < restricted_compdates_list.Count; k++)
                                        {
                                            if (restricted_compdates_list[k] == current_date_count)
                                            {
                                                Isadd = false;
                                                break;
                                            }
                                        }
                                        if (Isadd)
                                            dataList_comp.Add(objData_comp);
                                    }
                                    else
                                        break;
                                }
                                current_date_count = current_date_count.AddDays(1);
                            }
                        }
                    }
                }
            }

            // dt, dataList and the comp-off data were all read before this second Load. It reuses
            // the same model with a fresh parameter bag for the optional holidays, and DataSource
            // is read again afterwards.
            hdNames = new HybridDictionary();
            hdNames["Mode"] = "D";
            hdNames["Type"] = "LoadOptionalDDL";
            hdNames["CheckAuth"] = 0;
            hdNames["ID"] = 0;
            Leaveconfig.Load(hdNames);
            DataTable dtHoliday = (DataTable)Leaveconfig.DataSource;
            List<OptionalLeaves> oDataList = new List<OptionalLeaves>();
            OptionalLeaves oData = null;
            if (dtHoliday != null)
            {                
                for (int i = 0; i < dtHoliday.Rows.Count; i++)
                {
                    DataRow dr = dtHoliday.Rows[i];
                    oData = new OptionalLeaves();
                    // Each optional holiday is labelled as its name followed by its dd-MM-yyyy
                    // date in square brackets; HolidayDate carries the same date on its own.
                    oData.OptionalLeave = C.Str(dr["holidayname"]) + " [" + C.Date(dr["holidaydate"]).ToString("dd-MM-yyyy") + "]";
                    oData.OptionalLeaveID = C.Str(dr["holiday_pid"]);
                    oData.HolidayDate = C.Date(dr["holidaydate"]).ToString("dd-MM-yyyy");
                    oDataList.Add(oData);
                }
            }
            
            // Removing DtAttach here drops any attachments staged by SaveDocuments before this
            // call, so only files uploaded after the leave types are loaded reach InsertLeave.
            SessionValue.DeleteSessionValue("DtAttach");
            // The key spellings, including CompensaotryData, are part of the reply format;
            // renaming them changes what callers receive.
            string GetLeaveTypes = "mycallback({\"LeaveTypes\":" + js.Serialize(dataList)
                                    + ",\"CompensaotryData\":" + js.Serialize(dataList_comp)
                                    + ",\"OptionalData\":" + js.Serialize(oDataList) + "})";

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            // Content-Length is set from the payload's byte count in the response encoding, so the
            // client reads exactly this text. It has to be added before Flush, because headers are
            // sent with the first flush. CompleteRequest then ends the pipeline without the thread
            // abort that Response.End causes.
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(GetLeaveTypes).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(GetLeaveTypes);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Loads one application by LAID for employee empid and returns
        /// mycallback({"LeaveItem":[...],"CompensaotryData":[...]}). Table 0 rows are mapped by
        /// GetList in "my" mode, so AuthoriserName comes from empname. When allowUtilization is
        /// true and both tables have rows, table 1 is filtered to the employee_fid of the first
        /// table 0 row. Each remaining row becomes a comp-off entry with only DataValue and
        /// DataText set; its half-day flags, WorkLeaveID and LaValue keep their defaults.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void LoadLeave(int LAID, int empid, bool allowUtilization)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<CopensatoryLeaveData> dataList_comp = new List<CopensatoryLeaveData>();
            CopensatoryLeaveData objData_comp = null;

            HybridDictionary hdNames = new HybridDictionary();
            hdNames["Mode"] = "D";
            hdNames["Type"] = "LoadData";
            hdNames["ID"] = LAID;
            hdNames["LeaveAppType"] = "0";
            hdNames["TmpEmpID"] = empid;

            IModel Leaveconfig = new M_WF_LAConfig();
            Leaveconfig.Load(hdNames);
            DataSet dataResult = (DataSet)Leaveconfig.DataSource;

            string GetLeaveItem = js.Serialize(GetList("my", dataResult.Tables[0]));
            if (allowUtilization)
            {
                if (dataResult.Tables[0].Rows.Count > 0 && dataResult.Tables[1].Rows.Count > 0)
                {
                    dataResult.Tables[1].DefaultView.RowFilter = " employee_fid = " + C.Int(dataResult.Tables[0].Rows[0]["employee_fid"]);
                    for (int i = 0; i < dataResult.Tables[1].DefaultView.Count; i++)
                    {
                        objData_comp = new CopensatoryLeaveData();
                        objData_comp.DataValue = C.Str(dataResult.Tables[1].DefaultView[i]["compwork_date"]);
                        objData_comp.DataText = C.Date(dataResult.Tables[1].DefaultView[i]["compwork_date"]).ToString("dd-MM-yyyy");
                        dataList_comp.Add(objData_comp);
                    }
                }
            }

            string LoadLeave = "mycallback({\"LeaveItem\":" + GetLeaveItem +
                                ",\"CompensaotryData\":" + js.Serialize(dataList_comp) + "})";

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(LoadLeave).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(LoadLeave);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void InsertLeave(string laData)
        {
            LogWriter log = new LogWriter("");
            JavaScriptSerializer js = new JavaScriptSerializer();
            LeaveResult result = new LeaveResult();
            HybridDictionary hdLAData = new HybridDictionary();
            HybridDictionary hdNames = js.Deserialize<HybridDictionary>(laData);

            bool IsValid = true;

            string msg = "";
            // The lock check runs on the requested LeaveFrom and LeaveTo before any other work;
            // CheckLockDate applies either the manual lock date or the automatic payroll-period
            // rule.
            bool lockDateStatus = CheckLockDate(C.Date(hdNames["LeaveFrom"]), C.Date(hdNames["LeaveTo"]), out msg);
            if (lockDateStatus == false)
            {
                IsValid = false;
                result.IsSuccess = false;
                result.Message = msg;
            }

            DataTable dt_New = null;
            if (SessionValue.GetSessionValue("DtAttach") is DataTable)
            {
                dt_New = (DataTable)SessionValue.GetSessionValue("DtAttach");
                DataTable tmpData = dt_New.Clone();
                // DeletedAttIDs is a comma-separated list of la_document_pid values, and the table
                // is rebuilt from the rows whose id is not listed. Example: staged ids 0, 12 and
                // 15 with ",12," keep 0 and 15. A list of only commas counts as blank and leaves
                // the table untouched. Clone copies the schema only, so kept rows are re-added
                // from their ItemArray.
                if (!C.IsBlank(C.Str(hdNames["DeletedAttIDs"]).Trim(',')))
                {
                    string[] AttDeleteInfo = C.Str(hdNames["DeletedAttIDs"]).Split(',');
                    for (int i = 0; i < dt_New.Rows.Count; i++)
                    {
                        if (Array.IndexOf(AttDeleteInfo, C.Str(dt_New.Rows[i]["la_document_pid"])) == -1)
                            tmpData.Rows.Add(dt_New.Rows[i].ItemArray);
                    }
                    dt_New.Rows.Clear();
                    dt_New = tmpData;
                    SessionValue.SetSessionValue("DtAttach", dt_New);
                }
            }

            if (IsValid)
            {
                hdLAData["Type"] = "InsertLA";
                hdLAData["Mode"] = "D";
                // Values placed into the query text are wrapped in single quotes with embedded
                // quotes doubled, so a'b becomes 'a''b'.
                hdLAData["LADate"] = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
                hdLAData["LeaveFrom"] = "'" + C.Str(hdNames["LeaveFrom"]).Replace("'", "''") + "'";
                hdLAData["LeaveTo"] = "'" + C.Str(hdNames["LeaveTo"]).Replace("'", "''") + "'";
                hdLAData["LeaveType"] = C.Str(hdNames["LeaveTypeID"]);
                hdLAData["LeaveTypeName"] = C.Str(hdNames["LeaveType"]);
                hdLAData["LeaveReson"] = C.Str(hdNames["LeaveReason"]);
                hdLAData["LeaveRemarks"] = C.Str(hdNames["LeaveRemarks"]);
                hdLAData["FromHalf"] = C.Bool(hdNames["FromDateHalf"]);
                hdLAData["FromFirstHalf"] = C.Bool(hdNames["FromDateFirstHalf"]);
                hdLAData["FromSecondHalf"] = C.Bool(hdNames["FromDateSecondHalf"]);
                hdLAData["ToHalf"] = C.Bool(hdNames["ToDateHalf"]);
                hdLAData["ToFirstHalf"] = C.Bool(hdNames["ToDateFirstHalf"]);
                hdLAData["IsCompensatory"] = "0";
                hdLAData["DutyBasis"] = C.Str(hdNames["DutyBasis"]);
                hdLAData["OnDutyBasisMode"] = C.Str(hdNames["HourBasisMode"]);
                // The three name parts are joined with spaces and double spaces are collapsed, so
                // an empty middle name gives "First Last" rather than "First  Last".
                hdLAData["EmployeeName"] = (Users.LoginEmployeeFName + " " + Users.LoginEmployeeMName + " " + Users.LoginEmployeeLName).Replace("  ", " ");
                hdLAData["EmployeeCode"] = Users.LoginEmployeeCode;

                hdLAData["OtherEmpList"] = "";
                hdLAData["CreatedBy"] = Users.UserID;
                hdLAData["IsMssLA_Insert"] = false;
                hdLAData["CreatedBy_Emp"] = Users.LoginEmployeeId;
                hdLAData["AttCategoryID"] = C.Str(hdNames["LeaveTypeID"]);
                DateTime dtLeaveFrom = C.Date(hdNames["LeaveFrom"]);
                DateTime dtLeaveTo = C.Date(hdNames["LeaveTo"]);

                double TmpTotalDays = 0;
                // TotalDays counts both end dates and subtracts 0.5 for each half-day end. The
                // 10th to the 12th with ToDateHalf set gives 3 − 0.5 = 2.5, and a single day with
                // both flags set gives 0.
                TmpTotalDays = dtLeaveTo.Subtract(dtLeaveFrom).Days + 1;
                if (C.Bool(hdNames["FromDateHalf"]))
                    TmpTotalDays -= 0.5;
                if (C.Bool(hdNames["ToDateHalf"]))
                    TmpTotalDays -= 0.5;
                hdLAData["TotalDays"] = TmpTotalDays;
                hdLAData["CcTo"] = C.Str(hdNames["CC"]);
                hdLAData["IsEncashment"] = false;
                hdLAData["totalhours"] = C.Dbl(hdNames["TotalHours"]);
                hdLAData["TotalTime"] = C.Dbl(hdNames["TotalHours"]);
                // The text null, not a C# null, is stored when a time is missing, so the query
                // text holds NULL; a given time is quoted the same way as the dates.
                hdLAData["FromTime"] = "null";
                hdLAData["ToTime"] = "null";
                if (C.Str(hdNames["FromTime"]) != "")
                    hdLAData["FromTime"] = "'" + C.Str(hdNames["FromTime"]).Replace("'", "''") + "'";
                if (C.Str(hdNames["ToTime"]) != "")
                    hdLAData["ToTime"] = "'" + C.Str(hdNames["ToTime"]).Replace("'", "''") + "'";
                hdLAData["ShiftName"] = "";
                hdLAData["ShiftStarttime"] = "";
                hdLAData["ShiftEndtime"] = "";
                hdLAData["EncashmentDays"] = "";
                hdLAData["IsShiftRegularisation"] = false;
                hdLAData["AllowCompensatory"] = C.Bool(hdNames["AllowCompensatory"]);
                hdLAData["IsCompensatoryOffApp"] = false;
                hdLAData["LeaveTypeAttendanceCategory"] = C.Str(hdNames["LeaveCategoryID"]);
                // Type switches from InsertLA to ValidateLeaveApplication so the same dictionary
                // first drives validation; it is set back to InsertLA before Create.
                hdLAData["Type"] = "ValidateLeaveApplication";
                hdLAData["ValidationType"] = "Apply";
                hdLAData["level"] = 1;
                // For validation the from-date half flag is derived from the first-half and
                // second-half choices, whereas FromHalf above is taken from FromDateHalf as sent.
                hdLAData["FromDateHalf"] = C.Bool(hdNames["FromDateFirstHalf"]) || C.Bool(hdNames["FromDateSecondHalf"]);
                hdLAData["IsFrom1stHalf"] = C.Bool(hdNames["FromDateFirstHalf"]);
                hdLAData["IsFrom2ndHalf"] = C.Bool(hdNames["FromDateSecondHalf"]);
                hdLAData["ToDateHalf"] = C.Bool(hdNames["ToDateHalf"]);
                hdLAData["IsTo1stHalf"] = C.Bool(hdNames["ToDateFirstHalf"]);
                hdLAData["IsHalf"] = 0;
                hdLAData["EmployeeID"] = Users.LoginEmployeeId;
                hdLAData["EnableDateAttendance"] = Users.EnableDateAttendance;
                hdLAData["dtLeaveFrom"] = C.Date(hdNames["LeaveFrom"]);
                hdLAData["dtLeaveTo"] = C.Date(hdNames["LeaveTo"]);
                hdLAData["dtLADate"] = DateTime.Now.ToString("yyyy-MM-dd");
                hdLAData["ApplicationID"] = 0;
                hdLAData["CheckAttPolicy"] = false;
                hdLAData["TmpEmpID"] = Users.LoginEmployeeId;
                hdLAData["CrntAppCompID"] = Users.CompanyID;
                hdLAData["EnableSubType"] = 0;
                try
                {
                    // RequestType picks the application type, compared in lower case. Leave gives
                    // 0, Attendance gives 4 and turns on the attendance-policy check, and Adjust
                    // or Adjustment gives 1 and marks it compensatory. Any other value leaves
                    // LeaveAppType unset. An exception inside the block is swallowed, keeping
                    // whatever keys were already set.
                    if (C.Str(hdNames["RequestType"]).ToLower() == "Leave".ToLower())
                    {
                        hdLAData["LeaveAppType"] = 0;
                        hdLAData["CheckShifTimings"] = C.Bool(hdNames["CheckShifTimings"]);
                        // Every occurrence of AUTO is removed from the type code, so XAUTO becomes
                        // X.
                        hdLAData["AttendanceTypeCode"] = C.Str(hdNames["AttendanceTypeCode"]).Replace("AUTO", "");
                    }
                    else if (C.Str(hdNames["RequestType"]).ToLower() == "Attendance".ToLower())
                    {
                        hdLAData["LeaveAppType"] = 4;
                        hdLAData["CheckAttPolicy"] = true;
                        hdLAData["CheckShifTimings"] = C.Bool(hdNames["CheckShifTimings"]);
                        hdLAData["AttendanceTypeCode"] = C.Str(hdNames["AttendanceTypeCode"]).Replace("AUTO", "");
                    }
                    else if (C.Str(hdNames["RequestType"]).ToLower() == "Adjust".ToLower()
                        || C.Str(hdNames["RequestType"]).ToLower() == "Adjustment".ToLower())
                    {
                        hdLAData["LeaveAppType"] = 1;
                        hdLAData["IsCompensatory"] = "1";
                    }
                }
                catch (Exception ex)
                { }

                double CompensatoryLeave = 0;
                string workingdates = "";
                // cboUtiData lists comp-off days as comma-separated entries of four pipe-separated
                // fields: date, number, start-half flag and end-half flag. A half-day entry counts
                // 0.5 and any other counts 1, so two full entries and one half entry give 2.5.
                // workingdates becomes each date as yyyy-MM-dd followed by a comma. Empty entries
                // are skipped. An entry with fewer than four fields throws
                // IndexOutOfRangeException, and the same date twice makes Dictionary.Add throw
                // ArgumentException.
                if (!C.IsBlank(hdNames["cboUtiData"]))
                {
                    Dictionary<DateTime, int> dtOriginalAttendanceRemark = new Dictionary<DateTime, int>();
                    string[] compenstory = C.Str(hdNames["cboUtiData"]).Split(',');

                    for (int i = 0; i < compenstory.GetLength(0); i++)
                    {
                        if (C.IsBlank(compenstory[i]))
                            continue;

                        string[] start_end = compenstory[i].Split('|');

                        dtOriginalAttendanceRemark.Add(C.Date(start_end[0]), C.Int(start_end[1]));

                        if (C.Bool(start_end[2]) || C.Bool(start_end[3]))
                            CompensatoryLeave += 0.5;
                        else
                            CompensatoryLeave++;
                        workingdates += C.Date(start_end[0]).ToString("yyyy-MM-dd") + ",";
                    }
                    hdLAData["CompensatoryData"] = workingdates;
                }
                log.LogWrite("leave - before validate");

                // Attachment-certificate validation is requested only when the type has positive
                // AttachPolicyDays and no attachment is staged in the session.
                hdLAData["ValidateCertificateAtt"] = C.Dbl(hdNames["AttachPolicyDays"]) > 0;
                if (dt_New != null && dt_New.Rows.Count > 0)
                    hdLAData["ValidateCertificateAtt"] = false;
                hdLAData["FromMobileApp"] = true;
                IModel Leaveconfig = new M_WF_LAConfig();
                HybridDictionary hdLAAuditData = LeaveApplicationValidation.ValidateLA(hdLAData);

                log.LogWrite("leave - after validate");

                // isSuccess values 0 and 2 both count as failure; any other value moves on to
                // creation. PromptBlock is set only when a flag is on, as prompt and block digits
                // separated by a comma, e.g. "1,0" for a prompt without a block; otherwise it
                // serializes as null.
                if (C.Int(hdLAAuditData["isSuccess"]) == 0 || C.Int(hdLAAuditData["isSuccess"]) == 2)
                {
                    result.IsSuccess = false;
                    result.Message = C.Str(hdLAAuditData["ErrorMsg"]).Replace("<br/>", " ");
                    if (C.Bool(hdLAAuditData["isPrompt"]) || C.Bool(hdLAAuditData["isBlock"]))
                    {
                        result.PromptBlock = C.Bool(hdLAAuditData["isPrompt"]) ? "1" : "0";
                        result.PromptBlock += "," + (C.Bool(hdLAAuditData["isBlock"]) ? "1" : "0");
                    }
                }
                else
                {
                    // Type goes back to InsertLA, and the half-day flags and application type are
                    // set again, so Create receives the insert settings in the same dictionary
                    // that was validated.
                    hdLAData["Type"] = "InsertLA";
                    hdLAData["FromHalf"] = C.Bool(hdNames["FromDateHalf"]);
                    hdLAData["FromFirstHalf"] = C.Bool(hdNames["FromDateFirstHalf"]);
                    hdLAData["FromSecondHalf"] = C.Bool(hdNames["FromDateSecondHalf"]);
                    hdLAData["ToHalf"] = C.Bool(hdNames["ToDateHalf"]);
                    hdLAData["ToFirstHalf"] = C.Bool(hdNames["ToDateFirstHalf"]);
                    try
                    {
                        if (C.Str(hdNames["RequestType"]).ToLower() == "Leave".ToLower())
                        {
                            hdLAData["LeaveAppType"] = 0;
                        }
                        else if (C.Str(hdNames["RequestType"]).ToLower() == "Attendance".ToLower())
                        {
                            hdLAData["LeaveAppType"] = 4;
                            hdLAData["CheckAttPolicy"] = true;
                        }
                        else if (C.Str(hdNames["RequestType"]).ToLower() == "Adjust".ToLower()
                            || C.Str(hdNames["RequestType"]).ToLower() == "Adjustment".ToLower())
                        {
                            hdLAData["LeaveAppType"] = 1;
                            hdLAData["IsCompensatory"] = "1";
                        }
                    }
                    catch (Exception ex)
                    { }

                    // The compensatory path runs only when both the request's isCompensatory and
                    // AllowCompensatory are true; with no comp-off days sent it fails without
                    // calling Create.
                    if (C.Bool(hdNames["isCompensatory"]) && C.Bool(hdLAData["AllowCompensatory"]))
                    {
                        if (C.IsBlank(hdNames["cboUtiData"]))
                        {
                            result.IsSuccess = false;
                            result.Message = "Compensatory off dates are not available.";
                        }
                        else
                        {
                            hdLAData["LeaveFromDate"] = hdNames["LADate"];
                            hdLAData["IsCompensatoryOffApp"] = true;

                            // The requested days must equal the chosen comp-off total exactly,
                            // compared as doubles. 2.5 requested against 2.5 selected passes,
                            // while any difference, smaller or larger, fails with the message
                            // below.
                            if (TmpTotalDays != CompensatoryLeave)
                            {
                                result.IsSuccess = false;
                                result.Message = "Leave Application total days should not be greater than Comp-off days.";
                            }
                            else
                            {
                                Leaveconfig.Create(hdLAData);

                                result.IsSuccess = ((Leaveconfig.ResultType == Enums.Result.Success));
                                // On failure the model's ExceptionMsg is shown when it has text,
                                // otherwise its Message.
                                result.Message = ((Leaveconfig.ResultType == Enums.Result.Success) ? "Leave applied successfully." : C.IsBlank(Leaveconfig.ExceptionMsg) ? Leaveconfig.Message : Leaveconfig.ExceptionMsg);
                            }
                        }
                    }
                    else
                    {
                        log.LogWrite("leave - before apply");
                        Leaveconfig.Create(hdLAData);
                        log.LogWrite("leave - after apply");

                        string successMsg = "Leave applied successfully.";
                        // Attendance requests get their own success text; every other type,
                        // adjustments included, reports that the leave was applied.
                        if (C.Str(hdNames["RequestType"]).ToLower() == "Attendance".ToLower())
                            successMsg = "Attendance regularisation submitted successfully.";
                        result.IsSuccess = ((Leaveconfig.ResultType == Enums.Result.Success));
                        result.Message = ((Leaveconfig.ResultType == Enums.Result.Success) ? successMsg : C.IsBlank(Leaveconfig.ExceptionMsg) ? Leaveconfig.Message : Leaveconfig.ExceptionMsg);
                    }
                }
            }

            // The staged attachments are cleared after every call, whatever the outcome, so a
            // retried submission needs its files uploaded again through SaveDocuments.
            SessionValue.SetSessionValue("DtAttach", null);

            string status = "mycallback(" + js.Serialize(result) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(status).ToString());

            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(status);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Returns false with msg set when the requested range falls inside locked attendance data,
        /// and true otherwise. It also returns true when the lock settings are not loaded, when
        /// table 0 has no rows, or when its None column is true. In manual mode the stored
        /// SelfServiceManualLockDate applies: with a lock date on the 10th, a from date on the 8th
        /// is refused and msg reports the lock date. The automatic mode derives the lock from the
        /// payroll period plus grace days.
        /// </summary>
        public bool CheckLockDate(DateTime? dtFrom, DateTime? dtTo, out string msg)
        {
            DateTime? lockDate;
            lockDate = null;
            msg = "";
            HybridDictionary hdNames = new HybridDictionary();
            hdNames["Mode"] = "D";
            hdNames["Type"] = "SelfServiceLoadLockAttendanceDate";
            IModel Attendance = new M_WF_LAConfig();
            Attendance.Load(hdNames);
            DataSet dtResult = (DataSet)Attendance.DataSource;
            if (dtResult != null)
            {
                if (dtResult.Tables.Count > 0)
                {
                    // Once at least one table is returned, a second one is required too, because
                    // both are renamed and then looked up by name.
                    dtResult.Tables[0].TableName = "tbl_attendancelock";
                    dtResult.Tables[1].TableName = "tbl_monthvalpart";

                    DateTime? fromdate = dtFrom;
                    DateTime? todate = dtTo;

                    if (dtResult.Tables["tbl_attendancelock"].Rows.Count > 0)
                    {
                        if (!C.Bool(dtResult.Tables["tbl_attendancelock"].Rows[0]["None"]))
                        {
                            if (C.Bool(dtResult.Tables["tbl_attendancelock"].Rows[0]["checkSelfServiceManualLockDate"]))
                            {
                                lockDate = C.Date(dtResult.Tables["tbl_attendancelock"].Rows[0]["SelfServiceManualLockDate"]);
                                if (fromdate != null && todate != null)
                                {
                                    // Either end falling before the lock date refuses the whole
                                    // range.
                                    if (fromdate < lockDate || todate < lockDate)
                                    {
                                        msg = "Attendance Data is locked upto " + C.Date(lockDate).ToString("dd/MM/yyyy") + ".";
                                        return false;
                                    }
                                }
                            }
                            else if (!C.Bool(dtResult.Tables["tbl_attendancelock"].Rows[0]["checkSelfServiceManualLockDate"]))
                            {
                                // Automatic mode takes the period row for the from-date's month
                                // and the current company to get the period end. lockDate is that
                                // end plus SelfServiceGracePeriod days. The range passes only
                                // while lockDate is not yet past and both dates lie on or before
                                // the period end. Example: a period ending the 25th with 5 grace
                                // days allows entries up to the 25th until the 30th; a to date on
                                // the 26th, or any request after the 30th, is refused. With no
                                // matching period row the range passes.
                                int cutofday = C.Int(dtResult.Tables["tbl_attendancelock"].Rows[0]["SelfServiceAutoCutoff"]);
                                int graceprd = C.Int(dtResult.Tables["tbl_attendancelock"].Rows[0]["SelfServiceGracePeriod"]);

                                if (fromdate != null && todate != null)
                                {
                                    int fromMonth = C.Date(fromdate).Month;
                                    int selectedFromYear = C.Date(fromdate).Year;

                                    int toMonth = C.Date(todate).Month;
                                    int selectedToYear = C.Date(todate).Year;

                                    DataRow[] drr = dtResult.Tables["tbl_monthvalpart"].Select("monthvalpartno ='" + fromMonth + "' and company_fid=" + Users.CompanyID);
                                    if (drr.Length != 0)
                                    {
                                        string startdt = C.Str(drr[0]["monthvalpartstartdate"]);
                                        // The stored start and end texts are split as
                                        // day/month/year, so they must be shaped like dd/MM/yyyy.
                                        // Their last four characters are replaced by the
                                        // from-date's year for the start and the to-date's year
                                        // for the end, so a range crossing a year end pairs the
                                        // stored day and month with different years.
                                        startdt = startdt.Remove(startdt.Length - 4, 4);
                                        startdt += C.Str(selectedFromYear);

                                        string enddt = C.Str(drr[0]["monthvalpartenddate"]);
                                        enddt = enddt.Remove(enddt.Length - 4, 4);
                                        enddt += C.Str(selectedToYear);

                                        string[] strarr = startdt.Split('/');
                                        string[] strarrr = enddt.Split('/');

                                        DateTime monthstart = new DateTime(C.Int(strarr[2]), C.Int(strarr[1]), C.Int(strarr[0]));
                                        DateTime monthEnd = new DateTime(C.Int(strarrr[2]), C.Int(strarrr[1]), C.Int(strarrr[0]));

                                        lockDate = monthEnd.AddDays(graceprd);
                                        // The message reports the period end, not lockDate with
                                        // the grace days added.
                                        if (!(lockDate >= DateTime.Now && fromdate <= monthEnd && todate <= monthEnd))
                                        {
                                            msg = "Attendance Data is locked upto " + monthEnd.ToString("dd/MM/yyyy") + ".";
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts or rejects one application. laData must hold LAID, Applevel, LeaveTypeID,
        /// Remarks, Action, RequestType and the LeaveFrom and LeaveTo used for the lock check.
        /// Action "A" sends AcceptLA and "R" sends RejectLA, compared case-sensitively; any other
        /// value sets no Type. The level, leave type and encashment value (always 0) are passed as
        /// one-entry dictionaries keyed by LAID.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void UpdateLeave(string laData)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            LeaveResult result = new LeaveResult();
            HybridDictionary hdNames = js.Deserialize<HybridDictionary>(laData);

            DateTime? dtFrom = C.Date(hdNames["LeaveFrom"]);
            DateTime? dtTo = C.Date(hdNames["LeaveTo"]);
            bool IsValid = true;

            string msg = "";
            bool lockDateStatus = CheckLockDate(C.Date(hdNames["LeaveFrom"]), C.Date(hdNames["LeaveTo"]), out msg);
            if (lockDateStatus == false)
            {
                IsValid = false;
                result.IsSuccess = false;
                result.Message = msg;
            }

            if (IsValid)
            {
                HybridDictionary hData = new HybridDictionary();

                string Action = C.Str(hdNames["Action"]);
                hData["Mode"] = "D";
                hData["ID"] = C.Str(hdNames["LAID"]);
                hData["Remarks"] = C.Str(hdNames["Remarks"]);
                hData["LeaveType"] = C.Str(hdNames["LeaveTypeID"]);

                HybridDictionary hLevel = new HybridDictionary();
                hLevel.Add(C.Int(hdNames["LAID"]), C.Str(hdNames["Applevel"]));
                hData["hLEVEL"] = hLevel;

                hData["CheckAttPolicy"] = false;

                HybridDictionary hLT = new HybridDictionary();
                hLT.Add(C.Int(hdNames["LAID"]), C.Int(hdNames["LeaveTypeID"]));
                hData["LT"] = hLT;

                hData["DoValidation"] = true;

                HybridDictionary hLT1 = new HybridDictionary();
                hLT1.Add(C.Int(hdNames["LAID"]), 0);
                hData["Encashment"] = hLT1;

                if (Action == "A")
                {
                    hData["Type"] = "AcceptLA";
                }
                else if (Action == "R")
                {
                    hData["Type"] = "RejectLA";
                }

                hData["IsCancelApp"] = false;

                hData["CompanyID"] = Users.CompanyID;
                hData["From_AutoAuthorise"] = false;

                hData["SenderEmpID"] = Users.LoginEmployeeId;

                IModel Attconfig = new M_WF_LAConfig();
                Attconfig.Update(hData);

                // IsSuccess starts false and stays false unless the last branch below finds the
                // model's ResultType to be success.
                result.IsSuccess = false;

                // After Update, DataSource holds an audit HybridDictionary, read in order.
                // IsSuccess 0 gives an error message, and IsWarning 1 then replaces it with the
                // warning text. IsAllow true gives AllowMSG. Only when none of these apply does
                // the model's ResultType decide success.
                HybridDictionary auditData = (HybridDictionary)Attconfig.DataSource;

                if (C.Int(auditData["IsSuccess"]) == 0 || C.Int(auditData["IsWarning"]) == 1)
                {
                    if (C.Int(auditData["IsSuccess"]) == 0)
                    {
                        result.IsSuccess = false;
                        result.Message = "Following applications could not be accepted due to below given reasons " + C.Str(auditData["ErrorMSG"]);
                    }
                    if (C.Int(auditData["IsWarning"]) == 1)
                    {
                        result.IsSuccess = false;
                        result.Message = C.Str(auditData["WarningMSG"]);
                    }
                }
                else if (C.Bool(auditData["IsAllow"]))
                {
                    result.IsSuccess = false;
                    result.Message = C.Str(auditData["AllowMSG"]);
                }
                else
                {
                    result.IsSuccess = ((Attconfig.ResultType == Enums.Result.Success));
                        if (Attconfig.ResultType != Enums.Result.Success)
                            result.Message = C.IsBlank(Attconfig.Message) ? Attconfig.ExceptionMsg : Attconfig.Message;
                }

                string LAType = "Leave";
                if (C.Str(hdNames["RequestType"]).ToLower() == "Attendance".ToLower())
                    LAType = "Attendance regularisation";
                // Any Action other than "A" is reported with the rejected wording; failure
                // messages from above are kept as they are.
                if(Action == "A")
                    result.Message = result.IsSuccess ? LAType + " application accepted successfully." : result.Message;
                else
                    result.Message = result.IsSuccess ? LAType + " application rejected successfully." : result.Message;
            }

            string status = "mycallback(" + js.Serialize(result) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(status).ToString());

            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(status);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Builds two notification lists over the last 30 days: SUBMIT rows received from table 1,
        /// and ACCEPT or REJECT rows received from table 2, each turned into a short text. The DB
        /// value from nfyData picks the database before the query. It is set as CurrentDatabase
        /// when AppManager.MultiDatabase is set and as DatabaseName otherwise. The reply is plain
        /// JSON, {"RequestReceived":[...],"MyLeaveStatus":[...]}, not wrapped in mycallback.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void LeaveNotification(string nfyData)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary hdNfy = js.Deserialize<HybridDictionary>(nfyData);
            hdNfy["UserID"] = hdNfy["UserID"];
            hdNfy["CompanyID"] = hdNfy["CompanyID"];
            hdNfy["EmployeeID"] = hdNfy["EmployeeID"];
            if (AppManager.MultiDatabase)
                AppManager.CurrentDatabase = C.Str(hdNfy["DB"]);
            else
                AppManager.DatabaseName = C.Str(hdNfy["DB"]);
            string result = "";

            string msg = "";
            LANotification objData = null;
            LANotification objMngr = null;
            HybridDictionary hdNames = new HybridDictionary();
            hdNames["Mode"] = "D";
            hdNames["Type"] = "LoadNotifications";
            hdNames["LeaveAppType"] = "0";
            hdNames["FromMobileApp"] = true;
            // The query parameters come from the session's Users values, not from the UserID,
            // CompanyID and EmployeeID fields of nfyData.
            hdNames["UserID"] = Users.UserID;
            hdNames["CompanyID"] = Users.CompanyID;
            hdNames["EmployeeID"] = Users.LoginEmployeeId;
            hdNames["IsDateFilter"] = 1;
            hdNames["FromDate"] = "'" + DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd") + " 00:00:00'";
            hdNames["ToDate"] = "'" + DateTime.Now.ToString(AppManager.DbDateFormat) + " 23:59:59.999' ";

            IDao dao = new DAO.MsSql.Login();

            DataSet dsData = (DataSet)dao.SelectDataSet(hdNames, out msg);
            
            // Each list is built as text: it starts with [, every entry is followed by a comma,
            // and Trim(',') later removes the trailing comma before ] is added. With no entries
            // only the opening bracket remains, giving [].
            string mngrNotification = "[";
            string meNotification = "[";

            if (dsData != null)
            {
                dsData.Tables[1].DefaultView.RowFilter = "subaction='RECEIVE'";
                DataTable dtRequestReceived = dsData.Tables[1].DefaultView.ToTable();

                string ids = "";
                string msglist = "";
                string tmpmsg = "";
                for (int i = 0; i < dtRequestReceived.Rows.Count; i++)
                {
                    DataRow dr = dtRequestReceived.Rows[i];
                    if (C.Str(dr["action"]) != "SUBMIT")
                        continue;

                    tmpmsg = "";
                    string empDetails = C.Str(dr["EMP_NAME"]) + " [" + C.Str(dr["EMP_CODE"]) + "]";
                    // A row for an employee with code E1 and category Leave reads "<name> [E1] has
                    // made a Leave request from <MMM dd> to <MMM dd>". When both dates have the
                    // same text form it uses "for" with one date. When either date is blank the
                    // date part is left out.
                    tmpmsg = empDetails + " has made a " + C.Str(dr["attendancecategorydisplayname"]) + " request";
                    if (!C.IsBlank(dr["fromdate"]) & !C.IsBlank(dr["todate"]))
                    {
                        if (C.Str(dr["fromdate"]) != C.Str(dr["todate"]))
                            tmpmsg += " from " + C.Date(dr["fromdate"]).ToString("MMM dd") + " to " + C.Date(dr["todate"]).ToString("MMM dd");
                        else
                            tmpmsg += " for " + C.Date(dr["fromdate"]).ToString("MMM dd");
                    }
                    ids = C.Str(dr["LA_pid"]);
                    msglist = tmpmsg;
                    objMngr = new LANotification();
                    objMngr.IDs = ids;
                    objMngr.Msg = msglist;
                    mngrNotification += js.Serialize(objMngr) + ",";
                }

                dsData.Tables[2].DefaultView.RowFilter = "subaction='RECEIVE'";
                DataTable dtStatus = dsData.Tables[2].DefaultView.ToTable();
                ids = "";
                msglist = "";
                tmpmsg = "";
                for (int i = 0; i < dtStatus.Rows.Count; i++)
                {
                    DataRow dr = dtStatus.Rows[i];
                    if ((C.Str(dr["action"]) != "ACCEPT")
                        && (C.Str(dr["action"]) != "REJECT"))
                        continue;

                    // Status texts name the attendance type and the result, for example "Leave
                    // request accepted for <MMM dd>" when both dates are the same.
                    tmpmsg = C.Str(dr["attendancetypedisplayname"]) + " request ";
                    if (C.Str(dr["action"]) == "ACCEPT")
                        tmpmsg += "accepted";
                    else
                        tmpmsg += "rejected";
                    if (!C.IsBlank(dr["fromdate"]) & !C.IsBlank(dr["todate"]))
                    {
                        if (C.Str(dr["fromdate"]) != C.Str(dr["todate"]))
                            tmpmsg += " from " + C.Date(dr["fromdate"]).ToString("MMM dd") + " to " + C.Date(dr["todate"]).ToString("MMM dd");
                        else
                            tmpmsg += " for " + C.Date(dr["fromdate"]).ToString("MMM dd");
                    }
                    ids = C.Str(dr["LA_pid"]);
                    msglist = tmpmsg;

                    objData = new LANotification();
                    objData.IDs = ids;
                    objData.Msg = msglist;
                    meNotification += js.Serialize(objData) + ",";
                }
            }

            result = "{\"RequestReceived\":" + mngrNotification.Trim(',') + "],\"MyLeaveStatus\":" + meNotification.Trim(',') + "]}";

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());

            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
        
        /// <summary>
        /// Accepts or rejects a batch: laData is a JSON array of GetMultipleLeaveData, and remarks
        /// applies to every item. One model instance is updated once per item. Each item's outcome
        /// (success, error or warning) is appended as one line prefixed with EmpName. An exception
        /// in one item is recorded and the loop moves on to the next.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void MultipleLeaveUpdate(string laData, string remarks)
        {
            string LeaveAction = "";
            StringBuilder errmsg = new StringBuilder();

            JavaScriptSerializer js = new JavaScriptSerializer();
            LeaveResult result = new LeaveResult();
            IModel Attconfig = new M_WF_LAConfig();
            GetMultipleLeaveData[] objLeaves = js.Deserialize<GetMultipleLeaveData[]>(laData);

            int count = 0;
            bool allSuccess = true;
            for (count = 0; count < objLeaves.Length; count++)
            {
                try
                {
                    DateTime? dtFrom = new Nullable<DateTime>(objLeaves[count].LeaveFrom);
                    DateTime? dtTo = new Nullable<DateTime>(objLeaves[count].LeaveTo);
                    HybridDictionary hData = new HybridDictionary();

                    string Action = objLeaves[count].Action;
                    hData["Mode"] = "D";
                    hData["ID"] = C.Str(objLeaves[count].LAID);
                    hData["Remarks"] = remarks;
                    hData["LeaveType"] = C.Str(objLeaves[count].LeaveTypeID);

                    HybridDictionary hLevel = new HybridDictionary();
                    hLevel.Add(objLeaves[count].LAID, C.Str(objLeaves[count].Applevel));
                    hData["hLEVEL"] = hLevel;

                    hData["CheckAttPolicy"] = false;

                    HybridDictionary hLT = new HybridDictionary();
                    hLT.Add(objLeaves[count].LAID, C.Str(objLeaves[count].LeaveTypeID));
                    hData["LT"] = hLT;
                    hData["DoValidation"] = true;

                    
                    HybridDictionary hLT1 = new HybridDictionary();
                    hLT1.Add(objLeaves[count].LAID, 0);
                    hData["Encashment"] = hLT1;

                    LeaveAction = Action;
                    // Unlike UpdateLeave, the action is compared case-insensitively, so "A" and
                    // "a" both accept.
                    if (Action.ToLower() == "a")
                        hData["Type"] = "AcceptLA";
                    else if (Action.ToLower() == "r")
                        hData["Type"] = "RejectLA";

                    hData["IsCancelApp"] = false;

                    hData["CompanyID"] = Users.CompanyID;
                    hData["From_AutoAuthorise"] = false;

                    hData["SenderEmpID"] = Users.LoginEmployeeId;

                    Attconfig.Update(hData);

                    HybridDictionary auditData = (HybridDictionary)Attconfig.DataSource;

                    // Warnings are reported but do not clear allSuccess; only IsSuccess 0 or an
                    // exception does.
                    if (C.Int(auditData["IsSuccess"]) == 0 || C.Int(auditData["IsWarning"]) == 1)
                    {
                        if (C.Int(auditData["IsSuccess"]) == 0)
                        {
                            allSuccess = false;
                            errmsg.Append(objLeaves[count].EmpName + " - " + C.Str(auditData["ErrorMSG"]) + Environment.NewLine);
                        }
                        if (C.Int(auditData["IsWarning"]) == 1)
                        {
                            errmsg.Append(objLeaves[count].EmpName + " - " + C.Str(auditData["WarningMSG"]) + Environment.NewLine);
                        }
                    }
                    else
                    {
                        if (LeaveAction.ToLower() == "a")
                            errmsg.Append(objLeaves[count].EmpName + " - Leave application accepted successfully." + Environment.NewLine);
                        else
                            errmsg.Append(objLeaves[count].EmpName + " - Leave application rejected successfully." + Environment.NewLine);
                    }
                }
                catch (Exception ex)
                {
                    allSuccess = false;
                    // The exception message is appended with no employee name and no line break.
                    errmsg.Append(ex.Message);
                }
            }

            // The overall flag also needs the ResultType of the last Update to be success, since
            // Attconfig keeps only the most recent result. The heading uses the last item's
            // action: "Leave Accept Action result" for a, and the Reject wording for anything
            // else, including an empty batch.
            result.IsSuccess = allSuccess && (Attconfig.ResultType == Enums.Result.Success);
            result.Message = "Leave " + (LeaveAction.ToLower() == "a" ? "Accept" : "Reject") + " Action result" + Environment.NewLine + errmsg.ToString();
            string status = "mycallback(" + js.Serialize(result) + ")";

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(status).ToString());

            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(status);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Returns the attachments stored for the application whose ID is given in atchInfo, as
        /// mycallback({"AttachmentList":[...]}); unlike most methods it sets no Content-Length
        /// before flushing.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetAttachmentList(string atchInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary hdNames = new HybridDictionary();
            Dictionary<string, string> actionData = js.Deserialize<Dictionary<string, string>>(atchInfo);

            List<AttachmentItem> lstAttachItems = new List<AttachmentItem>();
            hdNames = new HybridDictionary();
            hdNames["Mode"] = "D";
            hdNames["Type"] = "LoadAttachmentData";
            hdNames["ID"] = actionData["ID"];

            IDao dao = new DAO.MsSql.LA_Attachment();
            string msg = "";
            DataTable dtAttachData = dao.SelectData(hdNames, out msg);

            AttachmentItem item = null;
            bool IsFirst = true;
            for (int i = 0; i < dtAttachData.Rows.Count; i++)
            {
                DataRow dr = dtAttachData.Rows[i];
                item = new AttachmentItem();
                item.AttachmentID = C.Int(dr["la_document_pid"]);
                item.AttachName = C.Str(dr["documentname"]);
                item.Description = C.Str(dr["documentdescription"]);
                // IsFirst never changes, so the expression reduces to approved != 0: a row with
                // approved 0 is reported as not approved, any other value as approved.
                item.Approved = IsFirst && (C.Int(dr["approved"]) == 0) ? false : true;
                item.Status = C.Str(dr["approved_str"]);
                // ActionDate stays null when the row has no action date.
                if (!C.IsBlank(dr["actiondate"]))
                    item.ActionDate = C.Date(dr["actiondate"]).ToString("MMM dd");
                item.EmpName = C.Str(dr["empname"]);
                lstAttachItems.Add(item);
            }

            string AttachList = "mycallback({" + js.Serialize("AttachmentList") + ":" + js.Serialize(lstAttachItems) + "})";

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";

            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(AttachList);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Stages one uploaded file in the session table DtAttach without writing it to the
        /// database. The table and its schema are created on the first upload, and each later call
        /// appends a row. FileArray must be Base64 text; otherwise Convert.FromBase64String throws
        /// FormatException. The reply is mycallback('successful').
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SaveDocuments(string DocData)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            HybridDictionary hdData = js.Deserialize<HybridDictionary>(DocData);

            DataTable dt = null;
            if (SessionValue.GetSessionValue("DtAttach") is DataTable)
                dt = (DataTable)SessionValue.GetSessionValue("DtAttach");
            if (dt == null)
            {
                dt = new DataTable();
                dt.Columns.Add("la_document_pid", typeof(int));
                dt.Columns.Add("la_fid", typeof(int));
                dt.Columns.Add("document", typeof(byte[]));
                dt.Columns.Add("documentdate", typeof(DateTime));
                dt.Columns.Add("documentname");
                dt.Columns.Add("actualname");
                dt.Columns.Add("documentdescription");
                dt.Columns.Add("approved_str");
                dt.Columns.Add("approved", typeof(int));
                dt.Columns.Add("employee_fid", typeof(int));
            }

            DataRow dr = dt.NewRow();
            // AttID becomes la_document_pid, the value InsertLeave matches against DeletedAttIDs,
            // so a distinct AttID per staged file lets one file be removed alone. la_fid is 0, and
            // the row starts as Not Approved with approved 0.
            dr["la_document_pid"] = C.Int(hdData["AttID"]);
            dr["la_fid"] = 0;
            dr["document"] = Convert.FromBase64String(C.Str(hdData["FileArray"]));
            dr["documentname"] = hdData["FileName"];
            dr["documentdate"] = DateTime.Now;
            dr["actualname"] = C.Str(hdData["ActualFileName"]);
            dr["documentdescription"] = C.Str(hdData["FileDesc"]);
            dr["approved_str"] = "Not Approved";
            dr["approved"] = 0;
            dr["employee_fid"] = Users.LoginEmployeeId;
            dt.Rows.Add(dr);
            SessionValue.SetSessionValue("DtAttach", dt);

            string result = "mycallback('successful')";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(result).ToString());

            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(result);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// One optional holiday in the LoadLeaveTypes reply. OptionalLeaveID is the holiday_pid
        /// text, OptionalLeave is the name with its date in brackets, and HolidayDate is the date
        /// as dd-MM-yyyy.
        /// </summary>
        private class OptionalLeaves
        {
            public string OptionalLeaveID { get; set; }
            public string OptionalLeave { get; set; }
            public string HolidayDate { get; set; }
        }

        /// <summary>
        /// One compensatory-off day offered to the client. LoadLeaveTypes fills every field, with
        /// LaValue 1 or 0.5 and WorkLeaveID from the worked record's la_pid; LoadLeave sets only
        /// DataValue and DataText.
        /// </summary>
        private class CopensatoryLeaveData
        {
            public string DataValue { set; get; }
            public string DataText { set; get; }
            public bool IsFromDateHalf { set; get; }
            public bool IsToDateHalf { set; get; }
            public int WorkLeaveID { set; get; }
            public double LaValue { set; get; }
        }

        /// <summary>
        /// Shape of each leave type entry in the LoadLeaveTypes reply. IsCompensatoryOffUtilisation
        /// is set only on the compensatory type, from its policy XML, and stays false on the
        /// others.
        /// </summary>
        private class LeaveTypes
        {
            public int LeaveID { get; set; }
            public int LeaveCategoryID { get; set; }
            public string LeaveType { get; set; }
            public string LeaveTypeCode { get; set; }
            public bool IsCompensatory { get; set; }
            public bool IsFutureDaysBlocked { get; set; }
            public bool IsCompulsoryReason { get; set; }
            public bool IsOptional { get; set; }
            public double LeaveBalance { get; set; }
            public bool IsCompensatoryOffUtilisation { get; set; }
            public bool NotapplicableToMale { get; set; }
            public bool NotApplicableToFemale { get; set; }
            public bool IsOTHR { get; set; }
            public bool IsONDUTY { get; set; }
            public bool IsWaiver { get; set; }
            public double AttachPolicyDays { get; set; }
            public bool IsSubType { get; set; }
            public bool IsPredefinedReason { get; set; }
            public int ReasonLength { get; set; }
            public bool RestrictODHourBasis { get; set; }
            public bool RestrictODDayBasis { get; set; }
            public bool RestrictDayBasis { get; set; }
            public bool RestrictHourBasis { get; set; }
            public bool RestrictHalfDay { get; set; }
            public bool EnablemultipleDatefortimebasis { get; set; }
        }

        /// <summary>
        /// Reply shape shared by the write methods. PromptBlock is filled only by InsertLeave, with
        /// the prompt and block digits separated by a comma.
        /// </summary>
        private class LeaveResult
        {
            public bool IsSuccess { get; set; }
            public string Message { get; set; }
            public string PromptBlock { get; set; }
        }

        /// <summary>
        /// One application as returned by GetList; most fields copy a column as it is, while the
        /// Display fields hold preformatted text.
        /// </summary>
        public class LeaveItem
        {
            public int LAID { get; set; }
            public string LaAppDate { get; set; }
            public int EmpID { get; set; }
            public int LeaveTypeID { get; set; }
            public string FromDate { get; set; }
            public string ToDate { get; set; }
            public int Level { get; set; }
            public bool IsFromDateHalf { get; set; }
            public bool IsFromFirstHalf { get; set; }
            public bool IsFromSecondHalf { get; set; }
            public bool IsToDateHalf { get; set; }
            public bool IsToFirstHalf { get; set; }
            public string Reason { get; set; }
            public string Remarks { get; set; }
            public string LeaveType { get; set; }
            public double TotalDays { get; set; }
            public string AuthoriserName { get; set; }
            public string Action { get; set; }
            public string DisplayLaDate { get; set; }
            public string MovementDate { get; set; }
            public string DisplayFromDate { get; set; }
            public string DisplayToDate { get; set; }
            public string DisplayStatusDate { get; set; }
            public int AttachmentCount { get; set; }
            public int NotApproved_AttachmentCount { get; set; }
        }

        /// <summary>
        /// One notification line; LeaveNotification puts a single LA_pid in IDs and the composed
        /// text in Msg.
        /// </summary>
        public class LANotification
        {
            public string IDs { get; set; }
            public string Msg { get; set; }
        }

        /// <summary>
        /// One element of the laData array in MultipleLeaveUpdate. LeaveFrom and LeaveTo are
        /// DateTime, so the JSON must hold values JavaScriptSerializer can turn into dates;
        /// otherwise deserialization throws before any item is processed.
        /// </summary>
        public class GetMultipleLeaveData
        {
            public int LAID { get; set; }
            public string EmpName { get; set; }
            public int LeaveTypeID { get; set; }
            public DateTime LeaveFrom { get; set; }
            public DateTime LeaveTo { get; set; }
            public int Applevel { get; set; }
            public string Action { get; set; }
        }

        /// <summary>
        /// Approves or rejects the attachments of one application. The JSON must name the
        /// application in LaID and, under the key equal to that value, hold an object keyed "0",
        /// "1" and so on in sequence. Each of those holds AttachmentPid and Action, as in
        /// {"LaID":"7","7":{"0":{"AttachmentPid":3,"Action":"A"}}}. A gap in the numbering throws
        /// KeyNotFoundException. Every attachment is updated even after a failure, and the last
        /// error text is returned. When none fails, the reply says all were approved, whatever
        /// actions were sent.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(UseHttpGet = true, ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void AttachmentAuthorisation(string AttachmentData)
        {
            string msg = "";

            JavaScriptSerializer js = new JavaScriptSerializer();
            LeaveResult result = new LeaveResult();
            IDao dao = new DAO.MsSql.LA_Attachment();

            Dictionary<string, object> jsonresult = js.Deserialize<Dictionary<string, object>>(AttachmentData);

            Dictionary<string, object> attachData = (Dictionary<string, object>)jsonresult[C.Str(jsonresult["LaID"])];
            // One parameter dictionary is reused for every attachment; each pass overwrites
            // LAAttachmentID and Action before UpdateData.
            HybridDictionary hdNames = new HybridDictionary();
            hdNames["Mode"] = "D";
            hdNames["Type"] = "AcceptRejectLAAttachment";

            bool IsApproved = true;
            string ErrMsg = "";
            for (int i = 0; i < attachData.Count; i++)
            {
                Dictionary<string, object> dataPoints = (Dictionary<string, object>)attachData[C.Str(i)];
                hdNames["LAAttachmentID"] = dataPoints["AttachmentPid"];
                hdNames["Action"] = C.Str(dataPoints["Action"]);
                dao.UpdateData(hdNames, out msg);
                if (!C.IsBlank(msg))
                {
                    IsApproved = false;
                    ErrMsg = msg;
                }
            }

            if (IsApproved)
                ErrMsg = "All attachments are approved successfully.";

            result.IsSuccess = IsApproved;
            result.Message = ErrMsg;
            string status = "mycallback(" + js.Serialize(result) + ")";
            
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(status).ToString());

            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(status);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// One attachment entry in the GetAttachmentList reply; ActionDate is null when the row has
        /// no action date.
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
        /// Copies a stored document to a uniquely named file under view/temp in the application
        /// folder and returns the file's name. docInfo must hold ID and DocType. DBName is read
        /// only when AppManager.MultiDatabase is set, and a missing DBName skips the switch. The
        /// result starts as failure with "File not found.", which stays when no row is returned or
        /// actualname is blank. The reply is plain JSON of DocumentResult, written without clearing
        /// the response or ending the request.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void DownloadAttachment(string docInfo)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<string, string> Ids = js.Deserialize<Dictionary<string, string>>(docInfo.ToString());
            DocumentResult result = new DocumentResult();
            result.Success = false;
            result.Error = "File not found.";
        
            try
            {
                HybridDictionary hdNames = new HybridDictionary();
                hdNames["Mode"] = "D";
                hdNames["Type"] = "PrintReimDocument";
                hdNames["ID"] = Ids["ID"];
                hdNames["DocType"] = Ids["DocType"];
                hdNames["FromMobileApp"] = true;

                string sSqlConnectionString = "";
                string databaseName = AppManager.DatabaseName;
                if (AppManager.MultiDatabase)
                {
                    try
                    {
                        AppManager.CurrentDatabase = C.Str(Ids["DBName"]);
                        databaseName = C.Str(Ids["DBName"]);
                    }
                    catch
                    { 
                    }
                }
                sSqlConnectionString = AppManager.ConnectionStringOf(databaseName);
                MSDataTier dt = new MSDataTier(sSqlConnectionString);

                IModel reImbmasterdbobject = new M_WF_Reimbursement();
                reImbmasterdbobject.Load(hdNames);
                DataTable data = (DataTable)reImbmasterdbobject.DataSource;

                if (data != null && data.Rows.Count > 0)
                {
                    try
                    {
                        // A null document column makes the byte[] cast throw; that exception, like
                        // any error writing the file, ends up in Error through the catch below.
                        byte[] bytes = (Byte[])data.Rows[0]["document"];
                        string filename = C.Str(data.Rows[0]["actualname"]).Replace(" ", "_");
                        if (filename != "")
                        {
                            string filetype = Path.GetExtension(filename);
                            // Spaces in the stored name become underscores, and a 32-character hex
                            // GUID is inserted before the extension. scan copy.pdf becomes
                            // scan_copy followed by the GUID and .pdf, so repeated downloads get
                            // distinct names. Only the file name, not the full path, is returned
                            // in DownloadPath.
                            string strholder = HttpRuntime.AppDomainAppPath + "view/temp/" + Path.GetFileNameWithoutExtension(filename) + Guid.NewGuid().ToString().Replace("-","") + filetype;
                            System.IO.File.WriteAllBytes(strholder, bytes);
                            strholder = Path.GetFileName(strholder);
                            result.Success = true;
                            result.DownloadPath = strholder;
                            result.Error = "File created successfully";
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Error = ex.Message;
                    }
                }
            }
            catch(Exception ex)
            {
                result.Error = ex.Message;
            }

            Context.Response.Write(js.Serialize(result));
        }

        /// <summary>
        /// Reply of DownloadAttachment. Error carries either the failure text or the success
        /// notice, and DownloadPath holds the file name under view/temp.
        /// </summary>
        public class DocumentResult
        {
            public bool Success { get; set; }
            public string Error { get; set; }
            public string DownloadPath { get; set; }
        }

    }
}
