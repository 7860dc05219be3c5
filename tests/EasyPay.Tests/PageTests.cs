/*
 * Logs in through the WebForms login page by replaying its postbacks and following the redirects
 * to the page finally reached. Hidden pulls the view state fields from the last HTML, and PostBack
 * sends them back with the clicked control and the typed fields. LoginPage chains the two, so each
 * post needs the HTML of the page before it.
 */
using Xunit;
using System.Net;
using System.Text.RegularExpressions;

namespace EasyPay.Tests;

public class PageTests
{
    /// <summary>The hidden fields of a WebForms page (view state, event validation).</summary>
    static Dictionary<string, string> Hidden(string html) =>
        Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));

    /// <summary>Posts the page's form as a LinkButton does (__EVENTTARGET); answers the final page and its address.</summary>
    static async Task<(string html, string path)> PostBack(Client c, string previousHtml, string target, params (string, string)[] fields)
    {
        // The regex expects the name, id and value attributes in this order; values are
        // HTML-decoded so the posted value is the text rather than its entity form.
        var form = Hidden(previousHtml);
        // Setting __EVENTTARGET to the control name makes the server raise that control's event,
        // as the page's postback script would.
        form["__EVENTTARGET"] = target;
        form["__EVENTARGUMENT"] = "";
        // Typed fields are applied last, so they overwrite any hidden field of the same name.
        foreach (var (k, v) in fields) form[k] = v;
        var res = await c.Send(new HttpRequestMessage(HttpMethod.Post, "LoginMain.aspx") { Content = new FormUrlEncodedContent(form) });
        // After redirects are followed, RequestMessage holds the last request, so the path is the
        // page finally reached and not LoginMain.aspx.
        return (await res.Content.ReadAsStringAsync(), res.RequestMessage!.RequestUri!.AbsolutePath);
    }

    static async Task<(string html, string path)> LoginPage(Client c, string user, string password, string html = null)
    {
        // Without earlier HTML a fresh page is fetched; passing HTML carries on with that page's
        // form state.
        html ??= await c.Get("LoginMain.aspx");
        return await PostBack(c, html, "btnLoginSubmit", ("cboModule", "ESS"), ("txtCompanyCode", "evtevo"),
            ("txtLoginUsername", user), ("txtLoginPassword", password));
    }

    [Fact]
    public async Task Good_login_ends_at_the_employee_profile()
    {
        var c = new Client();
        var (html, path) = await LoginPage(c, "00110", "emp110");
        Assert.Equal("/EmployeeProfile.htm", path);
        Assert.Contains("Services/EmployeeProfile.asmx/GetEmpProfile", html);
        // the view's call answers the employee of the page's session
        var p = Client.Json(await c.Get("Services/EmployeeProfile.asmx/GetEmpProfile"));
        Assert.Equal("00110", p.GetProperty("EmpData").GetProperty("Employee Code").GetString());
    }

    [Fact]
    public async Task Wrong_password_shows_the_red_message_and_too_many_tries_hide_the_button()
    {
        var c = new Client();
        var (html, path) = await LoginPage(c, "00110", "wrong");
        Assert.Equal("/LoginMain.aspx", path);
        Assert.Contains("<span id=\"lblMessage\" style=\"color:Red;\">Invalid Password.</span>", html);
        // Together with the first try this makes six wrong passwords in one session, after which
        // the page shows the limit message and leaves out the submit button.
        for (int i = 0; i < 5; i++)
            (html, _) = await LoginPage(c, "00110", "wrong", html);
        Assert.Contains("You have exceeded maximum tries, please contact your administrator.", html);
        Assert.DoesNotContain("id=\"btnLoginSubmit\"", html);
    }

    [Fact]
    public async Task Super_admin_picks_a_company_from_the_list()
    {
        var c = new Client();
        var (html, path) = await LoginPage(c, "superadmin", "super123");
        Assert.Equal("/LoginMain.aspx", path);
        Assert.Contains("<option value=\"evtevo\">Evnolix Technologies</option>", html);
        (_, path) = await PostBack(c, html, "btnCompanySubmit", ("cboCompanyList", "evtevo"));
        Assert.Equal("/EmployeeProfile.htm", path);
    }

    [Fact]
    public async Task MobileTest_shows_the_session_employee()
    {
        var c = new Client();
        await LoginPage(c, "00120", "emp120");
        string html = await c.Get("MobileTest.aspx");
        Assert.Contains("<span id=\"lblName\">Vikram S Patil</span>", html);
        Assert.Contains("<td>Date of Birth</td><td>20-11-1990</td>", html);
        Assert.Contains("<td>Branch</td><td>Pune Branch</td>", html);
        // Page methods answer JSON wrapped in d; here d is the string [] for employee 3.
        Assert.Contains("\"d\":\"[]\"", await c.PostJson("MobileTest.aspx/GetPageData", new { EmpID = "3" }));
        Assert.Contains("[\"SaveData\",null,null]", await c.PostJson("MobileTest.aspx/SavePageData", new { method = "x", data = 1 }));
    }
}
