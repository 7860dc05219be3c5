/*
 * Serves employee profile data and a paged employee list to a client as JSON through ASMX web
 * methods. GetEmpProfile and GetMyProfile read the logged-in employee's first row from
 * Users.DtEmployee and build label-to-value dictionaries whose keys mostly carry two-digit
 * prefixes. They write the result to the response wrapped in a mycallback(...) call. GetMyProfile
 * also runs one batch of three queries through M_Login to add the image, prime reporting person
 * and Aadhaar number. GetEmployees reads paging and sort parameters, stores the sort clause in
 * Users.QuerySortStatement, which GetEmployeeSql then appends to its query, and returns one page
 * as page/total/records/rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Data;
using EasyPay.Model.DAO.MsSql;
using Utils;
using Conversion;
using DAL;

namespace EasyPayMobile.Services
{
    /// <summary>
    /// ScriptService lets the script-method attributes below answer GET requests with JSON, but the
    /// void methods write their own output to Response instead.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class EmployeeProfile : System.Web.Services.WebService
    {

        /// <summary>
        /// Shape serialized by GetEmpProfile, where EmpData holds the display label as key and the
        /// display text as value.
        /// </summary>
        private class EmpProfile
        {
            public int EmpID { get; set; }
            public Dictionary<string, string> EmpData { get; set; }
            public string DP { get; set; }
        }

        /// <summary>
        /// Shape serialized by GetMyProfile, with the employee's fields split into a Personal group
        /// and a BasicInfo group, and DP holding Base64 text of an image when one is found.
        /// </summary>
        private class MyProfile
        {
            public int EmpID { get; set; }
            public string MyEmpCode { get; set; }
            public string MyName { get; set; }
            public Dictionary<string, string> Personal { get; set; }
            public Dictionary<string, string> BasicInfo { get; set; }
            public string DP { get; set; }
        }

        /// <summary>
        /// One employee in a GetEmployees page, where id is employee_pid and cell holds seven
        /// values in column order: code, name, date of birth, branch, department, grade,
        /// designation.
        /// </summary>
        public class EmployeeRow
        {
            public int id { get; set; }

            public List<string> cell { get; set; }
        }

        /// <summary>
        /// total is the page count, page the requested page, and records the full number of
        /// matching employees.
        /// </summary>
        public class EmpList
        {
            public int total { get; set; }

            public int page { get; set; }

            public int records { get; set; }

            public List<EmployeeRow> rows { get; set; }
        }

        public class TableRow
        {
            public int id { get; set; }

            public List<string> cell { get; set; }
        }

        /// <summary>
        /// Same page shape as EmpList, returned by TestMethod2 and serialized by the framework
        /// itself.
        /// </summary>
        public class JqGridData
        {
            public int total { get; set; }

            public int page { get; set; }

            public int records { get; set; }

            public List<TableRow> rows { get; set; }
        }

        public class jqGridSearchFilterItem
        {
            public string field { get; set; }
            public string op { get; set; }
            public string data { get; set; }
        }

        /// <summary>
        /// Target of the filters JSON: groupOp names how the rules combine, and each rule carries
        /// field, op and data.
        /// </summary>
        public class jqGridSearchFilter
        {
            public string groupOp { get; set; }
            public List<jqGridSearchFilterItem> rules { get; set; }
        }

        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        [WebMethod]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void Test1()
        {
            // The payload is a fixed callback call, so its character count equals its byte count
            // for the content-length header.
            var js = "mycallback({\"a\": 1})";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.AddHeader("content-length", js.Length.ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(js);
            // Skips the remaining pipeline events after the manual write, ending the request here.
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void GetEmpProfile()
        {
            var empProfile = new EmpProfile();
            // Needs at least one row in DtEmployee, or indexing Rows[0] throws.
            DataRow dr = EasyPay.Users.DtEmployee.Rows[0];
            empProfile.EmpID = EasyPay.Users.LoginEmployeeId;

            string myName = "";
            // With no title, the prefix is "Mr." when gender is blank or "m" in any case,
            // otherwise "Mrs."; gender "F", fname "X", empty mname and lname "Y" give "Mrs. X  Y",
            // with two spaces where mname would be.
            if (Conversion.C.IsBlank(dr["title"]))
            {
                if (Conversion.C.IsBlank(dr["gender"]) || Conversion.C.Str(dr["gender"]).ToLower()=="m")
                    myName = "Mr. " + Conversion.C.Str(dr["fname"]) + " " + Conversion.C.Str(dr["mname"]) + " " + Conversion.C.Str(dr["lname"]);
                else
                    myName = "Mrs. " + Conversion.C.Str(dr["fname"]) + " " + Conversion.C.Str(dr["mname"]) + " " + Conversion.C.Str(dr["lname"]);
            }
            else
            {
                // A title replaces the gender-based prefix and is trimmed; the name parts are
                // joined the same way.
                myName = Conversion.C.Str(dr["title"]).Trim() + " " + Conversion.C.Str(dr["fname"]) + " " + Conversion.C.Str(dr["mname"]) + " " + Conversion.C.Str(dr["lname"]);
            }

            // Capacity 15 covers these eleven entries plus the four unit-master entries. Dates use
            // dd-MM-yyyy, so 5 March 1990 becomes "05-03-1990", and blank PAN or email shows "NA".
            empProfile.EmpData = new Dictionary<string, string>(15) {
                    {"Employee Code", Conversion.C.Str(dr["employeecode"])},
                    {"Employee Name",myName},
                    {"01Gender", Conversion.C.IsBlank(dr["gender"]) || Conversion.C.Str(dr["gender"]).ToLower()=="m"?"Male":"Female"},
                    {"02Date of Birth", Conversion.C.Date(dr["dateofbirth"]).ToString("dd-MM-yyyy")},
                    {"03Date of Joining", Conversion.C.Date(dr["dateofjoining"]).ToString("dd-MM-yyyy")},
                    {"04PAN", Conversion.C.IsBlank(dr["pan"])?"NA":Conversion.C.Str(dr["pan"])},
                    {"05Email", Conversion.C.IsBlank(dr["email"])?"NA":Conversion.C.Str(dr["email"])},
                    {"06Branch", Conversion.C.Str(dr["branchname"])},
                    {"07Department", Conversion.C.Str(dr["departmentname"])},
                    {"08Grade", Conversion.C.Str(dr["gradename"])},
                    {"09Designation", Conversion.C.Str(dr["designationname"])}
                };

            // Only when EnableUnitMaster is on are the entries keyed 10 to 13 added, each showing
            // "NA" when blank.
            if (EasyPay.Users.EnableUnitMaster) empProfile.EmpData.Add("10Unit", Conversion.C.IsBlank(dr["unitname"]) ? "NA" : Conversion.C.Str(dr["unitname"]));
            if (EasyPay.Users.EnableUnitMaster) empProfile.EmpData.Add("11Employee Category", Conversion.C.IsBlank(dr["employeecategoryname"]) ? "NA" : Conversion.C.Str(dr["employeecategoryname"]));
            if (EasyPay.Users.EnableUnitMaster) empProfile.EmpData.Add("12Project", Conversion.C.IsBlank(dr["projectname"]) ? "NA" : Conversion.C.Str(dr["projectname"]));
            if (EasyPay.Users.EnableUnitMaster) empProfile.EmpData.Add("13Division", Conversion.C.IsBlank(dr["divisionname"]) ? "NA" : Conversion.C.Str(dr["divisionname"]));

            var serializer = new JavaScriptSerializer();
            var jsonData = serializer.Serialize(empProfile);
            // The callback name is always mycallback, whatever the request asks for.
            var js = "mycallback(" + jsonData.ToString() + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            // The length is the byte count under the response encoding, so under UTF-8 a character
            // such as "é" counts as two bytes.
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(js).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(js);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(UseHttpGet = true, ResponseFormat = ResponseFormat.Json)]
        public void GetMyProfile()
        {
            LogWriter log = new LogWriter("Progile");
            // The step messages written through this log show how far a request got before any
            // failure.
            log.LogWrite("start");
            var myProfile = new MyProfile();
            // Same precondition as GetEmpProfile: DtEmployee must hold a row.
            DataRow dr = EasyPay.Users.DtEmployee.Rows[0];

            myProfile.EmpID = EasyPay.Users.LoginEmployeeId;
            myProfile.MyEmpCode = Conversion.C.Str(dr["employeecode"]);

            string myName = "";
            // Same naming rule as GetEmpProfile, kept in step so both methods show the same name.
            if (Conversion.C.IsBlank(dr["title"]))
            {
                if (Conversion.C.IsBlank(dr["gender"]) || Conversion.C.Str(dr["gender"]).ToLower() == "m")
                    myName = "Mr. " + Conversion.C.Str(dr["fname"]) + " " + Conversion.C.Str(dr["mname"]) + " " + Conversion.C.Str(dr["lname"]);
                else
                    myName = "Mrs. " + Conversion.C.Str(dr["fname"]) + " " + Conversion.C.Str(dr["mname"]) + " " + Conversion.C.Str(dr["lname"]);
            }
            else
            {
                myName = Conversion.C.Str(dr["title"]).Trim() + " " + Conversion.C.Str(dr["fname"]) + " " + Conversion.C.Str(dr["mname"]) + " " + Conversion.C.Str(dr["lname"]);
            }

            myProfile.MyName = myName;
            log.LogWrite("name id code complete");

            HybridDictionary criterias = new HybridDictionary();
            // First of three statements sent as one batch: it picks a single image row, preferring
            // rows with employeeimagedefault set, where null sorts as 0.
            string sql = @"select top 1 employee_fid, employeeimage
                        from tbl_employeeimage
                        where employee_fid = " + EasyPay.Users.LoginEmployeeId + @" 
                        and company_fid = " + EasyPay.Users.CompanyID + @" order by isnull(employeeimagedefault,0) desc ";
            // Second statement: prime reporting rows only, latest fromDate first; coalesce turns
            // missing name parts into empty strings.
            sql += @"  select reportingtype_fid,employeereporting_pid*1000000 as employeereportinglog_pid , 
                        employeecode,coalesce(fname,'')+' '+coalesce(mname,'')+' '+coalesce(lname,'') as employeename,reportingname , 
                        fromDate 
                        from tbl_employeereporting 
                        join tbl_employee on targetreportingto_fid=employee_pid 
                        join dbo.tbl_employeereportingtype on reportingtype_pid =reportingtype_fid 
                        where isnull(primereporting,0)=1 and targetemployee_fid=" + EasyPay.Users.LoginEmployeeId + @" and tbl_employeereporting.company_fid=" + EasyPay.Users.CompanyID + @" 
                        order by fromdate desc";

            // Third statement: KYC rows of type 'A', whose Kyc_Number fills the Aadhaar entry
            // below.
            sql += @" select employee_fid,Kyc_Number from [dbo].[tbl_employee_kyc]
                            where Kyc_Type='A' and company_fid = " + EasyPay.Users.CompanyID + " and employee_fid = " + EasyPay.Users.LoginEmployeeId + " "; 
            // The batch text and the Type and Mode values travel to the model in this dictionary.
            criterias["Sql"] = sql;
            
            criterias["Type"] = "LoadEmployeeImage";
            criterias["Mode"] = "D";
            log.LogWrite("query before : " + sql);

            EasyPay.Model.IModel md = new EasyPay.Model.M_Login();
            md.Load(criterias);
            log.LogWrite("query compalete");

            // When the model yields no DataSet, Personal, BasicInfo and DP stay null and only
            // EmpID, MyEmpCode and MyName are serialized.
            DataSet ds = (DataSet)md.DataSource;

            if (ds != null)
            {
                log.LogWrite("dataset ");
                // Table order follows statement order in the batch, so reordering the SQL means
                // reordering these three lines.
                DataTable dtEmpImg = ds.Tables[0];
                DataTable dtReporting = ds.Tables[1];
                DataTable dtPAAdhar = ds.Tables[2];

                // Aadhaar stays an empty string, not "NA", when there is no KYC row or its number
                // is blank.
                string sAadhar = "";
                if (dtPAAdhar.Rows.Count > 0)
                {
                    if (!Conversion.C.IsBlank(dtPAAdhar.Rows[0]["Kyc_Number"]))
                        sAadhar = Conversion.C.Str(dtPAAdhar.Rows[0]["Kyc_Number"]);
                }

                log.LogWrite("before personal");
                // Capacity 7 matches the seven entries exactly.
                myProfile.Personal = new Dictionary<string, string>(7) {
                    {"01Gender", Conversion.C.IsBlank(dr["gender"]) || Conversion.C.Str(dr["gender"]).ToLower()=="m"?"Male":"Female"},
                    {"02Date of Birth", Conversion.C.Date(dr["dateofbirth"]).ToString("dd-MM-yyyy")},
                    {"03Date of Joining", Conversion.C.Date(dr["dateofjoining"]).ToString("dd-MM-yyyy")},
                    {"04Mobile", Conversion.C.IsBlank(dr["mobile"])?"NA":Conversion.C.Str(dr["mobile"])},
                    {"05Email", Conversion.C.IsBlank(dr["email"])?"NA":Conversion.C.Str(dr["email"])},
                    {"06PAN",Conversion.C.IsBlank(dr["pan"])?"NA":Conversion.C.Str(dr["pan"])},
                    {"07Aadhaar",sAadhar}
                };
                log.LogWrite("after personal");

                // Row 0 is the reporting person with the latest fromDate, because of the query's
                // ordering.
                string sReporting = "No Reporting Person";
                if (dtReporting.Rows.Count > 0)
                    sReporting = Conversion.C.Str(dtReporting.Rows[0]["employeename"]);

                log.LogWrite("before basicinfo");
                // Keys run 00 to 04 here and 05 to 08 below, within capacity 9.
                myProfile.BasicInfo = new Dictionary<string, string>(9) {
                    {"00Reporting Person",sReporting},
                    {"01Branch", Conversion.C.Str(dr["branchname"])},
                    {"02Department", Conversion.C.Str(dr["departmentname"])},
                    {"03Grade", Conversion.C.Str(dr["gradename"])},
                    {"04Designation", Conversion.C.Str(dr["designationname"])}
                };
                log.LogWrite("after basicinfo");

                if (EasyPay.Users.EnableUnitMaster) myProfile.BasicInfo.Add("05Unit", Conversion.C.IsBlank(dr["unitname"]) ? "NA" : Conversion.C.Str(dr["unitname"]));
                if (EasyPay.Users.EnableUnitMaster) myProfile.BasicInfo.Add("06Employee Category", Conversion.C.IsBlank(dr["employeecategoryname"]) ? "NA" : Conversion.C.Str(dr["employeecategoryname"]));
                if (EasyPay.Users.EnableUnitMaster) myProfile.BasicInfo.Add("07Project", Conversion.C.IsBlank(dr["projectname"]) ? "NA" : Conversion.C.Str(dr["projectname"]));
                if (EasyPay.Users.EnableUnitMaster) myProfile.BasicInfo.Add("08Division", Conversion.C.IsBlank(dr["divisionname"]) ? "NA" : Conversion.C.Str(dr["divisionname"]));
                log.LogWrite("after basicinfo");
                
                log.LogWrite("before Image");
                // An image row with a blank image leaves DP null; the default picture is used only
                // when no image row exists.
                if (dtEmpImg != null && dtEmpImg.Rows.Count>0)
                {
                    if (!Conversion.C.IsBlank(dtEmpImg.Rows[0]["employeeimage"]))
                        myProfile.DP = Convert.ToBase64String((byte[])dtEmpImg.Rows[0]["employeeimage"]);
                }
                else
                {
                    // Any failure while loading the default picture is caught and leaves DP null.
                    try
                    {
                        string img = "";
                        if (Conversion.C.Str(dr["gender"]).ToLower() == "m" || Conversion.C.IsBlank(dr["gender"]))
                            img = "m_profile.png";
                        else
                            img = "f_profile.png";
                        // MapPath("") gives the folder of the current request, and removing every
                        // "Services" from it points at the site folder, for example a path ending
                        // in \Services becomes one ending in \ followed by images/m_profile.png.
                        string path = HttpContext.Current.Request.MapPath("").Replace("Services","") + "images/" + img;
                        byte[] binImg;

                        using (System.Drawing.Image imageIn = System.Drawing.Image.FromFile(path))
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            // The PNG file is re-encoded as JPEG before Base64 encoding.
                            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            binImg = ms.ToArray();
                        }

                        if (!Conversion.C.IsBlank(binImg))
                            myProfile.DP = Convert.ToBase64String(binImg);
                    }
                    catch
                    {
                    }
                }

            }
            log.LogWrite("after Image");
            var serializer = new JavaScriptSerializer();
            var jsonData = serializer.Serialize(myProfile);
            var js = "mycallback(" + jsonData.ToString() + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            // Unlike GetEmpProfile, no content-length header is set here.
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(js);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Shared by GetEmployees and GetEmployeeSql: GetEmployeeSql assigns the built query here
        /// and also returns it.
        /// </summary>
        private string sql = "";

        [WebMethod(EnableSession=true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, UseHttpGet = true)]
        public void GetEmployees()
        {
            int pageNo = Conversion.C.Int(HttpContext.Current.Request.Params["page"]);
            // A rows value of 0 makes the page-count division below throw.
            int rowSize = Conversion.C.Int(HttpContext.Current.Request.Params["rows"]);
            string sortField = HttpContext.Current.Request.Params["sidx"];
            string sortOrder = HttpContext.Current.Request.Params["sord"];
            // A sort clause is built only when sidx is letters and underscores; sidx
            // "employeecode" with sord "desc" gives " order by employeecode desc", and any other
            // sord gives asc. It must be stored before GetEmployeeSql runs, since that method
            // reads it.
            EasyPay.Users.QuerySortStatement = System.Text.RegularExpressions.Regex.IsMatch(sortField ?? "", "^[A-Za-z_]+$") ? " order by " + sortField + (sortOrder == "desc" ? " desc" : " asc") : "";

            // Fixed to true, so filters is parsed whenever it is present.
            var _search = true;
            var filters = HttpContext.Current.Request.Params["filters"];
            var searchField = HttpContext.Current.Request.Params["searchField"];
            var searchString = HttpContext.Current.Request.Params["searchString"];
            string err = "";

            int dataSize = 205;
            
            HybridDictionary criterias = new HybridDictionary();
            DAL.MSDataTier objDAL = new DAL.MSDataTier();

            // Page 3 with 10 rows gives startRow 20 and endRow 30.
            int startRow = (pageNo-1)*rowSize;
            int endRow = startRow + rowSize;
            
            // endRow is passed as the row limit, so the query returns the first endRow sorted rows
            // and the loop below cuts the requested page from them.
            sql = GetEmployeeSql(endRow);
            System.Data.DataTable dtResult = objDAL.ExecuteDataTable(sql, out err);
            // Every row carries the same TotalRowCount, so row 0 is enough; no rows means 0
            // records.
            dataSize = dtResult.Rows.Count > 0 ? Conversion.C.Int(dtResult.Rows[0]["TotalRowCount"]) : 0;

            
            jqGridSearchFilter searchRule = null;
            if (_search && !string.IsNullOrEmpty(filters))
            {
                var serializer = new JavaScriptSerializer();
                searchRule = serializer.Deserialize<jqGridSearchFilter>(filters);
            }

            List<EmployeeRow> finalList = new List<EmployeeRow>(rowSize);
            // Both bounds matter: with 25 records, page 3 of size 10 reads rows 20 to 24 only.
            for (int i = startRow; i < endRow && i < dtResult.Rows.Count; i++)
            {
                DataRow dr = dtResult.Rows[i];

                finalList.Add(new EmployeeRow() {
                    id=Conversion.C.Int(dr["employee_pid"]),
                    cell = new List<string>(2) {
                        string.Format("{0}", Conversion.C.Str(dr["employeecode"])),
                        string.Format("{0}", Conversion.C.Str(dr["employeename"])),
                        string.Format("{0}", Conversion.C.Date(dr["dateofbirth"]).ToString("dd-MM-yyyy")),
                        string.Format("{0}", Conversion.C.Str(dr["branchname"])),
                        string.Format("{0}", Conversion.C.Str(dr["departmentname"])),
                        string.Format("{0}", Conversion.C.Str(dr["gradename"])),
                        string.Format("{0}", Conversion.C.Str(dr["designationname"]))
                    }
                });
            }

            var finalResult = new EmpList() {
                total = (dataSize + rowSize - 1) / rowSize,
                page=pageNo,
                records= dataSize,
                rows = finalList
            };

            JavaScriptSerializer oSerializer = new JavaScriptSerializer();
            string outputJsonString = oSerializer.Serialize(finalResult);
            string callback = HttpContext.Current.Request.Params["callback"];
            
            // The serialized page is placed under the key d.
            var jsonString = string.Format("{{d: {0}}}", outputJsonString);
            // The callback wraps the output only when it is a valid JavaScript identifier;
            // otherwise the plain wrapped JSON is written.
            var responseString = string.IsNullOrEmpty(callback) || !System.Text.RegularExpressions.Regex.IsMatch(callback, "^[A-Za-z_$][A-Za-z0-9_$]*$") ? jsonString : string.Format("{0}({1});", callback, jsonString);

            
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Write(responseString);
        }

        /// <summary>
        /// Builds the employee list query; with pgSize above zero it prepends a total count and
        /// limits the result to pgSize rows.
        /// </summary>
        private string GetEmployeeSql(int pgSize)
        {
            // Fixed to false, so the filter excluding non-active employees is always added.
            bool resigned = false;
            string nonactive = "";
            if (!resigned) nonactive = " and coalesce(tbl_employee.employeenonactive,0) = 0";

            // ESS managers under the attendance restriction are left out of their own list.
            if (EasyPay.Users.RestrictMssInAttendance && EasyPay.Users.ModuleName == "ESS" && EasyPay.Users.ESSManager)
                nonactive += "       and  employee_pid not in (" + EasyPay.Users.LoginEmployeeId + ") ";


            string strselect = @"select ";
            string sSelCol = @" 0 as TotalRowCount,
                            employee_pid, 
                            employeecode,(                            
                            coalesce(fname,'') + ' ' +
                            coalesce(mname,'') + ' ' +
                            coalesce(lname,'')
                            )
                            as employeename, dateofbirth, branchname,
                            departmentname,
                            gradename,branch_fid,
                            designationname,employeecategoryname,divisionname,projectname,unitname,ct_fid,cast(isnull(gradewisestructure,0) as int) as gradewise";

            // QueryConstants.sqlPlus and condPlus are spliced into the FROM and WHERE text, which
            // the count statement reuses.
            string sFrom = @" from " + QueryConstants.sqlPlus + @" left join tbl_branch on tbl_branch.branch_pid = tbl_employee.branch_fid 
                            left join tbl_region on region_pid=tbl_branch.region_fid
                            left join tbl_department on tbl_department.department_pid = tbl_employee.department_fid
                            left join tbl_grade on tbl_grade.grade_pid = tbl_employee.grade_fid
                            left join tbl_designation on tbl_designation.designation_pid = tbl_employee.designation_fid
                            left join tbl_unit on tbl_unit.unit_pid = tbl_employee.unit_fid
                            left join tbl_employeecategory on tbl_employeecategory.employeecategory_pid = tbl_employee.employeecategory_fid
                            left join tbl_division on tbl_division.division_pid = tbl_employee.division_fid
                            left join tbl_project on tbl_project.project_pid = tbl_employee.project_fid 
                            " +
                           " where tbl_employee.company_fid = " + EasyPay.Users.CompanyID + QueryConstants.condPlus;

            sFrom += nonactive;
            sql = strselect + sSelCol + sFrom;

            if (pgSize > 0)
            {
                // The count runs over the same FROM and WHERE text, so it matches the rows the
                // list would return without the row limit.
                string sSelCount = "declare @TotalCount int; set @TotalCount = (" + strselect + " count(*) " + sFrom + ");";

                sql += EasyPay.Users.QuerySortStatement;
                // This swap needs the exact text "0 as TotalRowCount" in sSelCol; changing that
                // text silently leaves TotalRowCount at 0.
                sql = sql.Replace("0 as TotalRowCount", "@TotalCount as TotalRowCount");
                // With pgSize 30 the batch reads: declare and set @TotalCount, set rowcount 30,
                // the sorted select, then set rowcount 0 to lift the limit again.
                sql = sSelCount + " set rowcount " + pgSize + ";" + sql + " set rowcount 0;";
            }
            else
            {
                // Without a positive pgSize, no count is prepended and TotalRowCount stays the
                // literal 0.
                sql += EasyPay.Users.QuerySortStatement;
            }
            return sql;
        }

        [WebMethod(EnableSession=true)]
        public string TestMethod(int page, int rows, string sidx, string sord)
        {
            return null;
        }

        /// <summary>
        /// Pages through 205 numbered rows that are generated in code instead of read from the
        /// database.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public JqGridData TestMethod2(int page, int rows, string sidx, string sord, bool _search, string filters)
        {
            int dataSize = 205;
            
            int startRow = (page - 1) * rows;
            // endRow is clamped to 205, so page 21 with 10 rows gives startRow 200 and endRow 205.
            int endRow = startRow + rows < dataSize ? startRow + rows : dataSize;

            jqGridSearchFilter searchRule = null;
            if (_search && !string.IsNullOrEmpty(filters))
            {
                var serializer = new JavaScriptSerializer();
                searchRule = serializer.Deserialize<jqGridSearchFilter>(filters);
            }

            List<TableRow> finalList = new List<TableRow>(rows);
            for (int i = startRow; i < endRow; i++)
            {
                // Each row's cell holds "Name" and "Title" followed by the row index, for example
                // Name200 and Title200.
                finalList.Add(new TableRow() { id = i, cell = new List<string>(2) { string.Format("Name{0}", i), string.Format("Title{0}", i) } });
            }

            return new JqGridData() { total = (dataSize + rows - 1) / rows, page = page, records = dataSize, rows = finalList };
        }
    }
}
