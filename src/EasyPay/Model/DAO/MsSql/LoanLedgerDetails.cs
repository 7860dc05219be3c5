/*
 * Lists the loans released to one employee ("EmpID") with how much of each the ledger has
 * recovered. For "LoanDistributionList" SelectData fills "Sql" and hands the request to DaoBase.
 * Any other Type runs whatever "Sql" the caller put in.
 */
using System.Collections.Specialized;
using System.Data;
using Conversion;

namespace EasyPay.Model.DAO.MsSql
{
    /// <summary>
    /// Loans released to employees and what the loan ledger has recovered of them.
    /// </summary>
    public class LoanLedgerDetails : DaoBase
    {
        public override DataTable SelectData(HybridDictionary hash, out string error)
        {
            switch (C.Str(hash["Type"]))
            {
                // Each recovered sum is a correlated subquery over that release's own ledger rows.
                // isnull turns a loan with no ledger rows yet into 0 rather than null. Releases on
                // the same date are ordered by their id.
                case "LoanDistributionList":
                    // one row a loan released to the employee, with the principal and interest recovered so far
                    hash["Sql"] = @"select tbl_loanrelease.loanrelease_pid as loandistribution_pid, tbl_loanrelease.dateofrelease,
                            tbl_loan.loan_description, tbl_loanrelease.interesttype as InterrestType,
                            tbl_loanrelease.loaninstallment, tbl_loanrelease.loanamount, tbl_loanrelease.loanaccnumber as loanAccNumber,
                            isnull((select sum(loanamountrecover) from tbl_loanledgerdetails where loanrelease_fid = tbl_loanrelease.loanrelease_pid), 0) as loanamountrecover,
                            isnull((select sum(loaninterestrecover) from tbl_loanledgerdetails where loanrelease_fid = tbl_loanrelease.loanrelease_pid), 0) as loaninterestrecover
                            from tbl_loanrelease
                            join tbl_loan on tbl_loan.loan_pid = tbl_loanrelease.loan_fid
                            where tbl_loanrelease.employee_fid = " + C.Int(hash["EmpID"]) + @"
                            order by tbl_loanrelease.dateofrelease, tbl_loanrelease.loanrelease_pid";
                    break;
            }
            return base.SelectData(hash, out error);
        }
    }
}
