/*
 * Stores an employee's IN or OUT punch through the AttendanceMarkingDaily DAO, after an access
 * check when the punch comes from the mobile app. Create sends both punch Types to MarkInOut and
 * every other Type to ModelBase. MarkInOut sets ResultType to Error before anything else, so each
 * early return reports failure. Only a stored punch turns the result into Success.
 */
using System.Collections.Specialized;
using System.Data;
using Conversion;

namespace EasyPay.Model
{
    /// <summary>
    /// Daily attendance marking: an IN or OUT punch of an employee ("InRecord", "OutRecord").
    /// A punch from the mobile app needs the employee's app-marking right; without it the caller's
    /// "DoNotHaveAccess" is set and nothing is stored.
    /// </summary>
    public class M_AttendanceMarkingDaily : ModelBase
    {
        public override void Create(HybridDictionary hash)
        {
            switch (C.Str(hash["Type"]))
            {
                case "InRecord":
                case "OutRecord":
                    MarkInOut(hash);
                    break;
                default:
                    base.Create(hash);
                    break;
            }
        }

        void MarkInOut(HybridDictionary hash)
        {
            string error = "";
            DAO.IDao dao = new DAO.MsSql.AttendanceMarkingDaily();
            ResultType = Enums.Result.Error;

            // Punches not flagged as coming from the mobile app skip the access check entirely.
            if (C.Bool(hash["IsFromMobileApp"]))
            {
                HybridDictionary hshAccess = new HybridDictionary();
                hshAccess["Type"] = "MobileAppAccess";
                hshAccess["Mode"] = "D";
                hshAccess["EmpID"] = hash["EmpID"];
                hshAccess["CompanyID"] = hash["CompanyID"];
                DataTable dt = dao.SelectData(hshAccess, out error);
                if (dt == null)
                {
                    ExceptionMsg = error;
                    return;
                }
                // No row and a false flag both deny. The caller's hash is marked, so a refusal can
                // be told apart from a failed query, which sets ExceptionMsg instead.
                if (dt.Rows.Count == 0 || !C.Bool(dt.Rows[0]["mobileapp_markattendance"]))
                {
                    hash["DoNotHaveAccess"] = true;
                    Message = "You do not have access to mark in or mark out.";
                    return;
                }
            }

            dao.InsertData(hash, out error);
            // The insert's returned count is not looked at; an empty error text alone counts as
            // stored.
            if (error == "")
            {
                ResultType = Enums.Result.Success;
                Message = "Successfully updated";
            }
            else
                ExceptionMsg = error;
        }
    }
}
