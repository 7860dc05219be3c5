using System.Text.Json;

namespace EasyPay.Tests;

/// <summary>Reimbursement service: an employee claims (session and WithoutSession forms), the manager approves.</summary>
public class ReimbursementTests
{
    const string Svc = "Services/Reimbursement.asmx/";
    const string Db = "dbeasypay_evnolix";
    const string Emp = "00110", EmpPass = "emp110", Mgr = "00100", MgrPass = "mgr100"; // seed logins: 00110 reports to 00100
    const int Conveyance = 2, Medical = 3; // seed salary heads: Conveyance wants its documents approved
    static readonly byte[] Pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 reimbursement bill \u00ff\u0000\u0001");

    static string J(object o) => JsonSerializer.Serialize(o);

    static async Task<Client> Login(string user, string pass)
    {
        var c = new Client();
        await c.Get("Services/Login.asmx/EmployeeLogin", ("companycode", "evtevo"), ("loginuserid", user), ("pswd", pass), ("dbname", Db));
        return c;
    }

    static Dictionary<string, string> Creds(string user, string pass) =>
        new() { ["DBName"] = Db, ["CompanyCode"] = "evtevo", ["LoginName"] = user, ["LoginPassword"] = pass };

    static async Task<JsonElement> Call(Client c, string method, string param, object value) =>
        Client.Json(await c.Get(Svc + method, (param, J(value))));

    /// <summary>Stages the expense lines and a document, submits a claim of the head with a unique place; answers its ReimID.</summary>
    static async Task<int> Claim(Client c, int head, params double[] amounts)
    {
        string place = "P" + Guid.NewGuid().ToString("N");
        foreach (double a in amounts)
            await Call(c, "SaveExpenses", "expInfo", new Dictionary<string, string> { ["ExpenseDate"] = "2026-12-01", ["ExpenseDesc"] = "Taxi",
                ["FLocation"] = place, ["TLocation"] = "Office", ["Amount"] = a.ToString(System.Globalization.CultureInfo.InvariantCulture), ["Narration"] = "client visit" });
        await Call(c, "SaveDocuments1", "DocData", new Dictionary<string, string> { ["FileArray"] = Convert.ToBase64String(Pdf),
            ["FileName"] = "bill.pdf", ["ActualFileName"] = "taxi bill.pdf", ["FileDesc"] = "Taxi bill" });
        var res = await Call(c, "InsertReimbursement", "ReimData", ReimData(head, place));
        Assert.True(res.GetProperty("IsSuccess").GetBoolean(), res.ToString());
        return MyClaim(await List(c, "my"), "Pending", place).GetProperty("ReimID").GetInt32();
    }

    static Dictionary<string, string> ReimData(int head, string place) => new()
    {
        ["Type"] = "InsertREM", ["Mode"] = "I", ["SalaryHeadID"] = head.ToString(), ["ReimYearID"] = "2", ["TDSYearID"] = "2",
        ["CostCenterID"] = "1", ["ClaimedAmount"] = "10", ["PeriodFrom"] = "2026-12-01", ["PeriodTo"] = "2026-12-05",
        ["PlaceFrom"] = place, ["PlaceTo"] = "Office", ["Details"] = "client visit", ["IsDetails"] = "true", ["IsAttachment"] = "true", ["ExpDelIDs"] = ""
    };

    static Task<JsonElement> List(Client c, string mode) => Call(c, "GetReimbursementList", "reimInfo", new Dictionary<string, string> { ["Mode"] = mode });

    static JsonElement MyClaim(JsonElement list, string state, string place) =>
        list.GetProperty(state).EnumerateArray().Single(x => x.GetProperty("ReimDetails").GetString()!.Contains(place));

    static JsonElement Find(JsonElement list, string state, int id) =>
        list.GetProperty(state).EnumerateArray().SingleOrDefault(x => x.GetProperty("ReimID").GetInt32() == id);

    static async Task<JsonElement> Attachments(Client c, int id) =>
        (await Call(c, "GetAttachmentList", "atchInfo", new Dictionary<string, string> { ["ID"] = id.ToString() })).GetProperty("AttachmentList");

    static Task<JsonElement> ApproveDoc(Client c, int id, int doc, string action) => Call(c, "AttachmentAuthorisation", "AttachmentData",
        new Dictionary<string, object> { ["ReimID"] = id.ToString(), [id.ToString()] = new Dictionary<string, object> {
            ["0"] = new Dictionary<string, string> { ["AttachmentPid"] = doc.ToString(), ["Action"] = action, ["SalaryHeadID"] = Conveyance.ToString() } } });

    static Task<JsonElement> Authorise(Client c, int id, int head, string action, string amount = "0") => Call(c, "ReimAuthorisation", "ReimAuthData",
        new Dictionary<string, string> { ["ID"] = id.ToString(), ["SalaryHeadID"] = head.ToString(), ["Action"] = action, ["SanctionedAmount"] = amount });

    [Fact]
    public async Task SalaryHeads_are_grouped_with_years_cost_centres_and_tds_years()
    {
        var c = await Login(Emp, EmpPass);
        var res = await Call(c, "GetSalaryHeadList", "SalaryHeadInfo", new Dictionary<string, string>());
        var travel = res.GetProperty("ReimGroup").EnumerateArray().Single(g => g.GetProperty("ReimGroupName").GetString() == "Travel");
        var conv = travel.GetProperty("SalaryHeadList").EnumerateArray().Single();
        Assert.Equal("Conveyance", conv.GetProperty("SalaryHeadName").GetString());
        Assert.Equal(2, conv.GetProperty("RemYear").GetArrayLength());
        Assert.Equal(2, conv.GetProperty("CostCenterList").GetArrayLength());
        Assert.True(res.GetProperty("TDSYear").GetArrayLength() >= 1);
        var ws = await Call(new Client(), "GetSalaryHeadListWithoutSession", "SalaryHeadInfo", Creds(Emp, EmpPass));
        Assert.Equal(res.GetProperty("ReimGroup").ToString(), ws.GetProperty("ReimGroup").ToString());
    }

    [Fact]
    public async Task ReimYear_lists_the_years_of_a_head()
    {
        var res = await Call(await Login(Emp, EmpPass), "GetReimYear", "SalaryHeadInfo", new Dictionary<string, string> { ["SalaryHeadID"] = Medical.ToString() });
        Assert.Equal("2026-27", res.GetProperty("ReimYear").EnumerateArray().Single().GetProperty("ReimYearName").GetString());
    }

    [Fact]
    public async Task Submitted_claim_is_pending_with_the_sum_of_its_lines_and_lists_them()
    {
        var c = await Login(Emp, EmpPass);
        int id = await Claim(c, Medical, 120.5, 80);
        var mine = Find(await List(c, "my"), "Pending", id);
        Assert.Equal(200.5, mine.GetProperty("ClaimAmount").GetDouble());
        Assert.Equal(2, mine.GetProperty("ExpenseCount").GetInt32());
        Assert.Equal(1, mine.GetProperty("AttachmentCount").GetInt32());
        var exp = await Call(c, "GetExpenseList", "expInfo", new Dictionary<string, string> { ["ID"] = id.ToString() });
        Assert.Equal(new[] { "01 Dec 2026", "01 Dec 2026" }, exp.GetProperty("Expense").EnumerateArray().Select(e => e.GetProperty("ExpDate").GetString()));
        var mgr = await Login(Mgr, MgrPass);
        Assert.Equal(JsonValueKind.Object, Find(await List(mgr, "approve"), "Pending", id).ValueKind);
    }

    [Fact]
    public async Task DeleteSessionValues_drops_staged_lines_and_documents()
    {
        var c = await Login(Emp, EmpPass);
        await Call(c, "SaveExpenses", "expInfo", new Dictionary<string, string> { ["ExpenseDate"] = "2026-12-02", ["Amount"] = "999" });
        await c.Get(Svc + "SaveDocuments", ("FileArray", Convert.ToBase64String(Pdf)), ("FileName", "a.pdf"), ("ActualFileName", "a.pdf"), ("FileDesc", "a"));
        await c.Get(Svc + "DeleteSessionValues");
        string place = "P" + Guid.NewGuid().ToString("N");
        await Call(c, "InsertReimbursement", "ReimData", ReimData(Medical, place));
        var claim = MyClaim(await List(c, "my"), "Pending", place);
        Assert.Equal(10, claim.GetProperty("ClaimAmount").GetDouble());
        Assert.Equal(0, claim.GetProperty("ExpenseCount").GetInt32());
        Assert.Equal(0, claim.GetProperty("AttachmentCount").GetInt32());
    }

    [Fact]
    public async Task WithoutSession_forms_submit_and_list_a_claim()
    {
        var c = new Client();
        var exp = Creds(Emp, EmpPass);
        exp["ExpenseDate"] = "2026-12-03"; exp["Amount"] = "45"; exp["ExpenseDesc"] = "Bus";
        await Call(c, "SaveExpensesWithoutSession", "expInfo", exp);
        string place = "P" + Guid.NewGuid().ToString("N");
        var data = ReimData(Medical, place);
        foreach (var kv in Creds(Emp, EmpPass)) data[kv.Key] = kv.Value;
        Assert.True((await Call(c, "InsertReimbursementWithoutSession", "ReimData", data)).GetProperty("IsSuccess").GetBoolean());
        var info = Creds(Emp, EmpPass);
        info["Mode"] = "my";
        var claim = MyClaim(await Call(c, "GetReimbursementListWithoutSession", "reimInfo", info), "Pending", place);
        Assert.Equal(45, claim.GetProperty("ClaimAmount").GetDouble());
        info["ID"] = claim.GetProperty("ReimID").GetInt32().ToString();
        var lines = await Call(c, "GetExpenseListWithoutSession", "expInfo", info);
        Assert.Equal("Bus", lines.GetProperty("Expense").EnumerateArray().Single().GetProperty("ExpTitle").GetString());
    }

    [Fact]
    public async Task WithoutSession_with_a_wrong_password_answers_the_login_failure()
    {
        var data = ReimData(Medical, "nowhere");
        foreach (var kv in Creds(Emp, "wrong")) data[kv.Key] = kv.Value;
        var res = await Call(new Client(), "InsertReimbursementWithoutSession", "ReimData", data);
        Assert.False(res.GetProperty("IsSuccess").GetBoolean());
        var info = Creds(Emp, "wrong");
        info["Mode"] = "my";
        Assert.Equal(0, (await Call(new Client(), "GetReimbursementListWithoutSession", "reimInfo", info)).GetProperty("Pending").GetArrayLength());
    }

    [Fact]
    public async Task Manager_approves_the_document_then_accepts_the_claim_and_it_downloads_intact()
    {
        var emp = await Login(Emp, EmpPass);
        int id = await Claim(emp, Conveyance, 300);
        var mgr = await Login(Mgr, MgrPass);
        var refused = await Authorise(mgr, id, Conveyance, "Accept", "250");
        Assert.False(refused.GetProperty("IsSuccess").GetBoolean());
        Assert.Contains("attachment", refused.GetProperty("Message").GetString());

        int doc = (await Attachments(mgr, id)).EnumerateArray().Single().GetProperty("AttachmentID").GetInt32();
        Assert.True((await ApproveDoc(mgr, id, doc, "Accept")).GetProperty("IsSuccess").GetBoolean());
        var att = (await Attachments(mgr, id)).EnumerateArray().Single();
        Assert.True(att.GetProperty("Approved").GetBoolean());
        Assert.Equal("Accepted", att.GetProperty("Status").GetString());

        Assert.True((await Authorise(mgr, id, Conveyance, "Accept", "250")).GetProperty("IsSuccess").GetBoolean());
        Assert.Equal(250, Find(await List(emp, "my"), "Approved", id).GetProperty("SanctionedAmount").GetDouble());
        Assert.Equal(JsonValueKind.Object, Find(await List(mgr, "approve"), "Approved", id).ValueKind);

        var dl = Client.Json(await mgr.Get(Svc + "DownloadReimAttachedDocument", ("docInfo", J(new Dictionary<string, string> { ["FileID"] = doc.ToString() }))));
        Assert.True(dl.GetProperty("Success").GetBoolean(), dl.ToString());
        var res = await mgr.Send(new HttpRequestMessage(HttpMethod.Get, "view/temp/" + dl.GetProperty("DownloadPath").GetString()));
        Assert.Equal(Pdf, await res.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task Rejected_claim_shows_as_rejected_and_a_rejected_document_as_rejected()
    {
        var emp = await Login(Emp, EmpPass);
        int id = await Claim(emp, Conveyance, 70);
        var mgr = await Login(Mgr, MgrPass);
        int doc = (await Attachments(mgr, id)).EnumerateArray().Single().GetProperty("AttachmentID").GetInt32();
        Assert.True((await ApproveDoc(mgr, id, doc, "Reject")).GetProperty("IsSuccess").GetBoolean());
        Assert.Equal("Rejected", (await Attachments(emp, id)).EnumerateArray().Single().GetProperty("Status").GetString());
        Assert.True((await Authorise(mgr, id, Conveyance, "Reject")).GetProperty("IsSuccess").GetBoolean());
        Assert.Equal(JsonValueKind.Object, Find(await List(emp, "my"), "Rejected", id).ValueKind);
        Assert.Equal(JsonValueKind.Object, Find(await List(mgr, "approve"), "Rejected", id).ValueKind);
        var again = await Authorise(mgr, id, Conveyance, "Accept", "70");
        Assert.False(again.GetProperty("IsSuccess").GetBoolean());
    }

    [Fact]
    public async Task Unknown_document_answers_not_found()
    {
        var dl = Client.Json(await new Client().Get(Svc + "DownloadReimAttachedDocument", ("docInfo", J(new Dictionary<string, string> { ["FileID"] = "987654" }))));
        Assert.False(dl.GetProperty("Success").GetBoolean());
        Assert.Equal("File not found.", dl.GetProperty("Error").GetString());
    }
}
