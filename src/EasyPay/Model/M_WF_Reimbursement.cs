using System.Collections.Specialized;
using System.Data;

namespace EasyPay.Model
{
    // Placeholder: filled by the issue that owns its jobs.
    public class M_WF_Reimbursement : ModelBase
    {
        public override void Load(HybridDictionary hash)
        {
            if (Conversion.C.Str(hash["Type"]) == "PrintReimDocument" && IsLeaveDocument(hash))
            {
                LoadLeaveDocument(hash);
                return;
            }
            base.Load(hash);
        }

        // ---- Leave documents (leave developer): "PrintReimDocument" with DocType "LA" or "Leave" (LeaveRequest.DownloadAttachment) ----

        private static bool IsLeaveDocument(HybridDictionary hash)
        {
            string docType = Conversion.C.Str(hash["DocType"]).ToUpper();
            return docType == "LA" || docType == "LEAVE";
        }

        /// <summary>The leave document whose la_document_pid is "ID": document, actualname.</summary>
        private void LoadLeaveDocument(HybridDictionary hash)
        {
            string err;
            HybridDictionary h = new HybridDictionary();
            h["Sql"] = " select la_document_pid, document, actualname, documentname from tbl_la_document where la_document_pid = " + Conversion.C.Int(hash["ID"]);
            DataSource = new DAO.DaoBase().SelectData(h, out err);
            ResultType = err == "" ? Enums.Result.Success : Enums.Result.Error;
            ExceptionMsg = err;
        }

        // ---- end of leave documents ----
    }
}
