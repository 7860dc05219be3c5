using System.Collections.Specialized;
using System.Data;
using Conversion;

namespace EasyPay.Model.DAO.MsSql
{
    /// <summary>
    /// Reimbursement claims: years of a salary head, claim lists, expense lines and documents of a claim.
    /// The session forms read the logged-in employee; the ...WithoutSession forms get it in the request.
    /// Other Types run the request's "Sql" (built by M_WF_Reimbursement).
    /// </summary>
    public class WF_Reimbursement : DaoBase
    {
        public override DataTable SelectData(HybridDictionary hash, out string error)
        {
            switch (C.Str(hash["Type"]))
            {
                case "LoadReimbursementYear":
                    hash["Sql"] = @"select reimbursementyear_pid, salaryhead_fid, reimbursementyearname, reimbursementyearstartmonthval, reimbursementyearendmonthval
                        from tbl_reimbursementyear where salaryhead_fid = " + C.Int(hash["SHead"]) + @"
                        order by reimbursementyearstartmonthval";
                    break;
                case "GetReimExpenseList":
                case "GetReimExpenseListWithoutSession":
                    hash["Sql"] = @"select reim_detail_pid, reimbursement_fid, expensedate, expensename, fromlocation, tolocation, amount, narration, verifiercomment
                        from tbl_reimbursement_detail where reimbursement_fid = " + C.Int(hash["ReimID"]) + @"
                        order by reim_detail_pid";
                    break;
                case "LoadAttachment":
                case "LoadAttachmentWithoutSession":
                    // documents of the claim, with the last action on each (submitted by the employee, or accepted/rejected
                    // by an approver); "CheckAttach": the claim's salary head wants its documents approved
                    hash["Sql"] = @"select d.reimbursement_document_pid, d.documentname, d.documentdescription, d.actualname,
                        isnull(d.approved, 0) as myapproved, isnull(d.actiondate, d.documentdate) as actiondate,
                        " + EmployeeName("e") + @" as empname
                        from tbl_reimbursement_document d
                        left join tbl_employee e on e.employee_pid = isnull(d.approvedby_fid, d.employee_fid)
                        where d.reimbursement_fid = " + C.Int(hash["ID"]) + @"
                        order by d.reimbursement_document_pid
                        select s.salaryhead_pid from tbl_reimbursement r
                        join tbl_salaryhead s on s.salaryhead_pid = r.salaryhead_fid
                        where r.reimbursement_pid = " + C.Int(hash["ID"]) + " and isnull(s.isattachmentapproval, 0) = 1";
                    DataSet ds = base.SelectDataSet(hash, out error);
                    if (ds == null || ds.Tables.Count < 2) return null;
                    hash["CheckAttach"] = ds.Tables[1];
                    return ds.Tables[0];
            }
            return base.SelectData(hash, out error);
        }

        public override DataSet SelectDataSet(HybridDictionary hash, out string error)
        {
            switch (C.Str(hash["Type"]))
            {
                case "ShowREM":
                    hash["Sql"] = ShowREM(Users.LoginEmployeeId);
                    hash["GetCurrentSql"] = hash["Sql"];
                    break;
                case "ShowREMWithoutSession":
                    hash["Sql"] = ShowREM(C.Int(hash["employee_pid"]));
                    break;
            }
            return base.SelectDataSet(hash, out error);
        }

        /// <summary>
        /// Claim lists of an employee, each claim with one movement row (action, subaction, level and the other
        /// employee of that movement as empname): [0] my claims with my latest movement, [1] claims waiting for my
        /// action, [2] claims sent to me with their latest received movement.
        /// </summary>
        static string ShowREM(int employeeId)
        {
            string cols = @"select r.employee_fid as employeeid, r.reimbursement_pid, r.claimdate, s.salaryhead_pid, s.salaryheadname,
                m.level, r.claimedamount, r.reimbursementyear_fid, r.tdsyear_fid, r.costcenter_fid,
                (select count(*) from tbl_reimbursement_detail x where x.reimbursement_fid = r.reimbursement_pid) as detailscount,
                (select count(*) from tbl_reimbursement_document x where x.reimbursement_fid = r.reimbursement_pid) as docscount,
                isnull(r.sanctionedamount, 0) as sanctionedamount, " + EmployeeName("e") + @" as empname,
                r.periodfrom, r.periodto, r.placefrom, r.placeto, m.action, m.subaction
                from tbl_reimbursement r
                join tbl_salaryhead s on s.salaryhead_pid = r.salaryhead_fid
                join tbl_reimbursement_movement m on m.reimbursement_fid = r.reimbursement_pid
                left join tbl_employee e on e.employee_pid = m.otheremployee_fid ";
            string myLatest = @"m.reimbursementmovement_pid = (select max(x.reimbursementmovement_pid) from tbl_reimbursement_movement x
                where x.reimbursement_fid = r.reimbursement_pid and x.employee_fid = " + employeeId + ")";
            string sql = cols + " where r.employee_fid = " + employeeId + " and " + myLatest + " order by r.claimdate desc, r.reimbursement_pid desc ";
            sql += cols + " where r.status = 'SUBMIT' and r.approver_fid = " + employeeId + " and " + myLatest + " order by r.claimdate desc, r.reimbursement_pid desc ";
            sql += cols + @" where m.reimbursementmovement_pid = (select max(x.reimbursementmovement_pid) from tbl_reimbursement_movement x
                where x.reimbursement_fid = r.reimbursement_pid and x.subaction = 'RECEIVE')
                and exists (select 1 from tbl_reimbursement_movement x where x.reimbursement_fid = r.reimbursement_pid
                and x.employee_fid = " + employeeId + @" and x.action = 'SUBMIT' and x.subaction = 'RECEIVE')
                order by r.claimdate desc, r.reimbursement_pid desc";
            return sql;
        }
    }
}
