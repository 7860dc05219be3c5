/*
 * Exposes the logged-in user's values as static properties backed by the ASP.NET session through
 * SessionValue. Each getter reads the session key of its own name, and each setter writes that
 * key.
 */
using System.Data;

namespace EasyPay
{
    /// <summary>
    /// The logged-in user, kept in the ASP.NET session.
    /// </summary>
    public static class Users
    {
        /// <summary>
        /// A missing key, no session, or a value of another type all give default(T): 0, false or
        /// null. For example, the string "5" stored under LoginEmployeeId reads as 0, because `o is
        /// int` is false.
        /// </summary>
        static T Get<T>(string key)
        {
            object o = Utils.SessionValue.GetSessionValue(key);
            return o is T ? (T)o : default(T);
        }

        /// <summary>
        /// Without a session, SessionValue skips the write, so the value is silently lost.
        /// </summary>
        static void Set(string key, object value)
        {
            Utils.SessionValue.SetSessionValue(key, value);
        }

        /// <summary>
        /// When nobody is logged in these read 0, and models such as the reimbursement model then
        /// put 0 into their SQL as the employee and company ids.
        /// </summary>
        public static int LoginEmployeeId { get { return Get<int>("LoginEmployeeId"); } set { Set("LoginEmployeeId", value); } }
        public static int CompanyID { get { return Get<int>("CompanyID"); } set { Set("CompanyID", value); } }
        public static int UserID { get { return Get<int>("UserID"); } set { Set("UserID", value); } }
        public static int LoginTried { get { return Get<int>("LoginTried"); } set { Set("LoginTried", value); } }

        /// <summary>
        /// The string properties turn a missing value into "", so callers need no null check. The
        /// tables below stay null when unset.
        /// </summary>
        public static string ModuleName { get { return Get<string>("ModuleName") ?? ""; } set { Set("ModuleName", value); } }
        public static string LoginUsername { get { return Get<string>("LoginUsername") ?? ""; } set { Set("LoginUsername", value); } }
        public static string LoginPassword { get { return Get<string>("LoginPassword") ?? ""; } set { Set("LoginPassword", value); } }
        public static string LoginEmployeeFullName { get { return Get<string>("LoginEmployeeFullName") ?? ""; } set { Set("LoginEmployeeFullName", value); } }
        public static string LoginEmployeeCode { get { return Get<string>("LoginEmployeeCode") ?? ""; } set { Set("LoginEmployeeCode", value); } }
        public static string LoginEmployeeFName { get { return Get<string>("LoginEmployeeFName") ?? ""; } set { Set("LoginEmployeeFName", value); } }
        public static string LoginEmployeeMName { get { return Get<string>("LoginEmployeeMName") ?? ""; } set { Set("LoginEmployeeMName", value); } }
        public static string LoginEmployeeLName { get { return Get<string>("LoginEmployeeLName") ?? ""; } set { Set("LoginEmployeeLName", value); } }
        public static string QuerySortStatement { get { return Get<string>("QuerySortStatement") ?? ""; } set { Set("QuerySortStatement", value); } }

        public static DataTable DtEmployee { get { return Get<DataTable>("DtEmployee"); } set { Set("DtEmployee", value); } }
        public static DataTable dtPages { get { return Get<DataTable>("dtPages"); } set { Set("dtPages", value); } }
        public static DataTable DtAppResources { get { return Get<DataTable>("DtAppResources"); } set { Set("DtAppResources", value); } }
        public static DataTable DtCustomData { get { return Get<DataTable>("DtCustomData"); } set { Set("DtCustomData", value); } }

        /// <summary>
        /// Each flag reads false until something sets it in the session.
        /// </summary>
        public static bool EnableUnitMaster { get { return Get<bool>("EnableUnitMaster"); } set { Set("EnableUnitMaster", value); } }
        public static bool ESSManager { get { return Get<bool>("ESSManager"); } set { Set("ESSManager", value); } }
        public static bool RestrictMssInAttendance { get { return Get<bool>("RestrictMssInAttendance"); } set { Set("RestrictMssInAttendance", value); } }
        public static bool RestrictODDayBasis { get { return Get<bool>("RestrictODDayBasis"); } set { Set("RestrictODDayBasis", value); } }
        public static bool RestrictODHourBasis { get { return Get<bool>("RestrictODHourBasis"); } set { Set("RestrictODHourBasis", value); } }
        public static bool EnableDateAttendance { get { return Get<bool>("EnableDateAttendance"); } set { Set("EnableDateAttendance", value); } }
        public static bool EnableMAPP_Location { get { return Get<bool>("EnableMAPP_Location"); } set { Set("EnableMAPP_Location", value); } }
    }
}
