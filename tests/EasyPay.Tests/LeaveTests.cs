/*
 * Exercises the leave web service through logged-in Clients for employee 00110 and manager 00100.
 * Each GET method takes one parameter holding a JSON string built by J. Helpers find applications
 * under the Pending, Approved and Rejected headings by their reason text, and read type ids and
 * balances from LoadLeaveTypes. Apply stages documents with SaveDocuments, then calls InsertLeave
 * in the same session; Decide acts as the manager through UpdateLeave. Tests that write use a GUID
 * in the reason and dates from a wide far-future range, so they find their own application and
 * seldom clash; the refusal tests use fixed dates set against the seed.
 */
using System.Text.Json;
using Xunit;

namespace EasyPay.Tests;

/// <summary>Leave service (LeaveRequest.asmx): lists, leave types, applying, accepting/rejecting, attachments.
/// Employee 00110 reports to the manager; each test applies on its own random far-future dates.</summary>
public class LeaveTests
{
    const string Svc = "Services/LeaveRequest.asmx/";
    const string Employee = "00110", Manager = "00100";
    /// <summary>
    /// Seed passwords by employee code. Login throws KeyNotFoundException for any code not listed
    /// here.
    /// </summary>
    static readonly Dictionary<string, string> Passwords = new() { ["00110"] = "emp110", ["00100"] = "mgr100" };

    static Task<Client> Login(string code) => Client.LoggedIn(code, Passwords[code]);

    static string J(object o) => JsonSerializer.Serialize(o);

    /// <summary>
    /// Each (name, value) pair is sent URL-encoded. The answer is parsed after any JSONP wrapper is
    /// removed.
    /// </summary>
    static async Task<JsonElement> Call(Client c, string method, params (string, string)[] args) => Client.Json(await c.Get(Svc + method, args));

    /// <summary>
    /// Mode "my" or "manager" picks whose applications are listed. The answer holds one array per
    /// status heading, which Find reads.
    /// </summary>
    static async Task<JsonElement> List(Client c, string mode) =>
        await Call(c, "GetLeaveList", ("AppTypeInfo", J(new { RequestType = "Leave", Mode = mode })));

    /// <summary>
    /// JsonElement is a struct, so its default is not null. Casting to JsonElement? lets
    /// FirstOrDefault return null when no item under the heading has exactly that reason.
    /// </summary>
    static JsonElement? Find(JsonElement list, string heading, string reason) =>
        list.GetProperty(heading).EnumerateArray().Cast<JsonElement?>().FirstOrDefault(i => i!.Value.GetProperty("Reason").GetString() == reason);

    static async Task<double> Balance(Client c, string type)
    {
        // Each call reads LoadLeaveTypes again, so the balance is current at the moment of asking.
        // First throws if the type code is missing.
        var types = await Call(c, "LoadLeaveTypes", ("LeaveInfo", J(new { CategoryType = "leave", EmpID = "0" })));
        return types.GetProperty("LeaveTypes").EnumerateArray().First(t => t.GetProperty("LeaveTypeCode").GetString() == type).GetProperty("LeaveBalance").GetDouble();
    }

    static async Task<int> LeaveTypeId(Client c, string code)
    {
        var types = await Call(c, "LoadLeaveTypes", ("LeaveInfo", J(new { CategoryType = "leave", EmpID = "0" })));
        return types.GetProperty("LeaveTypes").EnumerateArray().First(t => t.GetProperty("LeaveTypeCode").GetString() == code).GetProperty("LeaveID").GetInt32();
    }

    /// <summary>
    /// Adds 0 to 299,999 days to a fixed start, a span of about 820 years. Two tests rarely pick
    /// overlapping days, so the overlap rule seldom fires by accident.
    /// </summary>
    static DateTime FarDate() => new DateTime(2030, 1, 1).AddDays(Random.Shared.Next(0, 300000));

    /// <summary>Applies (LoadLeaveTypes first, as the app does, then the staged documents); answers the InsertLeave result.</summary>
    static async Task<JsonElement> Apply(Client c, string code, DateTime from, int days, string reason, params string[] docs)
    {
        // The type id is looked up before staging. Documents staged here are attached by the
        // following InsertLeave in the same session, as the attachment tests check.
        int typeId = await LeaveTypeId(c, code);
        // Each document's content is its own name in UTF-8, base64-encoded, so a later download
        // can be compared with the name.
        foreach (string d in docs)
            await c.Get(Svc + "SaveDocuments", ("DocData", J(new { AttID = 0, FileArray = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(d)),
                FileName = d + ".txt", ActualFileName = d + ".txt", FileDesc = "doc " + d })));
        // LeaveTo is inclusive: from plus days minus one. With days 1, LeaveFrom equals LeaveTo;
        // days 6 covers six calendar days.
        return await Call(c, "InsertLeave", ("laData", J(new { RequestType = "Leave", LeaveTypeID = typeId, LeaveType = code,
            LeaveFrom = from.ToString("yyyy-MM-dd"), LeaveTo = from.AddDays(days - 1).ToString("yyyy-MM-dd"), LeaveReason = reason,
            LeaveRemarks = "", FromDateHalf = false, ToDateHalf = false, AttachPolicyDays = 0 })));
    }

    /// <summary>
    /// Action "A" accepts and "R" rejects. LAID, LeaveTypeID and Applevel are copied from the
    /// listed item; Applevel comes from its Level.
    /// </summary>
    static async Task<JsonElement> Decide(Client m, JsonElement item, string action) =>
        await Call(m, "UpdateLeave", ("laData", J(new { LAID = item.GetProperty("LAID").GetInt32(), Action = action, Remarks = "ok",
            LeaveTypeID = item.GetProperty("LeaveTypeID").GetInt32(), Applevel = item.GetProperty("Level").GetInt32(),
            LeaveFrom = "2030-01-01", LeaveTo = "2030-01-01", RequestType = "Leave" })));

    [Theory]
    [InlineData("my", "Family function", "Fever", "Trip")]
    [InlineData("manager", "Family function", "Fever", "Trip")]
    public async Task GetLeaveList_sorts_seeded_applications_under_their_headings(string mode, string pending, string approved, string rejected)
    {
        // Both modes must see the three seeded applications, each under its own heading. The last
        // assertion checks that the approved one is not also listed as Pending.
        var list = await List(await Login(mode == "my" ? Employee : Manager), mode);
        Assert.NotNull(Find(list, "Pending", pending));
        Assert.NotNull(Find(list, "Approved", approved));
        Assert.NotNull(Find(list, "Rejected", rejected));
        Assert.Null(Find(list, "Pending", approved));
    }

    [Theory]
    [InlineData("leave", "CL", "MP")]
    [InlineData("attendance", "MP", "CL")]
    public async Task LoadLeaveTypes_lists_the_types_of_the_category(string category, string listed, string notListed)
    {
        var e = await Login(Employee);
        // The category filters the types: CL appears only under leave, MP only under attendance,
        // and SC under neither. The optional holiday list appears in both.
        var res = await Call(e, "LoadLeaveTypes", ("LeaveInfo", J(new { CategoryType = category, EmpID = "0" })));
        var codes = res.GetProperty("LeaveTypes").EnumerateArray().Select(t => t.GetProperty("LeaveTypeCode").GetString()).ToList();
        Assert.Contains(listed, codes);
        Assert.DoesNotContain(notListed, codes);
        Assert.DoesNotContain("SC", codes); // shift types are neither
        Assert.Contains(res.GetProperty("OptionalData").EnumerateArray(), o => o.GetProperty("OptionalLeave").GetString()!.StartsWith("Founders Day"));
        if (category == "leave") // the seeded worked holiday is open for a compensatory off; SL balance is seeded and never taken
        {
            // Exactly one worked holiday is offered for a compensatory off.
            var day = Assert.Single(res.GetProperty("CompensaotryData").EnumerateArray());
            Assert.Equal(5, res.GetProperty("LeaveTypes").EnumerateArray().First(t => t.GetProperty("LeaveTypeCode").GetString() == "SL").GetProperty("LeaveBalance").GetDouble());

            // a compensatory off on that day takes it; the manager's reject gives it back
            string reason = "compoff" + Guid.NewGuid().ToString("N"), from = FarDate().ToString("yyyy-MM-dd");
            // cboUtiData packs the offered day's DataValue and WorkLeaveID followed by two false
            // flags, all separated by bars.
            var applied = await Call(e, "InsertLeave", ("laData", J(new { RequestType = "Leave", LeaveTypeID = await LeaveTypeId(e, "CO"), LeaveType = "CO",
                LeaveFrom = from, LeaveTo = from, LeaveReason = reason, LeaveRemarks = "", FromDateHalf = false, ToDateHalf = false, AttachPolicyDays = 0,
                isCompensatory = true, AllowCompensatory = true, cboUtiData = day.GetProperty("DataValue") + "|" + day.GetProperty("WorkLeaveID") + "|false|false" })));
            Assert.True(applied.GetProperty("IsSuccess").GetBoolean(), applied.ToString());
            // offered reads the compensatory list again. It must drop to zero while the
            // application is pending and return to one after the reject.
            var offered = async () => (await Call(e, "LoadLeaveTypes", ("LeaveInfo", J(new { CategoryType = category, EmpID = "0" })))).GetProperty("CompensaotryData").GetArrayLength();
            Assert.Equal(0, await offered());
            var m = await Login(Manager);
            // Find matches the random reason, so the manager rejects exactly this application.
            Assert.True((await Decide(m, Find(await List(m, "manager"), "Pending", reason)!.Value, "R")).GetProperty("IsSuccess").GetBoolean());
            Assert.Equal(1, await offered());
        }
    }

    [Theory]
    [InlineData(Employee, "MyLeaveStatus", "Sick Leave request accepted from ")]
    [InlineData(Manager, "RequestReceived", "Asha Nair [00110] has made a Casual Leave request for ")]
    public async Task LeaveNotification_answers_requests_received_and_my_status(string code, string list, string msg)
    {
        var c = new Client();
        var login = await c.EmployeeLogin(code, Passwords[code]);
        // The ids come from this client's own login answer. The employee should see a status
        // message about sick leave, and the manager a received request naming the employee; both
        // are matched by message prefix.
        string body = await c.Get(Svc + "LeaveNotification", ("nfyData", J(new { UserID = login.GetProperty("UserID").ToString(),
            CompanyID = login.GetProperty("CompanyID").ToString(), EmployeeID = login.GetProperty("EmployeeID").ToString(), DB = "dbeasypay_evnolix" })));
        Assert.Contains(Client.Json(body).GetProperty(list).EnumerateArray(), n => n.GetProperty("Msg").GetString()!.StartsWith(msg));
    }

    [Fact]
    public async Task LeaveNotification_answers_the_logged_in_employee_whatever_ids_come()
    {
        // The manager logs in on a separate Client only to obtain ids. Sending those ids from the
        // employee's session still yields the employee's view: no requests received, own sick
        // leave status present.
        var manager = await new Client().EmployeeLogin(Manager, Passwords[Manager]);
        var e = await Login(Employee);
        var res = Client.Json(await e.Get(Svc + "LeaveNotification", ("nfyData", J(new { UserID = manager.GetProperty("UserID").ToString(),
            CompanyID = manager.GetProperty("CompanyID").ToString(), EmployeeID = manager.GetProperty("EmployeeID").ToString(), DB = "dbeasypay_evnolix" }))));
        Assert.Empty(res.GetProperty("RequestReceived").EnumerateArray());
        Assert.Contains(res.GetProperty("MyLeaveStatus").EnumerateArray(), n => n.GetProperty("Msg").GetString()!.StartsWith("Sick Leave request accepted from "));
    }

    [Fact]
    public async Task LoadLeave_answers_the_one_application()
    {
        var c = await Login(Employee);
        var item = Find(await List(c, "my"), "Approved", "Fever")!.Value;
        // The seeded approved sick leave, found by its reason, is loaded by its LAID. empid and
        // allowUtilization go as separate plain query values, and TotalDays 2 is the seeded
        // length.
        string body = await c.Get(Svc + "LoadLeave", ("LAID", item.GetProperty("LAID").GetInt32().ToString()), ("empid", "0"), ("allowUtilization", "false"));
        var one = Client.Json(body).GetProperty("LeaveItem")[0];
        Assert.Equal("Sick Leave", one.GetProperty("LeaveType").GetString());
        Assert.Equal(2, one.GetProperty("TotalDays").GetDouble());
    }

    [Fact]
    public async Task Apply_shows_pending_for_both_then_accept_approves_and_takes_the_balance()
    {
        var e = await Login(Employee);
        var m = await Login(Manager);
        // The balance is read before applying so the check is relative. One accepted CL day lowers
        // it by exactly 1, whatever earlier runs took.
        double before = await Balance(e, "CL");
        string reason = "accept" + Guid.NewGuid().ToString("N");
        var res = await Apply(e, "CL", FarDate(), 1, reason);
        Assert.True(res.GetProperty("IsSuccess").GetBoolean(), res.ToString());
        // Before any decision, the application must show as Pending both to the applicant and to
        // the manager.
        Assert.NotNull(Find(await List(e, "my"), "Pending", reason));
        var item = Find(await List(m, "manager"), "Pending", reason)!.Value;

        var up = await Decide(m, item, "A");
        Assert.True(up.GetProperty("IsSuccess").GetBoolean(), up.ToString());
        Assert.NotNull(Find(await List(e, "my"), "Approved", reason));
        Assert.NotNull(Find(await List(m, "manager"), "Approved", reason));
        Assert.Equal(before - 1, await Balance(e, "CL"));

        var again = await Decide(m, item, "A"); // no longer pending with the manager
        Assert.False(again.GetProperty("IsSuccess").GetBoolean());
    }

    [Fact]
    public async Task MultipleLeaveUpdate_rejects_and_accepts_a_list()
    {
        var e = await Login(Employee);
        var m = await Login(Manager);
        string r1 = "multi" + Guid.NewGuid().ToString("N"), r2 = "multi" + Guid.NewGuid().ToString("N");
        Assert.True((await Apply(e, "LWP", FarDate(), 2, r1)).GetProperty("IsSuccess").GetBoolean());
        Assert.True((await Apply(e, "LWP", FarDate(), 1, r2)).GetProperty("IsSuccess").GetBoolean());
        var list = await List(m, "manager");
        // Each entry pairs an application with its action: r1 is rejected and r2 accepted. EmpName
        // "Emp" reappears in the answer's message, and Applevel is sent as 1.
        var items = new[] { (Find(list, "Pending", r1)!.Value, "R"), (Find(list, "Pending", r2)!.Value, "A") }.Select(x => new
        {
            LAID = x.Item1.GetProperty("LAID").GetInt32(), EmpName = "Emp", LeaveTypeID = x.Item1.GetProperty("LeaveTypeID").GetInt32(),
            LeaveFrom = "2030-01-01T00:00:00", LeaveTo = "2030-01-01T00:00:00", Applevel = 1, Action = x.Item2
        });
        // The shared remarks go as a second query value beside the JSON array.
        var res = await Call(m, "MultipleLeaveUpdate", ("laData", J(items)), ("remarks", "bulk"));
        Assert.Contains("Emp - Leave application accepted successfully.", res.GetProperty("Message").GetString());
        var mine = await List(e, "my");
        Assert.NotNull(Find(mine, "Rejected", r1));
        Assert.NotNull(Find(mine, "Approved", r2));
    }

    [Theory]
    [InlineData("lock", "Attendance Data is locked upto 01/01/2024.")]
    [InlineData("balance", "Insufficient balance for Sick Leave")]
    [InlineData("overlap", "An application already exists")]
    public async Task InsertLeave_refuses(string rule, string message)
    {
        var e = await Login(Employee);
        // lock uses a day before the lock date named in the message. balance asks for six SL days
        // against the seeded balance of 5. overlap starts the day before a seeded pending
        // application and covers it.
        var res = rule switch
        {
            "lock" => await Apply(e, "LWP", new DateTime(2023, 12, 20), 1, "locked"),
            "balance" => await Apply(e, "SL", FarDate(), 6, "toolong"),
            _ => await Apply(e, "LWP", new DateTime(2026, 1, 19), 3, "overlap"), // over the seeded pending 20 Jan
        };
        Assert.False(res.GetProperty("IsSuccess").GetBoolean());
        // StartsWith allows the service to add detail after the fixed text.
        Assert.StartsWith(message, res.GetProperty("Message").GetString());
    }

    [Fact]
    public async Task Attachments_are_listed_approved_and_downloaded()
    {
        var e = await Login(Employee);
        var m = await Login(Manager);
        string reason = "attach" + Guid.NewGuid().ToString("N");
        // Both staged documents become attachments of this application, so the manager's list
        // shows AttachmentCount 2.
        Assert.True((await Apply(e, "LWP", FarDate(), 1, reason, "first", "second")).GetProperty("IsSuccess").GetBoolean());
        var item = Find(await List(m, "manager"), "Pending", reason)!.Value;
        int la = item.GetProperty("LAID").GetInt32();
        Assert.Equal(2, item.GetProperty("AttachmentCount").GetInt32());

        var docs = (await Call(m, "GetAttachmentList", ("atchInfo", J(new { ID = la.ToString() })))).GetProperty("AttachmentList");
        // Attachments come back in staging order, named by their FileName.
        Assert.Equal(new[] { "first.txt", "second.txt" }, docs.EnumerateArray().Select(d => d.GetProperty("AttachName").GetString()));
        int first = docs[0].GetProperty("AttachmentID").GetInt32();

        // The JSON is built by hand because its keys are not fixed. LaID holds the application id,
        // and a property named by that same id maps an index to an attachment id and its action.
        // Only the first document is approved, so the second stays Not Approved.
        string data = "{\"LaID\":\"" + la + "\",\"" + la + "\":{\"0\":{\"AttachmentPid\":" + first + ",\"Action\":\"A\"}}}";
        Assert.True((await Call(m, "AttachmentAuthorisation", ("AttachmentData", data))).GetProperty("IsSuccess").GetBoolean());
        docs = (await Call(m, "GetAttachmentList", ("atchInfo", J(new { ID = la.ToString() })))).GetProperty("AttachmentList");
        Assert.Equal("Approved", docs[0].GetProperty("Status").GetString());
        Assert.Equal("Not Approved", docs[1].GetProperty("Status").GetString());

        // The answer gives a path under view/temp. Fetching it must return the staged text
        // "first".
        var dl = await Call(m, "DownloadAttachment", ("docInfo", J(new { ID = first.ToString(), DocType = "LA" })));
        Assert.True(dl.GetProperty("Success").GetBoolean(), dl.ToString());
        Assert.Equal("first", await m.Get("view/temp/" + dl.GetProperty("DownloadPath").GetString()));
        // An unknown attachment id answers with an Error field.
        var none = await Call(m, "DownloadAttachment", ("docInfo", J(new { ID = "999999", DocType = "LA" })));
        Assert.Equal("File not found.", none.GetProperty("Error").GetString());
    }

    [Fact]
    public async Task InsertLeave_leaves_out_a_staged_document_deleted_before_applying()
    {
        var e = await Login(Employee);
        string reason = "deldoc" + Guid.NewGuid().ToString("N"), from = FarDate().ToString("yyyy-MM-dd");
        int typeId = await LeaveTypeId(e, "LWP");
        // The documents are staged with AttIDs 1 and 2. DeletedAttIDs "2," (trailing comma
        // included) names the one to leave out, so only kept.txt is attached.
        foreach (var (id, d) in new[] { (1, "kept"), (2, "dropped") })
            await e.Get(Svc + "SaveDocuments", ("DocData", J(new { AttID = id, FileArray = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(d)),
                FileName = d + ".txt", ActualFileName = d + ".txt", FileDesc = d })));
        var res = await Call(e, "InsertLeave", ("laData", J(new { RequestType = "Leave", LeaveTypeID = typeId, LeaveType = "LWP", LeaveFrom = from, LeaveTo = from,
            LeaveReason = reason, LeaveRemarks = "", FromDateHalf = false, ToDateHalf = false, AttachPolicyDays = 0, DeletedAttIDs = "2," })));
        Assert.True(res.GetProperty("IsSuccess").GetBoolean(), res.ToString());
        // The LAID comes from the caller's own list, found by the unique reason.
        int la = Find(await List(e, "my"), "Pending", reason)!.Value.GetProperty("LAID").GetInt32();
        var docs = (await Call(e, "GetAttachmentList", ("atchInfo", J(new { ID = la.ToString() })))).GetProperty("AttachmentList");
        Assert.Equal(new[] { "kept.txt" }, docs.EnumerateArray().Select(d => d.GetProperty("AttachName").GetString()));
    }
}
