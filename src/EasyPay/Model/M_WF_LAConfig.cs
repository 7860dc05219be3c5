/*
 * Runs the leave and attendance application workflow by building SQL batches and passing each one
 * to the data-access object under the "Sql" key. Load, Create and Update each switch on
 * hash["Type"] and hand any other type to the base model. Results reach the caller through
 * DataSource, ResultType, Message and ExceptionMsg. InsertLA creates a pending application at
 * level 1 and routes it to the applicant's reporting manager. AcceptLA and RejectLA then start
 * from the actor's latest RECEIVE movement and either forward the application one level up, accept
 * it with a balance deduction, or reject it. Every write adds movements in SEND/RECEIVE pairs, so
 * each employee's newest row shows where the application stands for them.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using Conversion;
using EasyPay.Model.DAO;
using EasyPay.Utils;

namespace EasyPay.Model
{
    /// <summary>
    /// Leave and attendance applications (tbl_la) and their movements along the reporting line (tbl_lamovement):
    /// every step writes a SEND row for the one who acts and a RECEIVE row for the one it goes to.
    /// Load: ShowLA, LoadDdl, LoadOptionalDDL, LoadData, SelfServiceLoadLockAttendanceDate.
    /// Create: InsertLA. Update: AcceptLA, RejectLA (DataSource is the audit dictionary).
    /// </summary>
    public class M_WF_LAConfig : ModelBase
    {
        /// <summary>
        /// A single data-access instance serves every branch. Each call gets a fresh dictionary
        /// whose "Sql" entry holds the whole batch.
        /// </summary>
        private IDao dao = new DaoBase();

        /// <summary>Application kind from a request code: 0 leave, 1 adjustment, 4 attendance.</summary>
        internal static int AppType(object code)
        {
            // Lower-casing makes matching case-insensitive, so "Adjustment" and "ADJUST" both give
            // 1. Any unknown or empty code falls through to 0, the leave kind.
            string kind = C.Str(code).ToLower();
            if (kind == "adjustment" || kind == "adjust" || kind == "1")
                return 1;
            if (kind == "attendance" || kind == "4")
                return 4;
            return 0;
        }

        /// <summary>Movements with their applications, in the columns that the leave lists read.</summary>
        private static string MovementSql(string where)
        {
            // The where text is spliced in as given, and callers join their conditions to it with
            // "and". The inner join on tbl_attendancetype drops movements whose application has no
            // matching type, while the left join on o keeps movements that have no other employee.
            // empname is the other party of the movement and empnamesender is the applicant. The
            // two subqueries count all attachments and the ones with approved = 0. Rows come
            // newest first by movement id.
            return @" select m.lamovement_pid, la.la_pid, la.employee_fid as employeeid, la.employee_fid, m.action, m.subaction,
                        m.movementdate as displaymovementdate, m.movementdate, la.ladate as tmp_ladate,
                        la.attendancetype_fid, t.attendancetypedisplayname, la.fromdate, la.todate, la.totaldays, m.level as [Level],
                        la.leavereason as LeaveReason, isnull(m.remarks, la.laremarks) as laremarks,
                        " + DaoBase.EmployeeName("o") + @" as empname, " + DaoBase.EmployeeName("a") + @" as empnamesender,
                        (select count(*) from tbl_la_document d where d.la_fid = la.la_pid) as totalAttachCount,
                        (select count(*) from tbl_la_document d where d.la_fid = la.la_pid and d.approved = 0) as NotApprovedAttachCount
                    from tbl_lamovement m
                    join tbl_la la on la.la_pid = m.la_fid
                    join tbl_attendancetype t on t.attendancetype_pid = la.attendancetype_fid
                    join tbl_employee a on a.employee_pid = la.employee_fid
                    left join tbl_employee o on o.employee_pid = m.otheremployee_fid
                    where " + where + @"
                    order by m.lamovement_pid desc ";
        }

        public override void Load(HybridDictionary hash)
        {
            // err holds the data-access error text. If it is non-empty after the switch, the
            // result becomes Error.
            string err = "";
            HybridDictionary htIn = new HybridDictionary();
            // Success is set before the switch and is overwritten only when err ends non-empty. In
            // the default branch err stays empty, so whatever base.Load sets is kept.
            ResultType = Enums.Result.Success;
            switch (C.Str(hash["Type"]))
            {
                case "ShowLA":
                    {
                        int employeeId = Users.LoginEmployeeId;
                        // The request code goes through AppType, so an LACode of "attendance" adds
                        // " and la.leaveapptype = 4" to all three queries below.
                        string cond = " and la.leaveapptype = " + AppType(hash["LACode"]);
                        if (C.Int(hash["IsDateFilter"]) == 1)
                            cond += " and m.movementdate >= " + C.Str(hash["FromDate"]) + " and m.movementdate <= " + C.Str(hash["ToDate"]);
                        // Keeps only the highest-id movement for each application and movement
                        // owner. Because movements come in pairs, that row is the owner's current
                        // position on the application.
                        string latest = " m.lamovement_pid = (select max(m2.lamovement_pid) from tbl_lamovement m2 where m2.la_fid = m.la_fid and m2.employee_fid = m.employee_fid) ";
                        // 0: my applications (my latest movement of each), 1: every movement of my applications, 2: applications sent to me
                        htIn["Sql"] = MovementSql(latest + " and m.employee_fid = " + employeeId + " and la.employee_fid = " + employeeId + cond)
                            + MovementSql(" la.employee_fid = " + employeeId + cond)
                            + MovementSql(latest + " and m.employee_fid = " + employeeId + " and la.employee_fid <> " + employeeId + cond);
                        // The three queries return as three tables of one DataSet, in the order
                        // listed in the comment above.
                        DataSource = dao.SelectDataSet(htIn, out err);
                        break;
                    }
                case "LoadDdl":
                    {
                        // EmpID decides whose balances are joined. A type with no tbl_leavebalance
                        // row for that employee shows a balance of 0 through isnull.
                        int employeeId = C.Int(hash["EmpID"]);
                        htIn["Sql"] = @" select t.attendancetype_pid as attendancetype_fid, c.attendancecategory_pid, t.attendancetypecode, t.attendancetypedisplayname,
                                        c.attendancecategorydisplayname, c.isleave, c.isshifttype, c.isCompensatory, c.isOptional, c.isfuturedateblocked,
                                        c.isreasoncompulsory, c.notapplicabletomale, c.notapplicabletofemale, c.isothr, c.isOnDuty, c.waiver,
                                        c.attachpolicydays, c.isSubType, c.ispredefinedreason, c.reasonminchar, c.restrict_hourbasis,
                                        c.restrict_daybasis, c.restrict_halfday, c.enablemultipleodappfortimebasis,
                                        isnull(b.balance, 0) as displaybalanceleave
                                    from tbl_attendancetype t
                                    join tbl_attendancecategory c on c.attendancecategory_pid = t.attendancecategory_fid
                                    left join tbl_leavebalance b on b.attendancetype_fid = t.attendancetype_pid and b.employee_fid = " + employeeId + @"
                                    where c.company_fid = " + Users.CompanyID + @"
                                    order by t.attendancetype_pid ";
                        // The attendance types list becomes DataSource. The compensatory data
                        // below does not replace it.
                        DataTable dt = dao.SelectData(htIn, out err);
                        DataSource = dt;

                        // compensatory off: 0 days worked (accepted compensatory-work applications), 1 days already utilised,
                        // 2 policies, 3 payroll months
                        htIn["Sql"] = @" select la.la_pid, la.fromdate, la.todate, la.fromdatehalf, la.todatehalf, e.branch_fid as branch_pid, e.grade_fid as grade_pid,
                                        (select top 1 cc.attendancecategory_pid from tbl_attendancecategory cc where cc.isCompensatory = 1 and cc.company_fid = c.company_fid) as attendancecategory_pid
                                    from tbl_la la
                                    join tbl_attendancetype t on t.attendancetype_pid = la.attendancetype_fid
                                    join tbl_attendancecategory c on c.attendancecategory_pid = t.attendancecategory_fid
                                    join tbl_employee e on e.employee_pid = la.employee_fid
                                    where la.employee_fid = " + employeeId + @" and la.status = 'A' and c.iscompensatorywork = 1
                                    order by la.fromdate
                                  select employee_fid, compwork_date, isdeleted, la_fid from tbl_la_compensatory where employee_fid = " + employeeId + @"
                                  select attendancepolicy_pid, ApplicabletoCompany, attendancecategory_fid, branch_fid, grade_fid, attendancepolicyxml
                                    from tbl_attendancepolicy where company_fid = " + Users.CompanyID + @"
                                  select monthval, monthstartdate, monthenddate from tbl_monthval order by monthval ";
                        // The second batch has its own error variable so that the first query's
                        // error is not overwritten.
                        string err2;
                        // The compensatory DataSet is written back into the caller's hash rather
                        // than DataSource. The caller reads it from hash["CompensatoryLeaveData"]
                        // after Load returns.
                        hash["CompensatoryLeaveData"] = dao.SelectDataSet(htIn, out err2);
                        // The first query's error takes priority. err2 is reported only when the
                        // first query succeeded.
                        if (err == "")
                            err = err2;
                        break;
                    }
                case "LoadOptionalDDL":
                    // Lists optional holidays from 1 January of the server clock's current year
                    // onward, in date order.
                    htIn["Sql"] = @" select holiday_pid, holidayname, holidaydate from tbl_holiday
                                where isoptional = 1 and company_fid = " + Users.CompanyID + @" and holidaydate >= '" + DateTime.Now.Year + @"-01-01'
                                order by holidaydate ";
                    DataSource = dao.SelectData(htIn, out err);
                    break;
                case "LoadData":
                    {
                        int id = C.Int(hash["ID"]);
                        // Returns one application row joined to its newest movement by any owner.
                        // A second table lists the application's compensatory work dates that are
                        // not marked deleted, oldest first.
                        htIn["Sql"] = MovementSql(" la.la_pid = " + id + " and m.lamovement_pid = (select max(m2.lamovement_pid) from tbl_lamovement m2 where m2.la_fid = la.la_pid) ")
                            + " select employee_fid, compwork_date, la_fid from tbl_la_compensatory where la_fid = " + id + " and isdeleted = 0 order by compwork_date ";
                        DataSource = dao.SelectDataSet(htIn, out err);
                        break;
                    }
                case "SelfServiceLoadLockAttendanceDate":
                    // Returns two tables: the company's self-service lock settings, then its month
                    // parts in part-number order.
                    htIn["Sql"] = @" select [None], checkSelfServiceManualLockDate, SelfServiceManualLockDate, SelfServiceAutoCutoff, SelfServiceGracePeriod
                                from tbl_attendancelock where company_fid = " + Users.CompanyID + @"
                              select monthvalpartno, company_fid, monthvalpartstartdate, monthvalpartenddate
                                from tbl_monthvalpart where company_fid = " + Users.CompanyID + " order by monthvalpartno ";
                    DataSource = dao.SelectDataSet(htIn, out err);
                    break;
                default:
                    base.Load(hash);
                    break;
            }
            if (err != "")
            {
                // The error text goes to ExceptionMsg, but DataSource keeps whatever the failing
                // call returned.
                ResultType = Enums.Result.Error;
                ExceptionMsg = err;
            }
        }

        public override void Create(HybridDictionary hash)
        {
            // Only InsertLA is handled here, and every other type goes to the base model
            // unchanged.
            if (C.Str(hash["Type"]) != "InsertLA")
            {
                base.Create(hash);
                return;
            }
            Message = "";
            ExceptionMsg = "";
            int employeeId = C.Int(hash["EmployeeID"]);
            // A reporting manager is needed before anything is written. A result of 0 stops with
            // an error message, and no rows are inserted.
            int manager = ReportingManager(employeeId);
            if (manager == 0)
            {
                ResultType = Enums.Result.Error;
                Message = "Reporting person is not defined.";
                return;
            }

            // Builds one batch that inserts the application with level 1 and status 'P', then
            // captures its new id in @la through @@identity. It then adds a SUBMIT SEND row owned
            // by the applicant and a SUBMIT RECEIVE row owned by the manager, both at level 1.
            // Decimal values use InvariantCulture, so 1.5 days is written as "1.5" and never
            // "1,5". A FromTime or ToTime of the text "null" writes SQL null. Any other value is
            // placed after an N prefix and must carry its own quotes.
            string sql = @" declare @la int
                insert into tbl_la (company_fid, employee_fid, ladate, attendancetype_fid, leaveapptype, fromdate, todate, fromdatehalf, isfrom1sthalf,
                    isfrom2ndhalf, todatehalf, isto1sthalf, totaldays, totalhours, fromtime, totime, leavereason, laremarks, ccto, level, status, createdby)
                values (" + C.Int(hash["CrntAppCompID"]) + ", " + employeeId + ", getdate(), " + C.Int(hash["LeaveType"]) + ", " + C.Int(hash["LeaveAppType"])
                + ", '" + C.Date(hash["dtLeaveFrom"]).ToString("yyyy-MM-dd") + "', '" + C.Date(hash["dtLeaveTo"]).ToString("yyyy-MM-dd") + "', "
                + C.Int(hash["FromHalf"]) + ", " + C.Int(hash["FromFirstHalf"]) + ", " + C.Int(hash["FromSecondHalf"]) + ", "
                + C.Int(hash["ToHalf"]) + ", " + C.Int(hash["ToFirstHalf"]) + ", " + C.Dbl(hash["TotalDays"]).ToString(CultureInfo.InvariantCulture) + ", " + C.Dbl(hash["totalhours"]).ToString(CultureInfo.InvariantCulture) + ", "
                + (C.Str(hash["FromTime"]) == "null" ? "null" : "N" + C.Str(hash["FromTime"])) + ", "
                + (C.Str(hash["ToTime"]) == "null" ? "null" : "N" + C.Str(hash["ToTime"])) + ", N'"
                + C.StrDBSafe(hash["LeaveReson"]) + "', N'" + C.StrDBSafe(hash["LeaveRemarks"]) + "', N'" + C.StrDBSafe(hash["CcTo"]) + "', 1, 'P', "
                + C.Int(hash["CreatedBy"]) + @")
                set @la = @@identity
                insert into tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate)
                values (@la, " + employeeId + ", " + manager + @", 'SUBMIT', 'SEND', 1, getdate())
                insert into tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate)
                values (@la, " + manager + ", " + employeeId + ", 'SUBMIT', 'RECEIVE', 1, getdate()) ";

            // compensatory-off: the worked dates this leave uses
            foreach (string workedDate in C.Str(hash["CompensatoryData"]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                sql += " insert into tbl_la_compensatory (la_fid, employee_fid, compwork_date, isdeleted) values (@la, " + employeeId + ", '" + C.StrDBSafe(workedDate) + "', 0) ";

            // attachments staged by SaveDocuments
            DataTable dtAttach = SessionValue.GetSessionValue("DtAttach") as DataTable;
            // Without a staged attachment table, no document rows are added. The compensatory and
            // document inserts are appended to the same batch because they depend on @la.
            if (dtAttach != null)
            {
                foreach (DataRow dr in dtAttach.Rows)
                {
                    // A null or non-byte document becomes an empty array, giving the literal 0x.
                    // Otherwise BitConverter writes bytes such as 10 and 255 as "0A-FF", and
                    // removing the dashes gives 0x0AFF.
                    byte[] doc = dr["document"] as byte[] ?? new byte[0];
                    sql += " insert into tbl_la_document (la_fid, document, documentdate, documentname, actualname, documentdescription, approved, employee_fid) values (@la, 0x"
                        + BitConverter.ToString(doc).Replace("-", "") + ", getdate(), N'" + C.StrDBSafe(dr["documentname"]) + "', N'" + C.StrDBSafe(dr["actualname"])
                        + "', N'" + C.StrDBSafe(dr["documentdescription"]) + "', 0, " + employeeId + ") ";
                }
            }

            string err;
            HybridDictionary htIn = new HybridDictionary();
            htIn["Sql"] = sql;
            // The whole batch goes in one InsertData call. An empty error string is the only sign
            // of success.
            dao.InsertData(htIn, out err);
            ResultType = err == "" ? Enums.Result.Success : Enums.Result.Error;
            ExceptionMsg = err;
        }

        public override void Update(HybridDictionary hash)
        {
            string type = C.Str(hash["Type"]);
            // Only AcceptLA and RejectLA are handled here, and all other update types go to the
            // base model.
            if (type != "AcceptLA" && type != "RejectLA")
            {
                base.Update(hash);
                return;
            }
            Message = "";
            ExceptionMsg = "";
            // The audit dictionary becomes DataSource before any check. Every early return
            // therefore still gives the caller IsSuccess 0 and an ErrorMSG. ResultType starts as
            // Error, and only the final success path changes it.
            HybridDictionary audit = new HybridDictionary();
            audit["IsSuccess"] = 0;
            audit["IsWarning"] = 0;
            audit["ErrorMSG"] = "";
            audit["WarningMSG"] = "";
            audit["IsAllow"] = false;
            audit["AllowMSG"] = "";
            DataSource = audit;
            ResultType = Enums.Result.Error;

            int id = C.Int(hash["ID"]);
            // The acting employee is taken from SenderEmpID in the request, not from the login.
            int actor = C.Int(hash["SenderEmpID"]);
            string err;
            HybridDictionary htIn = new HybridDictionary();
            // the application is with me when my latest movement of it is the one I received and it is still pending
            htIn["Sql"] = @" select m.level, la.employee_fid, la.totaldays, la.attendancetype_fid, c.hasbalance, c.authlevels, isnull(b.balance, 0) as balance
                        from tbl_lamovement m
                        join tbl_la la on la.la_pid = m.la_fid
                        join tbl_attendancetype t on t.attendancetype_pid = la.attendancetype_fid
                        join tbl_attendancecategory c on c.attendancecategory_pid = t.attendancecategory_fid
                        left join tbl_leavebalance b on b.employee_fid = la.employee_fid and b.attendancetype_fid = la.attendancetype_fid
                        where m.la_fid = " + id + " and m.employee_fid = " + actor + @" and m.action = 'SUBMIT' and m.subaction = 'RECEIVE' and la.status = 'P'
                        and m.lamovement_pid = (select max(m2.lamovement_pid) from tbl_lamovement m2 where m2.la_fid = m.la_fid and m2.employee_fid = m.employee_fid) ";
            // No row means one of three things: the actor has no movement on the application,
            // their newest movement is not a SUBMIT RECEIVE, or the application is no longer 'P'.
            DataTable dt = dao.SelectData(htIn, out err);
            if (dt == null || dt.Rows.Count == 0)
            {
                // A data-access error is shown in preference to the generic "not pending" message.
                audit["ErrorMSG"] = err != "" ? err : "Application " + id + " is not pending for your action.";
                return;
            }
            DataRow row = dt.Rows[0];
            int level = C.Int(row["level"]);
            int applicant = C.Int(row["employee_fid"]);
            double days = C.Dbl(row["totaldays"]);
            // Remarks are quoted once here and reused in every insert that records them.
            string remarks = "N'" + C.StrDBSafe(hash["Remarks"]) + "'";
            string sql = "";

            if (type == "RejectLA")
            {
                // A rejection writes the final pair back to the applicant and sets status 'R'. It
                // also marks the compensatory dates deleted, so LoadData's date list no longer
                // shows them.
                sql = Move(id, actor, applicant, "REJECT", level, remarks) + " update tbl_la set status = 'R' where la_pid = " + id
                    + " update tbl_la_compensatory set isdeleted = 1 where la_fid = " + id;
            }
            else
            {
                // The application moves up only while level is below authlevels. For example, with
                // authlevels 2 a level-1 accept asks for the actor's manager, while a level-2
                // accept gives 0 and finalises.
                int next = level < C.Int(row["authlevels"]) ? ReportingManager(actor) : 0;
                // A next manager of 0, or one equal to the actor, also finalises. Forwarding
                // writes the actor's ACCEPT SEND at the current level and a SUBMIT RECEIVE for the
                // next manager at level + 1. That RECEIVE row is what the pending check matches on
                // the manager's next call. The application's level rises, and its status stays
                // 'P'.
                if (next > 0 && next != actor)
                {
                    // on to the next level
                    sql = " insert into tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate, remarks) values ("
                        + id + ", " + actor + ", " + next + ", 'ACCEPT', 'SEND', " + level + ", getdate(), " + remarks + ") "
                        + " insert into tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate) values ("
                        + id + ", " + next + ", " + actor + ", 'SUBMIT', 'RECEIVE', " + (level + 1) + ", getdate()) "
                        + " update tbl_la set level = " + (level + 1) + " where la_pid = " + id;
                }
                else
                {
                    // Balance is checked only at final acceptance and only for categories with
                    // hasbalance. With a balance of 1 and 1.5 days applied, the method returns an
                    // error and nothing is written.
                    if (C.Bool(row["hasbalance"]) && C.Dbl(row["balance"]) < days)
                    {
                        audit["ErrorMSG"] = "Leave balance (" + C.Dbl(row["balance"]) + ") is less than the days applied (" + days + ").";
                        return;
                    }
                    // Final acceptance sends the closing pair to the applicant through Move and
                    // sets status 'A'.
                    sql = Move(id, actor, applicant, "ACCEPT", level, remarks) + " update tbl_la set status = 'A' where la_pid = " + id;
                    // Deducts the applied days from the applicant's balance row for that type. For
                    // example, a balance of 5 with 1.5 days leaves 3.5.
                    if (C.Bool(row["hasbalance"]))
                        sql += " update tbl_leavebalance set balance = balance - " + days.ToString(CultureInfo.InvariantCulture) + " where employee_fid = " + applicant
                            + " and attendancetype_fid = " + C.Int(row["attendancetype_fid"]);
                }
            }

            htIn["Sql"] = sql;
            // All statements run in one UpdateData call. On error both ExceptionMsg and the audit
            // message carry the text, and ResultType stays Error.
            dao.UpdateData(htIn, out err);
            if (err != "")
            {
                ExceptionMsg = err;
                audit["ErrorMSG"] = err;
                return;
            }
            // Success is recorded only after the batch has run without error.
            audit["IsSuccess"] = 1;
            ResultType = Enums.Result.Success;
        }

        /// <summary>The final step of an application: SEND for the one who acts, RECEIVE for the applicant.</summary>
        private static string Move(int id, int actor, int applicant, string action, int level, string remarks)
        {
            // Both rows carry the same action, level and remarks. The RECEIVE row is owned by the
            // applicant, so the applicant's newest movement shows the outcome. This closing pair
            // is used for both rejection and final acceptance.
            return " insert into tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate, remarks) values ("
                + id + ", " + actor + ", " + applicant + ", '" + action + "', 'SEND', " + level + ", getdate(), " + remarks + ") "
                + " insert into tbl_lamovement (la_fid, employee_fid, otheremployee_fid, action, subaction, level, movementdate, remarks) values ("
                + id + ", " + applicant + ", " + actor + ", '" + action + "', 'RECEIVE', " + level + ", getdate(), " + remarks + ") ";
        }
    }
}
