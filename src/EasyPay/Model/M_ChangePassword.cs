/*
 * Changes a stored password after checking the old one. Update takes the user id from the session
 * or from the request's "UserID". ChangePassword then reads that user's row and checks the old
 * password, a non-blank new one and the confirmation. It writes the new password through the same
 * DAO and request dictionary, replacing "Sql". Each failed check calls SetError and stops, so only
 * the first failure is reported.
 */
using System.Collections.Specialized;
using System.Data;
using Conversion;
using EasyPay.Model.DAO;

namespace EasyPay.Model
{
    /// <summary>
    /// Changes a user's password ("old", "new", "confirm"): "ChangePassword" for the session user,
    /// "ChangePasswordiOS" for the user named by "UserID".
    /// </summary>
    public class M_ChangePassword : ModelBase
    {
        public override void Update(HybridDictionary hash)
        {
            switch (C.Str(hash["Type"]))
            {
                case "ChangePassword":
                    ChangePassword(hash, Users.UserID, true);
                    break;
                case "ChangePasswordiOS":
                    ChangePassword(hash, C.Int(hash["UserID"]), false);
                    break;
                default:
                    base.Update(hash);
                    break;
            }
        }

        private void ChangePassword(HybridDictionary hash, int userId, bool sessionUser)
        {
            string oldPassword = C.Str(hash["old"]);
            string newPassword = C.Str(hash["new"]);
            string confirmPassword = C.Str(hash["confirm"]);

            // A user id of zero or less is answered as an expired session before any query runs.
            if (userId <= 0)
            {
                SetError("Your session has expired, please login again.");
                return;
            }

            string error;
            IDao dao = (IDao)ObjectFactory.CreateObject("Login");
            HybridDictionary htIn = new HybridDictionary();
            htIn["Sql"] = " select user_pid, loginpassword from tbl_users where user_pid = " + userId;
            DataTable dtbl = dao.SelectData(htIn, out error);
            if (dtbl == null)
            {
                SetError(error);
                return;
            }
            if (dtbl.Rows.Count == 0)
            {
                SetError("Invalid User Name.");
                return;
            }
            // The stored password is compared exactly with the old one given, so letter case and
            // spaces count. This check runs before the blank and match checks.
            if (C.Str(dtbl.Rows[0]["loginpassword"]) != oldPassword)
            {
                SetError("Old password is incorrect.");
                return;
            }
            if (C.IsBlank(newPassword))
            {
                SetError("New password cannot be blank.");
                return;
            }
            if (newPassword != confirmPassword)
            {
                SetError("New password and confirm password do not match.");
                return;
            }

            // The N prefix keeps the new password as Unicode text.
            htIn["Sql"] = " update tbl_users set loginpassword = N'" + C.StrDBSafe(newPassword) + "' where user_pid = " + userId;
            dao.UpdateData(htIn, out error);
            if (error != "")
            {
                SetError(error);
                return;
            }
            // Only the session form refreshes the session's copy of the password; the request form
            // changes the stored row alone.
            if (sessionUser)
                Users.LoginPassword = newPassword;

            ResultType = Enums.Result.Success;
            Message = "Password changed successfully.";
        }
    }
}
