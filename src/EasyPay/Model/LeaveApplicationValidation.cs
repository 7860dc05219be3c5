/*
 * Checks a leave application and reports the first check that fails. ValidateLA starts from a
 * failed result and tests the date order locally. It then runs one batch of two queries through
 * DaoBase: an overlap count over the employee's other applications, and the chosen leave type's
 * balance settings. Each failure returns at once, so only one ErrorMsg is given, and isPrompt and
 * isBlock stay false on every path.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using Conversion;
using EasyPay.Model.DAO;

namespace EasyPay.Model
{
    /// <summary>
    /// Checks a leave application before it is stored: dates in order, no other application over the same dates,
    /// enough balance for a leave type that keeps one, and a certificate when the type asks for one.
    /// Answers isSuccess (1 ok, 0 failed), ErrorMsg, isPrompt, isBlock.
    /// </summary>
    public static class LeaveApplicationValidation
    {
        public static HybridDictionary ValidateLA(HybridDictionary hash)
        {
            HybridDictionary result = new HybridDictionary();
            // isSuccess stays 0 until every check has passed.
            result["isSuccess"] = 0;
            result["ErrorMsg"] = "";
            result["isPrompt"] = false;
            result["isBlock"] = false;

            DateTime from = C.Date(hash["dtLeaveFrom"]);
            DateTime to = C.Date(hash["dtLeaveTo"]);
            double days = C.Dbl(hash["TotalDays"]);
            // Equal dates pass, as a one-day leave.
            if (from > to)
            {
                result["ErrorMsg"] = "From date should not be later than to date.";
                return result;
            }

            string err;
            IDao dao = new DaoBase();
            HybridDictionary h = new HybridDictionary();
            // Two ranges overlap when each starts on or before the other ends. For example, an
            // existing 10–12 against a new 12–14 gives 10 <= 14 and 12 >= 12, so it counts. Only
            // statuses P and A count, and the application's own id is excluded so that an edit
            // does not clash with itself. A missing balance row reads as 0.
            h["Sql"] = @" select count(*) as cnt from tbl_la where employee_fid = " + C.Int(hash["EmployeeID"]) + @" and status in ('P', 'A')
                            and la_pid <> " + C.Int(hash["ApplicationID"]) + " and fromdate <= '" + to.ToString("yyyy-MM-dd") + "' and todate >= '" + from.ToString("yyyy-MM-dd") + @"'
                        select c.attendancecategorydisplayname, c.hasbalance, c.attachpolicydays, isnull(b.balance, 0) as balance
                            from tbl_attendancetype t
                            join tbl_attendancecategory c on c.attendancecategory_pid = t.attendancecategory_fid
                            left join tbl_leavebalance b on b.attendancetype_fid = t.attendancetype_pid and b.employee_fid = " + C.Int(hash["EmployeeID"]) + @"
                            where t.attendancetype_pid = " + C.Int(hash["LeaveType"]);
            DataSet ds = dao.SelectDataSet(h, out err);
            if (ds == null)
            {
                result["ErrorMsg"] = err;
                return result;
            }
            if (C.Int(ds.Tables[0].Rows[0]["cnt"]) > 0)
            {
                result["ErrorMsg"] = "An application already exists for the dates " + from.ToString("dd/MM/yyyy") + " to " + to.ToString("dd/MM/yyyy") + ".";
                return result;
            }
            if (ds.Tables[1].Rows.Count == 0)
            {
                result["ErrorMsg"] = "Select a valid leave type.";
                return result;
            }
            DataRow type = ds.Tables[1].Rows[0];
            // For example, a balance of 2 with 3 days applied fails; a type without hasbalance
            // skips this check.
            if (C.Bool(type["hasbalance"]) && C.Dbl(type["balance"]) < days)
            {
                result["ErrorMsg"] = "Insufficient balance for " + C.Str(type["attendancecategorydisplayname"]) + ": " + C.Dbl(type["balance"]) + " day(s) available, " + days + " applied.";
                return result;
            }
            // An attachpolicydays of 0 turns this rule off. With 3, a 4-day application asks for a
            // certificate, while a 3-day one passes.
            if (C.Bool(hash["ValidateCertificateAtt"]) && C.Dbl(type["attachpolicydays"]) > 0 && days > C.Dbl(type["attachpolicydays"]))
            {
                result["ErrorMsg"] = "Please attach a certificate for " + C.Str(type["attendancecategorydisplayname"]) + " of more than " + C.Dbl(type["attachpolicydays"]) + " day(s).";
                return result;
            }

            result["isSuccess"] = 1;
            return result;
        }
    }
}
