using System.Collections.Specialized;
using System.Data;

namespace EasyPay.Model.DAO
{
    /// <summary>
    /// Runs a DAO's SQL (the request's "Sql") through global::DAL.MSDataTier on the connection of the current database.
    /// A DAO builds "Sql" for the Types it knows and hands on here.
    /// </summary>
    public class DaoBase : IDao
    {
        protected global::DAL.MSDataTier Db
        {
            get { return new global::DAL.MSDataTier(AppManager.ConnectionString); }
        }

        /// <summary>An employee's name from the employee table under the given alias (or table name).</summary>
        public static string EmployeeName(string alias)
        {
            return "ltrim(rtrim(replace(isnull(" + alias + ".fname, '') + ' ' + isnull(" + alias + ".mname, '') + ' ' + isnull(" + alias + ".lname, ''), '  ', ' ')))";
        }

        public virtual DataTable SelectData(HybridDictionary hash, out string error)
        {
            return Db.ExecuteDataTable(Conversion.C.Str(hash["Sql"]), out error);
        }

        public virtual DataSet SelectDataSet(HybridDictionary hash, out string error)
        {
            return Db.ExecuteDataSet(Conversion.C.Str(hash["Sql"]), out error);
        }

        /// <summary>One result set answers as a DataTable, several as the DataSet.</summary>
        public virtual object SelectObject(HybridDictionary hash, out string error)
        {
            DataSet ds = SelectDataSet(hash, out error);
            if (ds == null) return null;
            return ds.Tables.Count == 1 ? (object)ds.Tables[0] : ds;
        }

        public virtual int InsertData(HybridDictionary hash, out string error)
        {
            return Db.UpdateDB(Conversion.C.Str(hash["Sql"]), out error);
        }

        public virtual int UpdateData(HybridDictionary hash, out string error)
        {
            return Db.UpdateDB(Conversion.C.Str(hash["Sql"]), out error);
        }
    }
}
