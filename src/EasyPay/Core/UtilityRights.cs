using System;
using System.Collections.Generic;
using System.Data;
using Conversion;

namespace EasyPay.Core
{
    /// <summary>
    /// Applicability of rows that carry utility-rights criteria (tbl_utilityrights: comma-separated id lists
    /// applicablebranch, applicabledepartment, applicablegrade, applicabledesignation, applicableemployee; blank = all)
    /// to an employee row.
    /// </summary>
    public static class UtilityRights
    {
        private static readonly string[,] Criteria = new string[,]
        {
            { "applicablebranch", "branch_fid" },
            { "applicabledepartment", "department_fid" },
            { "applicablegrade", "grade_fid" },
            { "applicabledesignation", "designation_fid" },
            { "applicableemployee", "employee_pid" }
        };

        /// <summary>
        /// Sets the bool column "applicable" (added when missing) of every row: true when each criterion the row
        /// names holds the employee's id. Without an employee every row is applicable.
        /// </summary>
        public static void CheckApplicability(DataTable dt, DataRow employee)
        {
            if (dt == null)
                return;
            if (!dt.Columns.Contains("applicable"))
                dt.Columns.Add("applicable", typeof(bool));

            foreach (DataRow dr in dt.Rows)
            {
                bool applicable = true;
                for (int i = 0; i < Criteria.GetLength(0) && applicable && employee != null; i++)
                {
                    string criteriaColumn = Criteria[i, 0];
                    string employeeColumn = Criteria[i, 1];
                    if (!dt.Columns.Contains(criteriaColumn) || !employee.Table.Columns.Contains(employeeColumn))
                        continue;
                    if (C.IsBlank(dr[criteriaColumn]))
                        continue;

                    List<string> ids = new List<string>();
                    foreach (string id in C.Str(dr[criteriaColumn]).Split(','))
                        ids.Add(id.Trim());
                    applicable = ids.Contains(C.Str(C.Int(employee[employeeColumn])));
                }
                dr["applicable"] = applicable;
            }
        }
    }
}
