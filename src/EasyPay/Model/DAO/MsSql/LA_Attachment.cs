/*
 * Reads and sets the approval state of the documents attached to one leave application. Both
 * methods put SQL into the request's "Sql" and hand the request to DaoBase, which runs it. Any
 * other Type runs whatever "Sql" the caller supplied.
 */
using System.Collections.Specialized;
using System.Data;
using Conversion;

namespace EasyPay.Model.DAO.MsSql
{
    /// <summary>
    /// Documents attached to a leave application (tbl_la_document): approved is 0 not yet approved, 1 approved, 2 rejected.
    /// SelectData "LoadAttachmentData"; UpdateData "AcceptRejectLAAttachment".
    /// </summary>
    public class LA_Attachment : DaoBase
    {
        public override DataTable SelectData(HybridDictionary hash, out string error)
        {
            if (C.Str(hash["Type"]) == "LoadAttachmentData")
            {
                // The left join keeps documents nobody has acted on yet; they come back with a
                // null empname, and a null or 0 approved reads 'Not Approved'.
                hash["Sql"] = @" select d.la_document_pid, d.la_fid, d.documentname, d.actualname, d.documentdescription, d.documentdate, d.approved,
                                    case d.approved when 1 then 'Approved' when 2 then 'Rejected' else 'Not Approved' end as approved_str,
                                    d.actiondate, " + EmployeeName("e") + @" as empname
                                from tbl_la_document d
                                left join tbl_employee e on e.employee_pid = d.actionby_fid
                                where d.la_fid = " + C.Int(hash["ID"]) + @"
                                order by d.la_document_pid ";
            }
            return base.SelectData(hash, out error);
        }

        public override int UpdateData(HybridDictionary hash, out string error)
        {
            if (C.Str(hash["Type"]) == "AcceptRejectLAAttachment")
            {
                string action = C.Str(hash["Action"]).ToUpper();
                // Only R, REJECT, 0 or FALSE, in any letter case, reject (2); anything else
                // approves (1), an empty action included. So "reject" becomes "REJECT" and gives
                // 2, while "a" gives 1.
                int approved = action == "R" || action == "REJECT" || action == "0" || action == "FALSE" ? 2 : 1;
                // The action is stamped with the session's login employee and the database
                // server's current time.
                hash["Sql"] = " update tbl_la_document set approved = " + approved + ", actionby_fid = " + Users.LoginEmployeeId
                    + ", actiondate = getdate() where la_document_pid = " + C.Int(hash["LAAttachmentID"]);
            }
            return base.UpdateData(hash, out error);
        }
    }
}
