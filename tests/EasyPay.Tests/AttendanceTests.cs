/*
 * Drives the attendance web service over HTTP through Client. Some calls use a session opened by
 * Client.LoggedIn; others send credentials inside each request with BeforeLogin set to true. Tests
 * that write data end their remarks with a random eight-character tag, then filter the day's
 * history by that tag, so rows left by earlier runs or other tests do not change the counts. Other
 * tests read fixed seed data: hardware punches, branch and department totals, cost centres and
 * tracking rights for employees 00110, 00120, 00190 and manager 00100. JSON POSTs go through Post,
 * which removes the trailing null answer of void methods.
 */
using Xunit;
using System.Text.Json;

namespace EasyPay.Tests;

/// <summary>Attendance.asmx: marking in and out, history, branch/department views, cost centres, tracking.</summary>
public class AttendanceTests
{
    /// <summary>
    /// Every before-login request carries the database name and company code. Svc is a relative
    /// path; each method name is appended to it, and the result is resolved against Client.BaseUrl.
    /// </summary>
    const string Db = "dbeasypay_evnolix", Company = "evtevo", Svc = "Services/Attendance.asmx/";
    // an 8x8 PNG: the service saves the selfie as a JPEG file
    const string Selfie = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR42mOQqziBFTEMLQkABkZXgW0sEx8AAAAASUVORK5CYII=";

    /// <summary>
    /// Serializes an anonymous object into the JSON string that each GET method takes as one query
    /// parameter value.
    /// </summary>
    static string J(object o) => JsonSerializer.Serialize(o);

    // a JSON POST to a void method also gets ASP.NET's own {"d":null} after what the method wrote
    static async Task<JsonElement> Post(Client c, string method, object body)
    {
        string res = await c.PostJson(Svc + method, body);
        // res[..^10] drops exactly the ten characters of {"d":null}, which leaves the method's own
        // JSON. An answer without that tail is parsed as it is. Client.Json also takes off any
        // JSONP wrapper.
        return Client.Json(res.EndsWith("{\"d\":null}") ? res[..^10] : res);
    }

    /// <summary>
    /// With BeforeLogin true the body carries its own login, so these calls work from a fresh
    /// Client that has no session cookie.
    /// </summary>
    static object Creds(string login, string pswd) => new { BeforeLogin = true, DBName = Db, CompanyCode = Company, LoginName = login, LoginPassword = pswd };

    static IEnumerable<JsonElement> Arr(JsonElement e, string name) => e.GetProperty(name).EnumerateArray();
    /// <summary>
    /// ToString turns numbers and booleans into text. For example, Latitude 19.08 is compared as
    /// the string "19.08".
    /// </summary>
    static string S(JsonElement e, string name) => e.GetProperty(name).ToString();

    [Fact]
    public async Task Mark_in_with_session_and_out_before_login_show_as_IN_and_OUT_punches()
    {
        // The IN punch relies on the session from LoggedIn (BeforeLogin false, no credentials).
        // The OUT punch below logs in through its own body. Both must land in the same employee's
        // history.
        var c = await Client.LoggedIn("00110", "emp110");
        string tag = Guid.NewGuid().ToString("N")[..8];
        // markData is sent as one URL-encoded JSON query value. The tag in Location and Remarks
        // lets the history lookup pick out exactly this punch.
        var inRes = Client.Json(await c.Get(Svc + "AttendanceMarkInOut", ("markData", J(new { BeforeLogin = false, AttMode = "In", Location = "Gate " + tag, Latitude = 19.07, Longitude = 72.87, Remarks = "in " + tag }))));
        Assert.True(inRes.GetProperty("IsSuccess").GetBoolean(), inRes.ToString());

        // The POST variant carries the selfie as base64 in the body. The Message here and the .jpg
        // name checked later show that the image was stored.
        var outRes = await Post(c, "AttendanceMarkInOutPost", new { BeforeLogin = true, DBName = Db, CompanyCode = Company, LoginName = "00110", LoginPassword = "emp110", AttMode = "Out", Remarks = "out " + tag, HasSelfie = true, Selfie });
        Assert.True(outRes.GetProperty("IsSuccess").GetBoolean(), outRes.ToString());
        Assert.Equal("Successfully updated", S(outRes, "Message"));

        // History is asked for today in local time, the day on which both punches were just made.
        var hist = Client.Json(await c.Get(Svc + "AttendanceHistory", ("attDate", DateTime.Now.ToString("yyyy-MM-dd"))));
        // The in and out remarks both end with the tag, so exactly two rows are expected even if
        // other runs punched today.
        var mine = Arr(hist, "INOUT").Where(e => S(e, "Remarks").EndsWith(tag)).ToList();
        Assert.Equal(2, mine.Count);
        Assert.Contains(mine, e => S(e, "AttendanceType") == "IN Punch" && S(e, "Remarks") == "in " + tag && S(e, "Location") == "Gate " + tag);
        var punchOut = Assert.Single(mine, e => S(e, "AttendanceType") == "OUT Punch");
        Assert.EndsWith(".jpg", S(punchOut, "Selfie"));
    }

    [Theory]
    [InlineData("00110", "wrong", "Invalid Login Credentials")]
    [InlineData("00190", "emp190", "You do not have access to mark in or mark out.")]
    public async Task Marking_is_refused(string login, string pswd, string message)
    {
        // A fresh Client has no session, so each case depends only on the credentials in markData.
        // A bad password and an employee without marking rights get different messages.
        var data = J(new { BeforeLogin = true, DBName = Db, CompanyCode = Company, LoginName = login, LoginPassword = pswd, AttMode = "In" });
        var res = Client.Json(await new Client().Get(Svc + "AttendanceMarkInOut", ("markData", data)));
        Assert.False(res.GetProperty("IsSuccess").GetBoolean());
        Assert.Equal(message, S(res, "Message"));
    }

    [Theory]
    [InlineData("emp110", "Client Site Mumbai,Head Office Projects")]
    [InlineData("wrong", "Login fail")]
    public async Task Cost_centres_are_the_employees_own(string pswd, string names)
    {
        // The names are joined in the order the service returns them, so the expected string also
        // fixes the order. With a wrong password CostList holds a single entry whose name is the
        // failure text.
        var res = Client.Json(await new Client().Get(Svc + "GetCostCenterData", ("CenterData", J(Creds("00110", pswd)))));
        Assert.Equal(names, string.Join(",", Arr(res, "CostList").Select(e => S(e, "CostCenterName"))));
    }

    [Fact]
    public async Task History_shows_an_accented_location_and_the_remark()
    {
        var c = await Client.LoggedIn("00120", "emp120");
        string tag = Guid.NewGuid().ToString("N")[..8];
        // Accented characters check that non-ASCII text comes back unchanged after the URL-encoded
        // query, storage and the JSON answer.
        var inRes = Client.Json(await c.Get(Svc + "AttendanceMarkInOut", ("markData", J(new { BeforeLogin = false, AttMode = "In", Location = "Café Élysée", Remarks = "site visit " + tag }))));
        Assert.True(inRes.GetProperty("IsSuccess").GetBoolean(), inRes.ToString());

        var hist = Client.Json(await c.Get(Svc + "AttendanceHistory", ("attDate", DateTime.Now.ToString("yyyy-MM-dd"))));
        // Assert.Single on the tagged remark fails on a duplicate row as well as on a missing one.
        var mine = Assert.Single(Arr(hist, "INOUT"), e => S(e, "Remarks") == "site visit " + tag);
        Assert.Equal("Café Élysée", S(mine, "Location"));
        Assert.True(mine.GetProperty("ShowRemarks").GetBoolean());
    }

    [Fact]
    public async Task History_lists_the_hardware_punches_of_the_day()
    {
        var c = await Client.LoggedIn("00110", "emp110");
        // A fixed seeded day keeps the hardware list exact. Each punch becomes one string: type,
        // 12-hour time with AM/PM, and location, in the order the service returns them.
        var hist = Client.Json(await c.Get(Svc + "AttendanceHistory", ("attDate", "2024-03-15")));
        var hw = Arr(hist, "Hardware").Select(e => S(e, "AttendanceType") + " " + S(e, "AttendanceTime") + " " + S(e, "Location"));
        Assert.Equal(new[] { "IN Punch 09:02 AM Log IP Address 10.0.0.21", "OUT Punch 06:05 PM Log IP Address 10.0.0.21" }, hw);
    }

    [Theory]
    [InlineData("GetBranchwiseDetails", "BranchWiseDetails", "Head Office", "BranchwiseEmployeeDetails", "BranchId")]
    [InlineData("GetDepartmentwiseDetails", "DepartmentWiseDetails", "Software", "DepartmentwiseEmployeeDetails", "DepartmentId")]
    public async Task Branch_and_department_views_count_each_employee_once(string counts, string key, string name, string details, string idParam)
    {
        // 2024-03-15: 00110 (Head Office, Software) has two hardware punches and the day's attendance
        var c = await Client.LoggedIn("00100", "mgr100");
        // Each row is one branch or department. EmployeeCount must be 1 even though the seeded
        // employee has several records that day, so rows count employees, not punches.
        var res = Client.Json(await c.Get(Svc + counts, ("attDate", "2024-03-15")));
        var row = Assert.Single(Arr(res, key), e => S(e, "Name") == name);
        Assert.Equal("1", S(row, "EmployeeCount"));

        // The row's Id is passed back as BranchId or DepartmentId to list the people behind the
        // count.
        var who = Client.Json(await c.Get(Svc + details, ("attDate", "2024-03-15"), (idParam, S(row, "Id"))));
        // The expected name keeps the double space exactly as the service returns it.
        Assert.Equal("Asha  Nair", S(Assert.Single(Arr(who, "data")), "Name"));
    }

    [Fact]
    public async Task Branch_view_without_a_login_lists_no_branch()
    {
        // With no session there is no employee to scope branches to. The answer still has a
        // BranchWiseDetails array, which is empty.
        var res = Client.Json(await new Client().Get(Svc + "GetBranchwiseDetails", ("attDate", "2024-03-15")));
        Assert.Empty(Arr(res, "BranchWiseDetails"));
    }

    [Fact]
    public async Task Tracks_are_stored_and_read_for_the_logged_in_employee()
    {
        // 00120 uploads and asks with the ids of 00110 (2, 1)
        var loc = new { Latitude = 18.52, Longitude = 73.85, Address = "Pune", RecordTime = "2024-04-12 10:05:00", Speed = 1.0, Provider = "gps", HasSpeed = true };
        // The upload is made by 00120 but names EmpID 2 and CompID 1, which belong to 00110. The
        // reads below show that the track is filed under the uploader, not under the ids in the
        // body.
        var track = new
        {
            BeforeLogin = true, DBName = Db, CompanyCode = Company, LoginName = "00120", LoginPassword = "emp120", DeviceID = "dev-2",
            Trackings = new[] { new { EmpID = 2, CompID = 1, StartTrackTime = "2024-04-12 10:00:00", EndTrackTime = "2024-04-12 11:00:00", Locations = new[] { loc } } }
        };
        var up = await Post(new Client(), "UpdateTracking", track);
        Assert.True(up.GetProperty("success").GetBoolean(), up.ToString());

        // Ask sends the same EmpID and CompID for both logins, so only the login decides whose
        // tracks come back.
        object Ask(string login, string pswd) => new { BeforeLogin = true, DBName = Db, CompanyCode = Company, LoginName = login, LoginPassword = pswd, EmpID = 2, CompID = 1, TrackDate = "2024-04-12", NoOfDays = 0 };
        var own = await Post(new Client(), "AttendanceTrackingHistory", Ask("00120", "emp120"));
        // StartTrackTime comes back in 12-hour form: 10:00:00 becomes 10:00:00 AM.
        Assert.Equal("2024-04-12 10:00:00 AM", S(Assert.Single(Arr(own, "data")), "StartTrackTime"));
        var other = await Post(new Client(), "AttendanceTrackingHistory", Ask("00110", "emp110"));
        // 00110, whose ids the upload named, gets no track for that day. The answer is a message
        // instead of data.
        Assert.Equal("Record not found", S(other, "message"));
    }

    [Fact]
    public async Task Uploaded_track_comes_back_with_its_locations_once()
    {
        var c = new Client();
        // Here the ids belong to the uploader, so uploader and ids agree.
        int emp = 2, cmp = 1;   // 00110 in the login seed
        var loc = (double lat, double lng, string at) => new { Latitude = lat, Longitude = lng, Address = "Road", RecordTime = at, Speed = 1.5, Provider = "gps", HasSpeed = true };
        var track = new
        {
            BeforeLogin = true, DBName = Db, CompanyCode = Company, LoginName = "00110", LoginPassword = "emp110", DeviceID = "dev-1",
            Trackings = new[] { new { EmpID = emp, CompID = cmp, StartTrackTime = "2024-04-10 13:00:00", EndTrackTime = "2024-04-10 15:30:00",
                Locations = new[] { loc(19.0761, 72.8775, "2024-04-10 13:05:00"), loc(19.0800, 72.8800, "2024-04-10 13:20:00") } } }
        };
        // The same track is uploaded twice. The history below still expects one track with two
        // locations, so a repeat upload must not duplicate it.
        for (int i = 0; i < 2; i++)
        {
            var up = await Post(c, "UpdateTracking", track);
            Assert.True(up.GetProperty("success").GetBoolean(), up.ToString());
        }

        var hist = await Post(c, "AttendanceTrackingHistory", new { BeforeLogin = true, DBName = Db, CompanyCode = Company, LoginName = "00110", LoginPassword = "emp110", EmpID = emp, CompID = cmp, TrackDate = "2024-04-10", NoOfDays = 0 });
        var t = Assert.Single(Arr(hist, "data"));
        // 13:00:00 is shown as 01:00:00 PM.
        Assert.Equal("2024-04-10 01:00:00 PM", S(t, "StartTrackTime"));
        // Latitudes are read as text from JSON numbers, so 19.0800 comes back as 19.08. The two
        // points keep their upload order.
        Assert.Equal(new[] { "19.0761", "19.08" }, Arr(t, "Locations").Select(l => S(l, "Latitude")));
    }

    [Theory]
    [InlineData("00110", "emp110", "09:00:00 AM-11:00:00 AM", "02:00:00 PM-04:00:00 PM")]
    [InlineData("00190", "emp190", "09:00:00 AM-10:00:00 AM", "02:00:00 PM-03:00:00 PM")] // slots 1 and 3: the last does not follow on
    [InlineData("00120", "emp120")]
    public async Task Time_slots_merge_adjacent_slots_for_employees_the_rights_apply_to(string login, string pswd, params string[] ranges)
    {
        // success must be true exactly when the case lists ranges. 00120 has no slots and gets the
        // not-available message, with the service's exact wording.
        var res = await Post(new Client(), "TrackingTimeSlots", Creds(login, pswd));
        Assert.Equal(ranges.Length > 0, res.GetProperty("success").GetBoolean());
        if (ranges.Length == 0)
        {
            Assert.Equal("Tracking Time slot is not available for this emoployee.", S(res, "message"));
            return;
        }
        // Slots are reported for today in local time. The ranges are written without a date, so
        // Replace adds the day before both ends: "09:00:00 AM-11:00:00 AM" becomes "<day> 09:00:00
        // AM-<day> 11:00:00 AM", which matches StartTrackTime + "-" + EndTrackTime.
        string day = DateTime.Now.ToString("yyyy-MM-dd");
        var day0 = Assert.Single(Arr(res, "data"));
        Assert.Equal(day, S(day0, "TrackDate"));
        Assert.Equal(ranges.Select(r => day + " " + r.Replace("-", "-" + day + " ")),
            Arr(day0, "TrackTimeSlot").Select(s => S(s, "StartTrackTime") + "-" + S(s, "EndTrackTime")));
    }

    [Fact]
    public async Task Tracking_with_a_wrong_password_answers_the_login_failure()
    {
        // This is the same method with a wrong password. Its login failure message differs from
        // the no-slots message, which keeps the two outcomes apart.
        var res = await Post(new Client(), "TrackingTimeSlots", Creds("00110", "wrong"));
        Assert.False(res.GetProperty("success").GetBoolean());
        Assert.Equal("Invalid Password.", S(res, "message"));
    }
}
