using System.Collections.Specialized;
using System.Data;

namespace EasyPay.Model.DAO.MsSql
{
    // Placeholder: filled by the issue that owns its jobs.
    public class LoanLedgerDetails : DaoBase
    {
    }
}
