using System.Collections.Specialized;
using System.Data;
using Conversion;

namespace EasyPay.Model.DAO.MsSql
{
    /// <summary>
    /// Login DAO: runs the SQL its callers hand in ("Sql": GetMenuList, LoadEmployeeImageAppVersion,
    /// SaveFCMRegistrationTokenID, the model's login queries) and builds "LoadNotifications".
    /// </summary>
    public class Login : DaoBase
    {
        public override DataSet SelectDataSet(HybridDictionary hash, out string error)
        {
            if (C.Str(hash["Type"]) == "LoadNotifications")
                hash["Sql"] = LoadNotificationsSql(hash);
            return base.SelectDataSet(hash, out error);
        }

        /// <summary>
        /// Leave notifications of an employee ("EmployeeID", "CompanyID", "LeaveAppType"; with "IsDateFilter" the
        /// movements between "FromDate" and "ToDate", quoted by the caller): [0] the employee's own applications,
        /// [1] the movements of others' applications that reached the employee, [2] the movements of the employee's
        /// own applications (action, subaction, LA_pid, fromdate, todate, EMP_NAME, EMP_CODE and the leave names).
        /// </summary>
        private string LoadNotificationsSql(HybridDictionary hash)
        {
            int employeeId = C.Int(hash["EmployeeID"]);
            int companyId = C.Int(hash["CompanyID"]);
            string appType = " and tbl_la.leaveapptype = " + C.Int(hash["LeaveAppType"]);
            string laDateFilter = "";
            string movementDateFilter = "";
            if (C.Int(hash["IsDateFilter"]) == 1)
            {
                laDateFilter = " and tbl_la.ladate >= " + C.Str(hash["FromDate"]) + " and tbl_la.ladate <= " + C.Str(hash["ToDate"]);
                movementDateFilter = " and tbl_lamovement.movementdate >= " + C.Str(hash["FromDate"]) + " and tbl_lamovement.movementdate <= " + C.Str(hash["ToDate"]);
            }

            string movementSelect = @" select tbl_la.la_pid as LA_pid, tbl_lamovement.action, tbl_lamovement.subaction, tbl_lamovement.movementdate,
                                tbl_la.fromdate, tbl_la.todate, tbl_la.totaldays, tbl_la.status,
                                " + EmployeeName("tbl_employee") + @" as EMP_NAME,
                                employeecode as EMP_CODE, attendancecategorydisplayname, attendancetypedisplayname
                            from tbl_lamovement
                            join tbl_la on la_pid = tbl_lamovement.la_fid
                            join tbl_employee on employee_pid = tbl_la.employee_fid
                            join tbl_attendancetype on attendancetype_pid = tbl_la.attendancetype_fid
                            join tbl_attendancecategory on attendancecategory_pid = tbl_attendancetype.attendancecategory_fid
                            where tbl_lamovement.employee_fid = " + employeeId + @"
                                and tbl_la.company_fid = " + companyId + appType + movementDateFilter;

            return @" select la_pid as LA_pid, ladate, fromdate, todate, totaldays, status, attendancetypedisplayname
                            from tbl_la
                            join tbl_attendancetype on attendancetype_pid = tbl_la.attendancetype_fid
                            where tbl_la.employee_fid = " + employeeId + @"
                                and tbl_la.company_fid = " + companyId + appType + laDateFilter + @"
                            order by ladate desc
                    " + movementSelect + " and tbl_la.employee_fid <> " + employeeId + @" order by tbl_lamovement.movementdate desc
                    " + movementSelect + " and tbl_la.employee_fid = " + employeeId + " order by tbl_lamovement.movementdate desc ";
        }
    }
}
