/*
 * Loads one loan release by "LoanReleaseID" for the "LoanReleaseItem" Type and leaves every other
 * Type to ModelBase.
 */
using System.Collections.Specialized;
using System.Data;
using Conversion;
using EasyPay.Model.DAO;

namespace EasyPay.Model
{
    /// <summary>
    /// A loan released to an employee (tbl_loanrelease): its date, amount, instalment and interest rate.
    /// </summary>
    public class M_LoanRelease : ModelBase
    {
        public override void Load(HybridDictionary hash)
        {
            switch (C.Str(hash["Type"]))
            {
                case "LoanReleaseItem":
                    hash["Sql"] = @"select loanrelease_pid, employee_fid, loan_fid, dateofrelease, loanamount, loaninstallment,
                            interesttype, interestrate, loanaccnumber
                            from tbl_loanrelease where loanrelease_pid = " + C.Int(hash["LoanReleaseID"]);
                    string error;
                    DataTable dt = new DaoBase().SelectData(hash, out error);
                    // DataSource and ExceptionMsg are set whatever the outcome, so a failed query
                    // leaves a null DataSource together with its error text.
                    DataSource = dt;
                    ExceptionMsg = error;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // A found row answers with Enums.Result.True, not Success.
                        ResultType = Enums.Result.True;
                    }
                    else
                    {
                        // No row and a failed query both give Error with the same message;
                        // ExceptionMsg alone tells them apart.
                        ResultType = Enums.Result.Error;
                        Message = "Loan release not found.";
                    }
                    break;
                default:
                    base.Load(hash);
                    break;
            }
        }
    }
}
