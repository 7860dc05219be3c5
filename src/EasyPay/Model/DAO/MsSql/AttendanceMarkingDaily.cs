/*
 * Builds the SQL for the mobile app's attendance requests into the request's "Sql" and lets
 * DaoBase run it on the current database. SelectData answers whether an employee may mark
 * attendance from the app. SelectObject lists the employee's cost centres by name. InsertData
 * stores an IN or OUT punch together with the day's attendance row in one batch. Each override
 * writes "Sql" only for the Type or SubType it knows; any other request runs the "Sql" the caller
 * already put in.
 */
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using Conversion;

namespace EasyPay.Model.DAO.MsSql
{
    /// <summary>
    /// Daily attendance marking: the punches of the mobile app (tbl_attendancetimerecord), the day's attendance
    /// (tbl_attendance) and the employee's cost centres. Types it does not build run the SQL handed in ("Sql").
    /// </summary>
    public class AttendanceMarkingDaily : DaoBase
    {
        /// <summary>
        /// Ids pass through C.Int, so an unreadable EmpID or CompanyID is queried as 0. The isnull
        /// makes a missing app flag read as 0 rather than null.
        /// </summary>
        public override DataTable SelectData(HybridDictionary hash, out string error)
        {
            switch (C.Str(hash["Type"]))
            {
                case "MobileAppAccess":
                    hash["Sql"] = @" select employee_pid, isnull(mobileapp_markattendance, 0) as mobileapp_markattendance from tbl_employee
                                where employee_pid = " + C.Int(hash["EmpID"]) + @" and company_fid = " + C.Int(hash["CompanyID"]);
                    break;
            }
            return base.SelectData(hash, out error);
        }

        public override object SelectObject(HybridDictionary hash, out string error)
        {
            // This branch is keyed on SubType, whatever the Type. DaoBase.SelectObject then
            // answers this single result set as a DataTable.
            if (C.Str(hash["SubType"]) == "GetCostCenters")
            {
                hash["Sql"] = @" select tbl_costcenter.costcenter_pid, tbl_costcenter.costcentername from tbl_costcenter
                            inner join tbl_employeecostcenter on tbl_employeecostcenter.costcenter_fid = tbl_costcenter.costcenter_pid
                            where tbl_employeecostcenter.employee_fid = " + C.Int(hash["EmployeeID"]) + @"
                            and tbl_costcenter.company_fid = " + C.Int(hash["CompanyID"]) + @"
                            order by tbl_costcenter.costcentername ";
            }
            return base.SelectObject(hash, out error);
        }

        public override int InsertData(HybridDictionary hash, out string error)
        {
            string type = C.Str(hash["Type"]);
            // Ids are normalised through C.Int and back to text: "12.6" becomes "13" and
            // unreadable text becomes "0".
            if (type == "InRecord" || type == "OutRecord")
            {
                string emp = C.Str(C.Int(hash["EmpID"]));
                string cmp = C.Str(C.Int(hash["CompanyID"]));
                // AttendanceDate, InTime and OutTime go into the SQL unchanged, so the caller
                // passes them as finished SQL literals.
                string date = C.Str(hash["AttendanceDate"]);
                string dayWhere = " where employee_fid = " + emp + " and company_fid = " + cmp + " and attendance_date_from = " + date;

                // StrDBSafe doubles single quotes, so O'Brien stays inside its literal. The N''
                // literals keep Unicode in Location and Remarks. The invariant culture writes
                // coordinates with a dot, as 18.52 rather than 18,52.
                string sql = @" insert into tbl_attendancetimerecord (company_fid, employee_fid, attendance_date, intime, outtime, inip, outip,
                                location, latitude, longitude, facilityno, recordtype, deviceid, costcenter_fid,
                                locationaccuracy, locationprovider, locationfetchtime, app_mark_inout_remarks, selfie)
                            values (" + cmp + ", " + emp + ", " + date + ", " + C.Str(hash["InTime"]) + ", " + C.Str(hash["OutTime"]) + @",
                                '" + C.StrDBSafe(hash["InIP"]) + "', '" + C.StrDBSafe(hash["OutIP"]) + "', N'" + C.StrDBSafe(hash["Location"]) + @"',
                                " + C.Dbl(hash["Latitude"]).ToString(CultureInfo.InvariantCulture) + ", " + C.Dbl(hash["Longitude"]).ToString(CultureInfo.InvariantCulture) + ", '" + C.StrDBSafe(hash["FacilityNo"]) + @"',
                                '" + C.StrDBSafe(hash["RecordType"]) + "', '" + C.StrDBSafe(hash["DeviceID"]) + "', " + C.Int(hash["CostCenterID"]) + @",
                                '" + C.StrDBSafe(hash["LocationAccuracy"]) + "', '" + C.StrDBSafe(hash["LocationProvider"]) + "', '" + C.StrDBSafe(hash["LocationFetchTime"]) + @"',
                                N'" + C.StrDBSafe(hash["Remarks"]) + "', '" + C.StrDBSafe(hash["Selfie"]) + "') ";

                // the day's attendance: the first IN opens it, each OUT moves its out time
                if (type == "OutRecord")
                    sql += " update tbl_attendance set outtime = " + C.Str(hash["OutTime"]) + dayWhere;
                // This check comes after the update, so an OUT punch with no day row yet updates
                // nothing and this insert opens the row with the punch's own in and out times. An
                // IN punch on a day that already has a row changes nothing in tbl_attendance.
                sql += " if not exists (select 1 from tbl_attendance" + dayWhere + @")
                            insert into tbl_attendance (company_fid, employee_fid, attendance_date_from, attendance_date_to, intime, outtime)
                            values (" + cmp + ", " + emp + ", " + date + ", " + date + ", " + C.Str(hash["InTime"]) + ", " + C.Str(hash["OutTime"]) + ") ";
                // All statements run as one batch in a single UpdateDB call, and its result is
                // returned as is.
                hash["Sql"] = sql;
            }
            return base.InsertData(hash, out error);
        }
    }
}
