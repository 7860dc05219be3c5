/*
 * Shows the logged-in employee's encoded full name and builds an HTML table of birth date, branch,
 * department, grade and designation from the first row of the shared employee table. The two page
 * methods return fixed results whatever they are sent.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using EasyPayMobile.Services;

namespace EasyPayMobile
{
    public partial class MobileTest : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            EmployeeProfile tes = new EmployeeProfile();

            lblName.Text = HttpUtility.HtmlEncode(EasyPay.Users.LoginEmployeeFullName);
            StringBuilder s = new StringBuilder();
            s.Append("<table border='1' cellspacing='0' cellpadding='0'>");
            // With no employee table or no rows, the literal gets only the empty table tags.
            if (EasyPay.Users.DtEmployee != null && EasyPay.Users.DtEmployee.Rows.Count > 0)
            {
                // The date is formatted as dd-MM-yyyy digits, so it is not HTML-encoded like the
                // text fields below.
                s.Append("<tr><td>Date of Birth</td><td>" + Conversion.C.Date(EasyPay.Users.DtEmployee.Rows[0]["dateofbirth"]).ToString("dd-MM-yyyy") + "</td></tr>");
                // The text fields are encoded because the built string goes into the literal as
                // raw markup.
                s.Append("<tr><td>Branch</td><td>" + HttpUtility.HtmlEncode(Conversion.C.Str(EasyPay.Users.DtEmployee.Rows[0]["branchname"])) + "</td></tr>");
                s.Append("<tr><td>Department</td><td>" + HttpUtility.HtmlEncode(Conversion.C.Str(EasyPay.Users.DtEmployee.Rows[0]["departmentname"])) + "</td></tr>");
                s.Append("<tr><td>Grade</td><td>" + HttpUtility.HtmlEncode(Conversion.C.Str(EasyPay.Users.DtEmployee.Rows[0]["Gradename"])) + "</td></tr>");
                s.Append("<tr><td>Designation</td><td>" + HttpUtility.HtmlEncode(Conversion.C.Str(EasyPay.Users.DtEmployee.Rows[0]["designationname"])) + "</td></tr>");
            }
            s.Append("</table>");
            ltlData.Text = s.ToString();
        }

        [System.Web.Services.WebMethod]
        public static string GetPageData(string EmpID)
        {
            // Always returns an empty JSON array string; EmpID is not read.
            return "[]";
        }
        [System.Web.Services.WebMethod]
        public static object SavePageData(string method, object data)
        {
            // Always returns a three-element array with "SaveData" first and two nulls, whatever
            // the method and data.
            return new string[] { "SaveData", null, null };
        }

    }
}
