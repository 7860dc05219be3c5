using System;
using System.Collections.Specialized;
using System.Data;
using Conversion;

namespace EasyPay.Model
{
    /// <summary>
    /// What every model answers with; a model overrides the requests (Load, Update, Create) it serves; a request it does not serve throws.
    /// </summary>
    public class ModelBase : IModel
    {
        public Enums.Result ResultType { get; set; }
        public object DataSource { get; set; }
        public string Message { get; set; }
        public string ExceptionMsg { get; set; }

        public virtual void Load(HybridDictionary hash) { throw new NotSupportedException(GetType().Name + " does not serve Load " + hash["Type"]); }
        public virtual void Update(HybridDictionary hash) { throw new NotSupportedException(GetType().Name + " does not serve Update " + hash["Type"]); }
        public virtual void Create(HybridDictionary hash) { throw new NotSupportedException(GetType().Name + " does not serve Create " + hash["Type"]); }

        /// <summary>Answers an error: the message as Message and ExceptionMsg, no data.</summary>
        protected void SetError(string message)
        {
            ResultType = Enums.Result.Error;
            Message = message;
            ExceptionMsg = message;
            DataSource = null;
        }

        /// <summary>The primary reporting manager of an employee, the latest by fromdate (0 when none); both workflows send to him.</summary>
        protected int ReportingManager(int employeeId)
        {
            HybridDictionary htIn = new HybridDictionary();
            htIn["Sql"] = @"select top 1 targetreportingto_fid from tbl_employeereporting
                where isnull(primereporting, 0) = 1 and targetemployee_fid = " + employeeId + " order by fromdate desc";
            string error;
            DataTable dtbl = new DAO.DaoBase().SelectData(htIn, out error);
            return dtbl == null || dtbl.Rows.Count == 0 ? 0 : C.Int(dtbl.Rows[0]["targetreportingto_fid"]);
        }
    }
}
