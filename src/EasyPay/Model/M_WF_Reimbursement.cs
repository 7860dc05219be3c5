/*
 * Serves the reimbursement requests that arrive with a "Type" key: Load returns the claim form's
 * lists or one stored document, Create stores a new claim, and Update runs the document and claim
 * actions. Each request acts either for the session's logged-in employee or for the ids carried in
 * the request. Every state change is built as a single SQL text (an update or insert followed by
 * two movement inserts) and handed to Run, which passes it to the DAO in one UpdateData call.
 * Accept and Reject first load the claim through PendingClaim, which in turn uses Claim; Cancel
 * calls Claim directly. Outcomes are reported through ResultType, Message, ExceptionMsg and
 * DataSource, and some values are also written back into the request hash.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using Conversion;
using EasyPay.Utils;

namespace EasyPay.Model
{
    /// <summary>
    /// Reimbursement workflow: what an employee can claim, submitting a claim (with its expense lines and documents)
    /// to the reporting manager, and the manager's actions on claims and their documents.
    /// A claim keeps its state (status SUBMIT/ACCEPT/REJECT/CANCEL, level, approver_fid = who has to act) and
    /// each action leaves two movement rows: SEND for the one who acts, RECEIVE for the other one.
    /// The session forms act for the logged-in employee; the ...WithoutSession forms for the request's EmployeeID.
    /// </summary>
    public class M_WF_Reimbursement : ModelBase
    {
        /// <summary>
        /// Every query here goes through this one DAO, except ReportingManager in ModelBase. The
        /// SQL text travels in hash["Sql"], so each method overwrites that key just before calling
        /// the DAO.
        /// </summary>
        private DAO.IDao dao = new DAO.MsSql.WF_Reimbursement();

        public override void Load(HybridDictionary hash)
        {
            // Success is set first, so only a helper's error branch changes it. Unlike Update,
            // Message and ExceptionMsg are not cleared here.
            ResultType = Enums.Result.Success;
            switch (C.Str(hash["Type"]))
            {
                case "LoadDdl":
                    LoadDdl(hash, Users.LoginEmployeeId, Users.CompanyID);
                    break;
                case "LoadDdlWithoutSession":
                    LoadDdl(hash, C.Int(hash["EmployeeID"]), C.Int(hash["CompanyID"]));
                    break;
                // A DocType other than the three listed does nothing: DataSource stays as it was
                // and ResultType stays Success.
                case "PrintReimDocument":
                    // documents of the workflows, by their kind
                    switch (C.Str(hash["DocType"]))
                    {
                        case "Reim":
                            // The arguments are the document table, its key column, the movement
                            // table of the same workflow, and the parent key column shared by the
                            // document and movement tables.
                            PrintDocument(hash, "tbl_reimbursement_document", "reimbursement_document_pid", "tbl_reimbursement_movement", "reimbursement_fid");
                            break;
                        case "LA":
                        case "Leave":
                            PrintDocument(hash, "tbl_la_document", "la_document_pid", "tbl_lamovement", "la_fid");
                            break;
                    }
                    break;
                default:
                    // ModelBase.Load throws NotSupportedException for any Type not handled above.
                    base.Load(hash);
                    break;
            }
        }

        public override void Create(HybridDictionary hash)
        {
            // the one thing created here is a claim (its Type comes from the phone)
            bool withoutSession = hash.Contains("EmployeeID");
            // The branch is chosen by whether the key "EmployeeID" is present at all, not by its
            // value, so even an entry holding null selects the request's ids. Update, by contrast,
            // decides by the Type suffix.
            InsertClaim(hash, withoutSession ? C.Int(hash["EmployeeID"]) : Users.LoginEmployeeId,
                withoutSession ? C.Int(hash["CompanyID"]) : Users.CompanyID);
        }

        public override void Update(HybridDictionary hash)
        {
            // All three are reset so that text left by an earlier call on this model is not
            // returned again.
            ResultType = Enums.Result.Success;
            Message = "";
            ExceptionMsg = "";
            string type = C.Str(hash["Type"]);
            // For example, "AcceptREMWithoutSession" acts for hash["EmployeeID"], while
            // "AcceptREM" acts for the session's LoginEmployeeId.
            int actor = type.EndsWith("WithoutSession") ? C.Int(hash["EmployeeID"]) : Users.LoginEmployeeId;
            switch (type)
            {
                case "AttachmentApproval":
                case "AttachmentApprovalWithoutSession":
                    AttachmentApproval(hash, actor);
                    break;
                case "CheckAttachment":
                case "CheckAttachmentWithoutSession":
                    // CheckAttachment takes no actor; it checks only the claim in hash["ID"].
                    CheckAttachment(hash);
                    break;
                case "AcceptREM":
                case "AcceptREMWithoutSession":
                    AcceptREM(hash, actor);
                    break;
                case "RejectREM":
                case "RejectREMWithoutSession":
                    RejectREM(hash, actor);
                    break;
                case "CancelREM":
                case "CancelREMWithoutSession":
                    CancelREM(hash, actor);
                    break;
                default:
                    base.Update(hash);
                    break;
            }
        }

        /// <summary>
        /// The reimbursable salary heads (DataSource) and, into the request, tblReimYear (years per head),
        /// tblCostCenter (cost centres per head as GrpID), tblTDS, tblReimGroup and tblEmployee (the employee).
        /// </summary>
        private void LoadDdl(HybridDictionary hash, int employeeId, int companyId)
        {
            hash["Sql"] = @"select s.salaryhead_pid, s.salaryheadname, s.reimbursementgroup_fid, s.EnablePeriodInput, s.EnablePlaceInput,
                s.EnableDetailInput, s.isDateOfExpenditure, s.checkOdApplication, s.claimwithindays, s.IsNotMannualReimSactionAmount,
                s.isCheckField1, s.lbltxtfor_CheckField1, isnull(c.showreimbursementgroup, 0) as showgroup
                from tbl_salaryhead s left join tbl_company c on c.company_pid = s.company_fid
                where isnull(s.isreimbursement, 0) = 1 and s.company_fid = " + companyId + @" order by s.salaryheadname
                select y.reimbursementyear_pid, y.salaryhead_fid, y.reimbursementyearname, y.reimbursementyearstartmonthval, y.reimbursementyearendmonthval
                from tbl_reimbursementyear y join tbl_salaryhead s on s.salaryhead_pid = y.salaryhead_fid
                where s.company_fid = " + companyId + @" order by y.reimbursementyearstartmonthval
                select hc.salaryhead_fid as GrpID, c.costcenter_pid, c.costcentername
                from tbl_salaryheadcostcenter hc join tbl_costcenter c on c.costcenter_pid = hc.costcenter_fid
                where c.company_fid = " + companyId + @" order by c.costcentername
                select tdsyear_pid, tdsyearmastername, tdsyearmasterstartmonthval, tdsyearmasterendmonthval
                from tbl_tdsyear where company_fid = " + companyId + @" order by tdsyearmasterstartmonthval
                select reimbursementgroup_pid, reimbursementgroupname from tbl_reimbursementgroup
                where company_fid = " + companyId + @" order by reimbursementgroupname
                select employee_pid, employeecode, employeeotherinformation1 from tbl_employee where employee_pid = " + employeeId;
            string error;
            DataSet ds = dao.SelectDataSet(hash, out error);
            // Fewer than six tables counts as a failure: the DAO's error goes into ExceptionMsg
            // and DataSource is left unset.
            if (ds == null || ds.Tables.Count < 6)
            {
                ResultType = Enums.Result.Error;
                ExceptionMsg = error;
                return;
            }
            // The salary heads become DataSource; the other five tables are handed back to the
            // caller through the request hash.
            DataSource = ds.Tables[0];
            hash["tblReimYear"] = ds.Tables[1];
            hash["tblCostCenter"] = ds.Tables[2];
            hash["tblTDS"] = ds.Tables[3];
            hash["tblReimGroup"] = ds.Tables[4];
            hash["tblEmployee"] = ds.Tables[5];
        }

        /// <summary>
        /// A stored document (of a claim or a leave application) by its id "ID": document (bytes) and actualname;
        /// no row unless the logged-in employee attached it or has a movement of its claim or application (claimant or approver).
        /// </summary>
        private void PrintDocument(HybridDictionary hash, string table, string key, string movements, string parent)
        {
            // The id is always the session's, even for a phone caller. With no session, Users
            // gives 0, so only rows linked to employee 0 would match.
            int employeeId = Users.LoginEmployeeId;
            // A row is returned only when the id matches and the employee either attached the
            // document or has any movement row with the same parent. For "Reim", that means a row
            // in tbl_reimbursement_movement with the same reimbursement_fid.
            hash["Sql"] = "select " + key + ", document, actualname, documentname from " + table + " d where " + key + " = " + C.Int(hash["ID"])
                + " and (d.employee_fid = " + employeeId + " or exists (select 1 from " + movements + " m where m." + parent + " = d." + parent + " and m.employee_fid = " + employeeId + "))";
            string error;
            DataSource = dao.SelectData(hash, out error);
            // Only a null result is an error. A document the employee may not see gives an empty
            // table, and ResultType stays Success.
            if (DataSource == null)
            {
                ResultType = Enums.Result.Error;
                ExceptionMsg = error;
            }
        }

        /// <summary>
        /// Stores a claim: head, years, cost centre, amounts, dates, place, details, the staged expense lines
        /// ("DtRemDetail") and documents (session "DtRemAttach"), and sends it to the employee's reporting manager.
        /// </summary>
        private void InsertClaim(HybridDictionary hash, int employeeId, int companyId)
        {
            ResultType = Enums.Result.Success;
            Message = "";
            ExceptionMsg = "";
            // The approver is resolved before any SQL is built. A result of 0, meaning no prime
            // reporting row, refuses the claim and nothing is stored.
            int approver = ReportingManager(employeeId);
            if (approver == 0)
            {
                ResultType = Enums.Result.Error;
                Message = "Reporting manager is not defined for the employee.";
                return;
            }
            // @id is set from @@identity straight after the claim insert, so the detail, document
            // and movement inserts later in the same batch point at the new claim. ClaimDate,
            // ExpenditureDate, PeriodFrom and PeriodTo are placed in the SQL as given, without
            // quotes, so they must already be SQL literals. Amounts use the invariant culture, so
            // 1234.5 is written "1234.5" whatever the server culture. The claim starts as SUBMIT
            // at level 1 with the manager as approver.
            string sql = @"declare @id int
                insert into tbl_reimbursement (company_fid, employee_fid, salaryhead_fid, reimbursementyear_fid, tdsyear_fid, costcenter_fid,
                claimdate, claimedamount, sanctionedamount, expendituredate, periodfrom, periodto, placefrom, placeto, reimdetails, checkfield1,
                status, level, approver_fid)
                values (" + companyId + ", " + employeeId + ", " + C.Int(hash["SalaryHeadID"]) + ", " + C.Int(hash["ReimYearID"]) + ", "
                + C.Int(hash["TDSYearID"]) + ", " + C.Int(hash["CostCenterID"]) + ", " + C.Str(hash["ClaimDate"]) + ", "
                + C.Dbl(hash["ClaimedAmount"]).ToString(CultureInfo.InvariantCulture) + ", " + C.Dbl(hash["SanAmount"]).ToString(CultureInfo.InvariantCulture) + ", " + C.Str(hash["ExpenditureDate"]) + ", "
                + C.Str(hash["PeriodFrom"]) + ", " + C.Str(hash["PeriodTo"]) + ", N'" + C.StrDBSafe(hash["PlaceFrom"]) + "', N'"
                + C.StrDBSafe(hash["PlaceTo"]) + "', N'" + C.StrDBSafe(hash["Details"]) + "', N'" + C.StrDBSafe(hash["OtherInfo"]) + "', 'SUBMIT', 1, " + approver + @")
                set @id = @@identity
                ";
            // Expense lines come from the request hash. Each row needs the columns expensedate,
            // expensename, fromlocation, tolocation, amount and narration. An expensedate that is
            // not a DateTime, such as DBNull, is stored as null; a date is written as yyyy-MM-dd.
            DataTable dtDetail = hash["DtRemDetail"] as DataTable;
            if (dtDetail != null)
            {
                foreach (DataRow dr in dtDetail.Rows)
                    sql += @"insert into tbl_reimbursement_detail (reimbursement_fid, expensedate, expensename, fromlocation, tolocation, amount, narration)
                        values (@id, " + (dr["expensedate"] is DateTime ? "'" + ((DateTime)dr["expensedate"]).ToString("yyyy-MM-dd") + "'" : "null") + ", N'"
                        + C.StrDBSafe(dr["expensename"]) + "', N'" + C.StrDBSafe(dr["fromlocation"]) + "', N'" + C.StrDBSafe(dr["tolocation"]) + "', "
                        + C.Dbl(dr["amount"]).ToString(CultureInfo.InvariantCulture) + ", N'" + C.StrDBSafe(dr["narration"]) + @"')
                        ";
            }
            // Documents come from the session, not the hash, and are stored only when IsAttachment
            // is true. Without a session, SessionValue gives null, so no documents are stored.
            DataTable dtAttach = SessionValue.GetSessionValue("DtRemAttach") as DataTable;
            if (C.Bool(hash["IsAttachment"]) && dtAttach != null)
            {
                // Each file's bytes become a hex literal: bytes 1F and A0 give "1F-A0", then
                // "1FA0", then 0x1FA0. A document starts unapproved (0) and carries the claimant's
                // id, which lets PrintDocument show it to them.
                foreach (DataRow dr in dtAttach.Rows)
                    sql += @"insert into tbl_reimbursement_document (reimbursement_fid, document, documentdate, documentname, actualname, documentdescription, approved, employee_fid)
                        values (@id, 0x" + BitConverter.ToString((byte[])dr["document"]).Replace("-", "") + ", getdate(), N'"
                        + C.StrDBSafe(dr["documentname"]) + "', N'" + C.StrDBSafe(dr["actualname"]) + "', N'" + C.StrDBSafe(dr["documentdescription"]) + "', 0, "
                        + employeeId + @")
                        ";
            }
            // Level 1 movements: the claimant gets SEND with the manager as the other employee,
            // and the manager gets RECEIVE with the claimant as the other employee.
            sql += Movement("@id", employeeId, approver, "SUBMIT", "SEND", 1) + Movement("@id", approver, employeeId, "SUBMIT", "RECEIVE", 1);
            Run(hash, sql);
        }

        /// <summary>Approves (approved 1) or rejects (2) a document of a claim that waits for the acting employee.</summary>
        private void AttachmentApproval(HybridDictionary hash, int actor)
        {
            // The update touches the document only while its claim is SUBMIT with the actor as
            // approver, so a manager can act only on claims currently with them. GetDate is stored
            // as a quoted string.
            hash["Sql"] = "update tbl_reimbursement_document set approved = " + C.Int(hash["approved"]) + ", approvedby_fid = " + actor
                + ", actiondate = '" + C.StrDBSafe(hash["GetDate"]) + "' where reimbursement_document_pid = " + C.Int(hash["AttachmentPid"])
                + " and reimbursement_fid in (select reimbursement_pid from tbl_reimbursement where status = 'SUBMIT' and approver_fid = " + actor + ")";
            string error;
            int rows = dao.UpdateData(hash, out error);
            // A negative count is taken as a DAO failure. Zero rows means the document is missing
            // or its claim is not with this actor.
            if (rows < 0)
            {
                ResultType = Enums.Result.Error;
                ExceptionMsg = error;
            }
            else if (rows == 0)
            {
                ResultType = Enums.Result.Error;
                Message = "The attachment is not pending with you.";
            }
        }

        /// <summary>Refuses while the claim's head wants its documents approved and one of them is not.</summary>
        private void CheckAttachment(HybridDictionary hash)
        {
            // Documents count as not approved when approved is null, 0 or 2, but only when the
            // claim's head has isattachmentapproval set. A claim with no documents counts 0 and
            // passes.
            hash["Sql"] = @"select count(*) as notapproved from tbl_reimbursement r
                join tbl_salaryhead s on s.salaryhead_pid = r.salaryhead_fid
                join tbl_reimbursement_document d on d.reimbursement_fid = r.reimbursement_pid
                where r.reimbursement_pid = " + C.Int(hash["ID"]) + " and isnull(s.isattachmentapproval, 0) = 1 and isnull(d.approved, 0) <> 1";
            string error;
            DataTable dt = dao.SelectData(hash, out error);
            // Unlike the other helpers, this one puts the DAO error into Message, not
            // ExceptionMsg.
            if (dt == null)
            {
                ResultType = Enums.Result.Error;
                Message = error;
            }
            else if (C.Int(dt.Rows[0]["notapproved"]) > 0)
            {
                ResultType = Enums.Result.Error;
                Message = "Please approve the attachments of the reimbursement application first.";
            }
        }

        /// <summary>
        /// Accepts a claim waiting for the acting employee with the sanctioned amount (hash "SanAmount": claim id to
        /// amount; the claimed amount where the head's sanction is not manual). Below the head's approval levels it goes
        /// on to the approver's own reporting manager, else it is accepted. Refusals go to "ErrorMSG".
        /// </summary>
        private void AcceptREM(HybridDictionary hash, int actor)
        {
            DataRow claim = PendingClaim(hash, actor);
            // PendingClaim has already set the refusal or error.
            if (claim == null) return;
            int id = C.Int(claim["reimbursement_pid"]);
            double claimed = C.Dbl(claim["claimedamount"]);
            HybridDictionary sanAmounts = hash["SanAmount"] as HybridDictionary;
            // The sanctioned amount is looked up in SanAmount by the claim id as written in
            // hash["ID"]. For example, ID "42" with SanAmount {"42": 900} gives 900, unless the
            // head's flag makes it the claimed amount.
            double sanctioned = C.Bool(claim["IsNotMannualReimSactionAmount"]) ? claimed : C.Dbl(sanAmounts == null ? null : sanAmounts[C.Str(hash["ID"])]);
            // Only a larger amount is refused, and nothing is written; an amount equal to the
            // claim is allowed.
            if (sanctioned > claimed)
            {
                ResultType = Enums.Result.Error;
                hash["ErrorMSG"] = "Sanctioned amount can not be more than the claimed amount.";
                return;
            }
            int level = C.Int(claim["level"]);
            // Example: with approvallevels 2, a claim at level 1 goes to the actor's reporting
            // manager, while at level 2 it is finally accepted. An actor with no reporting manager
            // (0) accepts the claim outright, even below the head's level count.
            int next = level < C.Int(claim["approvallevels"]) ? ReportingManager(actor) : 0;
            string sql;
            if (next != 0)
                sql = "update tbl_reimbursement set sanctionedamount = " + sanctioned.ToString(CultureInfo.InvariantCulture) + ", level = " + (level + 1) + ", approver_fid = " + next + " where reimbursement_pid = " + id + " "
                    + Movement(C.Str(id), actor, next, "ACCEPT", "SEND", level) + Movement(C.Str(id), next, C.Int(claim["employee_fid"]), "SUBMIT", "RECEIVE", level + 1);
            else
                sql = "update tbl_reimbursement set sanctionedamount = " + sanctioned.ToString(CultureInfo.InvariantCulture) + ", status = 'ACCEPT', approver_fid = null where reimbursement_pid = " + id + " "
                    + Movement(C.Str(id), actor, C.Int(claim["employee_fid"]), "ACCEPT", "SEND", level) + Movement(C.Str(id), C.Int(claim["employee_fid"]), actor, "ACCEPT", "RECEIVE", level);
            Run(hash, sql);
        }

        /// <summary>Rejects a claim waiting for the acting employee.</summary>
        private void RejectREM(HybridDictionary hash, int actor)
        {
            DataRow claim = PendingClaim(hash, actor);
            if (claim == null) return;
            int id = C.Int(claim["reimbursement_pid"]);
            int level = C.Int(claim["level"]);
            // Reject ends the claim at whatever level it has reached; the sanctioned amount is
            // left unchanged.
            Run(hash, "update tbl_reimbursement set status = 'REJECT', approver_fid = null where reimbursement_pid = " + id + " "
                + Movement(C.Str(id), actor, C.Int(claim["employee_fid"]), "REJECT", "SEND", level) + Movement(C.Str(id), C.Int(claim["employee_fid"]), actor, "REJECT", "RECEIVE", level));
        }

        /// <summary>The claimant (the acting employee) withdraws his claim that is still waiting for an approver.</summary>
        private void CancelREM(HybridDictionary hash, int actor)
        {
            // Claim is used directly because the check here is on the claimant, not the approver.
            DataTable dt = Claim(hash);
            if (dt == null) return;
            // The refusal goes only into Message, not into hash["ErrorMSG"] as PendingClaim does.
            if (dt.Rows.Count == 0 || C.Str(dt.Rows[0]["status"]) != "SUBMIT" || C.Int(dt.Rows[0]["employee_fid"]) != actor)
            {
                ResultType = Enums.Result.Error;
                Message = "Only your own pending reimbursement application can be cancelled.";
                return;
            }
            DataRow claim = dt.Rows[0];
            int id = C.Int(claim["reimbursement_pid"]);
            int level = C.Int(claim["level"]);
            // approver_fid is read before the update nulls it, so the approver at the time of
            // cancelling receives the RECEIVE CANCEL row.
            Run(hash, "update tbl_reimbursement set status = 'CANCEL', approver_fid = null where reimbursement_pid = " + id + " "
                + Movement(C.Str(id), C.Int(claim["employee_fid"]), C.Int(claim["approver_fid"]), "CANCEL", "SEND", level)
                + Movement(C.Str(id), C.Int(claim["approver_fid"]), C.Int(claim["employee_fid"]), "CANCEL", "RECEIVE", level));
        }

        /// <summary>The claim hash["ID"] with its head's settings (null and the error on failure).</summary>
        private DataTable Claim(HybridDictionary hash)
        {
            // A head without approvallevels counts as one level.
            hash["Sql"] = @"select r.reimbursement_pid, r.employee_fid, r.claimedamount, r.status, r.level, r.approver_fid,
                s.IsNotMannualReimSactionAmount, isnull(s.approvallevels, 1) as approvallevels
                from tbl_reimbursement r join tbl_salaryhead s on s.salaryhead_pid = r.salaryhead_fid
                where r.reimbursement_pid = " + C.Int(hash["ID"]);
            string error;
            DataTable dt = dao.SelectData(hash, out error);
            // Only a failure sets the error; an empty table is returned as it is, and callers
            // treat zero rows as a refusal.
            if (dt == null)
            {
                ResultType = Enums.Result.Error;
                ExceptionMsg = error;
            }
            return dt;
        }

        /// <summary>The claim hash["ID"] if it waits for the actor; else null with the refusal in Message and "ErrorMSG".</summary>
        private DataRow PendingClaim(HybridDictionary hash, int actor)
        {
            DataTable dt = Claim(hash);
            if (dt == null) return null;
            // Accepted, rejected and cancelled claims no longer have status SUBMIT, so any of them
            // is refused here.
            if (dt.Rows.Count == 0 || C.Str(dt.Rows[0]["status"]) != "SUBMIT" || C.Int(dt.Rows[0]["approver_fid"]) != actor)
            {
                ResultType = Enums.Result.Error;
                Message = "Reimbursement application is not pending with you.";
                // The refusal is also copied into the hash, where AcceptREM writes its own refusal
                // too.
                hash["ErrorMSG"] = Message;
                return null;
            }
            return dt.Rows[0];
        }

        private static string Movement(string claim, int employeeId, int otherEmployeeId, string action, string subAction, int level)
        {
            return @"insert into tbl_reimbursement_movement (reimbursement_fid, employee_fid, otheremployee_fid, action, subaction, level, actiondate)
                values (" + claim + ", " + employeeId + ", " + otherEmployeeId + ", '" + action + "', '" + subAction + "', " + level + @", getdate())
                ";
        }

        /// <summary>
        /// The whole composed batch goes to a single UpdateData call, and a negative count is
        /// reported as a failure.
        /// </summary>
        private void Run(HybridDictionary hash, string sql)
        {
            hash["Sql"] = sql;
            string error;
            if (dao.UpdateData(hash, out error) < 0)
            {
                ResultType = Enums.Result.Error;
                ExceptionMsg = error;
            }
        }
    }
}
