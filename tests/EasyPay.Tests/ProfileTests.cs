/*
 * Checks the employee profile service for logged-in seed employees: the plain and extended
 * profiles, and the paged employee list with its callback-style answer. EmployeeCodes wraps one
 * list call and returns the codes, the record count and the page count, which the paging test
 * compares across pages and sort orders.
 */
using Xunit;
using System.Text.Json;

namespace EasyPay.Tests;

public class ProfileTests
{
    /// <summary>
    /// Flattens a JSON object into name and string pairs. A null value becomes an empty string, so
    /// a missing Aadhaar number compares equal to "".
    /// </summary>
    static Dictionary<string, string> Dict(JsonElement e) =>
        e.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString() ?? "");

    /// <summary>
    /// The first expected name keeps the double space of the profile's answer. A null unit means
    /// the 10Unit key must be absent, since GetValueOrDefault then answers null.
    /// </summary>
    [Theory]
    [InlineData("00110", "emp110", "Mrs. Asha  Nair", "Female", "Head Office", "Software Engineer", null)]
    [InlineData("00120", "emp120", "Mr. Vikram S Patil", "Male", "Pune Branch", "Accountant", "Unit Pune")]
    public async Task GetEmpProfile_shows_the_session_employee(string user, string pwd, string name, string gender, string branch, string designation, string unit)
    {
        var c = await Client.LoggedIn(user, pwd);
        var p = Client.Json(await c.Get("Services/EmployeeProfile.asmx/GetEmpProfile"));
        var d = Dict(p.GetProperty("EmpData"));
        Assert.Equal(user, d["Employee Code"]);
        Assert.Equal(name, d["Employee Name"]);
        Assert.Equal(gender, d["01Gender"]);
        Assert.Equal(branch, d["06Branch"]);
        Assert.Equal(designation, d["09Designation"]);
        // unit, category, project and division only where the UNIT_MASTER resource applies (Pune branch)
        Assert.Equal(unit, d.GetValueOrDefault("10Unit"));
    }

    /// <summary>
    /// Only the start of the DP string is compared, which is enough to tell the image formats
    /// apart; 00100 has no reporting person and an empty Aadhaar number.
    /// </summary>
    [Theory]
    [InlineData("00110", "emp110", "4321 8765 1100", "Rajesh K Sharma", "iVBORw0KGgo")] // own image (PNG)
    [InlineData("00120", "emp120", "4321 8765 1200", "Rajesh K Sharma", "/9j/")]        // no image: placeholder as JPEG
    [InlineData("00100", "mgr100", "", "No Reporting Person", "/9j/")]
    public async Task GetMyProfile_adds_aadhaar_reporting_person_and_image(string user, string pwd, string aadhaar, string reporting, string imageStart)
    {
        var c = await Client.LoggedIn(user, pwd);
        var p = Client.Json(await c.Get("Services/EmployeeProfile.asmx/GetMyProfile"));
        Assert.Equal(user, p.GetProperty("MyEmpCode").GetString());
        Assert.Equal(aadhaar, Dict(p.GetProperty("Personal"))["07Aadhaar"]);
        Assert.Equal(reporting, Dict(p.GetProperty("BasicInfo"))["00Reporting Person"]);
        Assert.StartsWith(imageStart, p.GetProperty("DP").GetString());
    }

    static async Task<(List<string> codes, int records, int total)> EmployeeCodes(Client c, int page, int rows, params (string, string)[] sort)
    {
        string body = await c.Get("Services/EmployeeProfile.asmx/GetEmployees",
            new[] { ("page", page.ToString()), ("rows", rows.ToString()), ("callback", "cb") }.Concat(sort).ToArray());
        // The answer ends with a semicolon and has a bare d key; both are repaired so the text
        // parses as JSON, and the first cell of each row is the employee code.
        var d = Client.Json(body.TrimEnd(';').Replace("{d: ", "{\"d\": ")).GetProperty("d");
        Assert.Equal(page, d.GetProperty("page").GetInt32());
        return (d.GetProperty("rows").EnumerateArray().Select(r => r.GetProperty("cell")[0].GetString()!).ToList(),
            d.GetProperty("records").GetInt32(), d.GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task GetEmployees_pages_active_employees_in_the_order_asked()
    {
        var c = await Client.LoggedIn("00110", "emp110");
        var page1 = (await EmployeeCodes(c, 1, 2, ("sidx", "employeecode"), ("sord", "asc"))).codes;
        var page2 = (await EmployeeCodes(c, 2, 2, ("sidx", "employeecode"), ("sord", "asc"))).codes;
        Assert.Equal(2, page1.Count);
        Assert.Equal(2, page2.Count);
        var all = page1.Concat(page2).ToList();
        // With an ordinal comparer the four codes taken across both pages must already be
        // ascending, and Distinct shows that the two pages do not overlap.
        Assert.Equal(all.OrderBy(x => x, StringComparer.Ordinal), all);
        Assert.Equal(4, all.Distinct().Count());
        // a page that reaches past the last of the seed's 7 active employees answers the rest;
        // the employee who left (00160) is not counted or listed
        var last = await EmployeeCodes(c, 2, 5, ("sidx", "employeecode"), ("sord", "desc"));
        // With 7 records and 5 rows a page, page 2 holds 7 - 5 = 2 rows, and there are 2 pages in
        // all.
        Assert.Equal((2, 7, 2), (last.codes.Count, last.records, last.total));
        Assert.DoesNotContain("00160", (await EmployeeCodes(c, 1, 10)).codes);
        // a bad sort column fails its own call, not the next one of the session
        await c.Get("Services/EmployeeProfile.asmx/GetEmployees", ("page", "1"), ("rows", "10"), ("sidx", "foo"));
        // The answer to the bad call is not checked; this next call must still list all 7 active
        // employees.
        Assert.Equal(7, (await EmployeeCodes(c, 1, 10)).codes.Count);
    }

    [Fact]
    public async Task Test_methods_answer_as_written()
    {
        var c = new Client();
        // Test1 answers a fixed callback string, and TestMethod2 is checked only against the fixed
        // values it returns for these arguments.
        Assert.Equal("mycallback({\"a\": 1})", await c.Get("Services/EmployeeProfile.asmx/Test1"));
        var d = Client.Json(await c.PostJson("Services/EmployeeProfile.asmx/TestMethod2",
            new { page = 2, rows = 3, sidx = "id", sord = "asc", _search = false, filters = "" })).GetProperty("d");
        Assert.Equal(205, d.GetProperty("records").GetInt32());
        Assert.Equal("Name3", d.GetProperty("rows")[0].GetProperty("cell")[0].GetString());
    }
}
