using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Web.Services;
using EasyPay.Model.DAO;
using Conversion;

namespace EasyPayMobile.Services
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class Loan : System.Web.Services.WebService
    {
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }
        /// <summary>
        /// Handles a GET for the logged-in employee's loans and writes the result straight to the
        /// response instead of returning a value, so the method's return type is void.
        /// </summary>
        [WebMethod(EnableSession = true), System.Web.Script.Services.ScriptMethod(UseHttpGet = true,
                    ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void GetLoanDetails()
        {
            try
            {
            var json = new System.Web.Script.Serialization.JavaScriptSerializer();
            var sql = new HybridDictionary();
            IDao ldao = new EasyPay.Model.DAO.MsSql.LoanLedgerDetails();
            List<LoanDetails> testList = new List<LoanDetails>();
            LoanDetailsList list = new LoanDetailsList();
            List<LoanDetailsList> finallist = new List<LoanDetailsList>();
            sql["Mode"] = "D";
            sql["Type"] = "LoanDistributionList";
            // The ledger query is scoped to the employee id held for the current login, so each
            // caller sees only their own loan distributions.
            sql["EmpID"] = EasyPay.Users.LoginEmployeeId;
            var result = "";
            System.Data.DataTable dt = ldao.SelectData(sql, out result);
            // When the query yields no table, finallist stays empty and the response body becomes
            // "mycallback([])".
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    LoanDetails ld = new LoanDetails();
                    LoanBifergation lb = new LoanBifergation();
                    // The release date is sent as preformatted day-month-year text rather than a
                    // date value, so clients receive a plain string.
                    ld.DateofRelease = C.Date(dr["dateofrelease"]).ToString("dd-MM-yyyy");
                    ld.LoanDistribution_pid = C.Int(dr["loandistribution_pid"]);
                    ld.Loan_Description = dr["loan_description"].ToString();
                    ld.InterestType = dr["InterrestType"].ToString();
                    ld.LoanInstallment = C.Dec(dr["loaninstallment"]);
                    ld.LoanAmount = C.Dec(dr["loanamount"]);
                    lb.Interest = C.Dec(dr["loaninterestrecover"]);
                    lb.Principal = C.Dec(dr["loanamountrecover"]);
                    // Outstanding is the original amount minus principal recovered, ignoring
                    // interest; for example, 50000 lent with 12000 recovered gives 38000.
                    lb.OutStanding = (C.Dec(dr["loanamount"]) - C.Dec(dr["loanamountrecover"]));
                    ld.LoanBifergation = lb;
                    ld.LoanAccountNumber= dr["loanAccNumber"].ToString();
                    // A second lookup per row fetches the release record for this distribution id,
                    // adding one extra data call for every loan listed.
                    HybridDictionary paraTransFund = new HybridDictionary();
                    paraTransFund["Mode"] = "D";
                    paraTransFund["Type"] = "LoanReleaseItem";
                    paraTransFund["LoanReleaseID"] = C.Int(dr["loandistribution_pid"]);
                    EasyPay.Model.IModel mT = new EasyPay.Model.M_LoanRelease();
                    mT.Load(paraTransFund);
                    // Only when that load reports success is the rate read, and then from the
                    // first row only; otherwise InterestRate keeps its default of 0.
                    if (mT.ResultType == Enums.Result.True)
                    {
                        System.Data.DataTable dtEmp = (System.Data.DataTable)mT.DataSource;
                        ld.InterestRate = C.Dbl(dtEmp.Rows[0]["interestrate"].ToString());
                    }
                    testList.Add(ld);
                }
                list.LoanDetails = testList;
                // All rows are wrapped in one LoanDetailsList, so the serialized output is an
                // array holding a single object whose LoanDetails array carries every loan.
                finallist.Add(list);
            }
            // The JSON is wrapped in a mycallback(...) call, giving a JSONP-style body that a
            // client script can evaluate.
            string returnValue = "mycallback(" + json.Serialize(finallist) + ")";
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ContentType = "application/json";
            // The length header is the byte count of the whole wrapped string in the response's
            // own encoding, not its character count.
            HttpContext.Current.Response.AddHeader("content-length", HttpContext.Current.Response.ContentEncoding.GetByteCount(returnValue).ToString());
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.Write(returnValue);
            // Ends the request pipeline early so that nothing further is appended after the text
            // written above.
            HttpContext.Current.ApplicationInstance.CompleteRequest();
            }
            catch (Exception ex) { throw ex; }
        }

        public class LoanDetailsList
        {
            /// <summary>
            /// A public field rather than a property, which JavaScriptSerializer still includes in
            /// the output.
            /// </summary>
            public List<LoanDetails> LoanDetails = new List<LoanDetails>();

        }
        public class LoanDetails
        {
            public LoanBifergation LoanBifergation { get; set; }
            public string DateofRelease { get; set; }
            public int LoanDistribution_pid { get; set; }
            public string Loan_Description { get; set; }
            public string InterestType { get; set; }
            public decimal LoanInstallment { get; set; }
            public decimal LoanAmount { get; set; }
            public decimal LoanAmountRecover { get; set; }
            public decimal LoanInterestCover { get; set; }
            public string LoanAccountNumber { get; set; }
            public string IsFromWorkFlow { get; set; }
            public double InterestRate { get; set; }          
        }
        /// <summary>
        /// Splits a loan's recovery into principal and interest recovered, plus the principal still
        /// owed.
        /// </summary>
        public class LoanBifergation
        {
            public decimal Principal { get; set; }
            public decimal Interest { get; set; }
            public decimal OutStanding { get; set; }
        }
    }
}
