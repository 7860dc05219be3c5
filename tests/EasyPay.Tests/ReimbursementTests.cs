/*
 * Exercises the reimbursement web service over HTTP through the Client helper. An employee stages
 * expense lines and a document, then submits a claim; his manager acts on the document and then
 * accepts or rejects the claim, and the claimant may cancel it. Session forms need a Client that
 * logged in first, so that staged items reach the next insert made on that same Client.
 * WithoutSession forms carry the login fields inside each JSON payload built by D. Each claim gets
 * a fresh GUID-based place, so a test can find its own claim in lists shared with other tests.
 */
using System.Text.Json;
using Xunit;

namespace EasyPay.Tests;

/// <summary>Reimbursement service: 00110 claims (session and WithoutSession forms), his manager 00100 approves.</summary>
public class ReimbursementTests
{
    /// <summary>
    /// Svc is put in front of every service method name, and Db goes into every login block that D
    /// builds.
    /// </summary>
    const string Svc = "Services/Reimbursement.asmx/", Db = "dbeasypay_evnolix";
    const string Emp = "00110", EmpPass = "emp110", Mgr = "00100", MgrPass = "mgr100";
    /// <summary>
    /// ApproveDoc always sends Conveyance as the head, even when the claim was made under Medical.
    /// </summary>
    const string Conveyance = "2", Medical = "3"; // seed heads: Conveyance wants its documents approved
    /// <summary>
    /// These bytes are uploaded as the claim document, and the download test compares them byte for
    /// byte with the fetched file.
    /// </summary>
    static readonly byte[] Pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 bill \u00ff\u0000\u0001");

    /// <summary>A JSON object of name/value pairs; with a login first when user is given (WithoutSession forms).</summary>
    static Dictionary<string, object> D(string? user, params string[] kv)
    {
        var d = new Dictionary<string, object>();
        // The login block is added only when a user is given. Emp gets EmpPass, Mgr gets MgrPass,
        // and any other name gets "wrong", which the login-failure test relies on.
        if (user != null)
        {
            d["DBName"] = Db; d["CompanyCode"] = "evtevo"; d["LoginName"] = user;
            d["LoginPassword"] = user == Emp ? EmpPass : user == Mgr ? MgrPass : "wrong";
        }
        // kv is read as name/value pairs, so it needs an even length or kv[i + 1] throws. A later
        // key overwrites an earlier one, including the login keys.
        for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
        return d;
    }

    /// <summary>
    /// The value is serialised to a JSON string, sent as the one named parameter, and the reply is
    /// parsed. Stage sends the same way but checks only the raw text.
    /// </summary>
    static async Task<JsonElement> Call(Client c, string method, string param, object value) =>
        Client.Json(await c.Get(Svc + method, (param, JsonSerializer.Serialize(value))));

    /// <summary>Staging answers mycallback('successful...'), not JSON.</summary>
    static async Task Stage(Client c, string method, string param, object value) =>
        Assert.Contains("successful", await c.Get(Svc + method, (param, JsonSerializer.Serialize(value))));

    /// <summary>
    /// ClaimedAmount is fixed at 10. When lines are staged, the listed ClaimAmount is their sum
    /// instead; for example 120.5 and 80 list as 200.5, while a claim with nothing staged lists as
    /// 10.
    /// </summary>
    static Dictionary<string, object> ReimData(string? user, string head, string place) => D(user, "Type", "InsertREM", "Mode", "I",
        "SalaryHeadID", head, "ReimYearID", "2", "TDSYearID", "2", "CostCenterID", "1", "ClaimedAmount", "10", "PeriodFrom", "2026-12-01",
        "PeriodTo", "2026-12-05", "PlaceFrom", place, "PlaceTo", "Office", "Details", "visit", "IsDetails", "true", "IsAttachment", "true", "ExpDelIDs", "");

    /// <summary>Stages the expense lines and a document, submits a claim with a unique place; answers its ReimID.</summary>
    static async Task<int> Claim(Client c, string head, params string[] amounts)
    {
        // The same place is written as FLocation on each line and as PlaceFrom on the claim.
        // ByPlace later finds the claim by this place inside ReimDetails.
        string place = "P" + Guid.NewGuid().ToString("N");
        // Each amount stages one expense line, so the amounts "120.5" and "80" stage two lines.
        foreach (string a in amounts)
            await Stage(c, "SaveExpenses", "expInfo", D(null, "ExpenseDate", "2026-12-01", "ExpenseDesc", "Taxi", "FLocation", place, "Amount", a));
        await Stage(c, "SaveDocuments1", "DocData", D(null, "FileArray", Convert.ToBase64String(Pdf), "FileName", "bill.pdf",
            "ActualFileName", "taxi bill.pdf", "FileDesc", "Taxi bill"));
        // The insert reply only reports success, so the ReimID is looked up afterwards by place
        // among the Pending entries of the "my" list.
        Assert.True((await Call(c, "InsertReimbursement", "ReimData", ReimData(null, head, place))).GetProperty("IsSuccess").GetBoolean());
        return ByPlace(await List(c, "my"), "Pending", place).GetProperty("ReimID").GetInt32();
    }

    /// <summary>
    /// Mode "my" lists the caller's own claims, and "approve" lists the claims that come before the
    /// caller as approver. The reply splits the claims into Pending, Approved and Rejected arrays.
    /// </summary>
    static Task<JsonElement> List(Client c, string mode) => Call(c, "GetReimbursementList", "reimInfo", D(null, "Mode", mode));

    /// <summary>
    /// Single makes the test fail unless exactly one claim in that state carries the place.
    /// </summary>
    static JsonElement ByPlace(JsonElement list, string state, string place) =>
        list.GetProperty(state).EnumerateArray().Single(x => x.GetProperty("ReimDetails").GetString()!.Contains(place));

    /// <summary>
    /// SingleOrDefault returns a default JsonElement when the id is absent. Its ValueKind is
    /// Undefined, which the tests use to check that a claim is missing from a state.
    /// </summary>
    static JsonElement Find(JsonElement list, string state, int id) =>
        list.GetProperty(state).EnumerateArray().SingleOrDefault(x => x.GetProperty("ReimID").GetInt32() == id);

    /// <summary>
    /// Given a user, it calls the WithoutSession form with login fields; otherwise it uses the
    /// caller's session. The claim must have exactly one attachment.
    /// </summary>
    static async Task<JsonElement> Attachment(Client c, int id, string? user = null) => (await Call(c, "GetAttachmentList" + (user == null ? "" : "WithoutSession"),
        "atchInfo", D(user, "ID", id.ToString()))).GetProperty("AttachmentList").EnumerateArray().Single();

    static Task<JsonElement> ApproveDoc(Client c, int id, JsonElement doc, string action, string? user = null)
    {
        var data = D(user, "ReimID", id.ToString());
        // The attachment action is nested first under a key equal to the ReimID, then under "0".
        data[id.ToString()] = new Dictionary<string, object> { ["0"] = D(null, "AttachmentPid", doc.GetProperty("AttachmentID").GetInt32().ToString(), "Action", action, "SalaryHeadID", Conveyance) };
        return Call(c, "AttachmentAuthorisation" + (user == null ? "" : "WithoutSession"), "AttachmentData", data);
    }

    /// <summary>
    /// amount defaults to "0", which is what the Reject and Cancel calls send.
    /// </summary>
    static async Task<bool> Authorise(Client c, int id, string head, string action, string amount = "0", string? user = null) =>
        (await Call(c, "ReimAuthorisation" + (user == null ? "" : "WithoutSession"), "ReimAuthData",
            D(user, "ID", id.ToString(), "SalaryHeadID", head, "Action", action, "SanctionedAmount", amount))).GetProperty("IsSuccess").GetBoolean();

    [Fact]
    public async Task SalaryHeads_are_grouped_with_years_cost_centres_and_tds_years()
    {
        var res = await Call(await Client.LoggedIn(Emp, EmpPass), "GetSalaryHeadList", "SalaryHeadInfo", D(null));
        // Exactly one group is named Travel, and it holds exactly one head.
        var travel = res.GetProperty("ReimGroup").EnumerateArray().Single(g => g.GetProperty("ReimGroupName").GetString() == "Travel");
        var conv = travel.GetProperty("SalaryHeadList").EnumerateArray().Single();
        Assert.Equal("Conveyance", conv.GetProperty("SalaryHeadName").GetString());
        Assert.Equal(2, conv.GetProperty("RemYear").GetArrayLength());
        Assert.Equal(2, conv.GetProperty("CostCenterList").GetArrayLength());
        Assert.Equal(2, res.GetProperty("TDSYear").GetArrayLength());
        // A fresh Client with no login gets the same groups when it passes credentials, compared
        // as serialised text.
        var ws = await Call(new Client(), "GetSalaryHeadListWithoutSession", "SalaryHeadInfo", D(Emp));
        Assert.Equal(res.GetProperty("ReimGroup").ToString(), ws.GetProperty("ReimGroup").ToString());
    }

    [Fact]
    public async Task ReimYear_lists_the_years_of_a_head()
    {
        var res = await Call(await Client.LoggedIn(Emp, EmpPass), "GetReimYear", "SalaryHeadInfo", D(null, "SalaryHeadID", Medical));
        Assert.Equal("2026-27", res.GetProperty("ReimYear").EnumerateArray().Single().GetProperty("ReimYearName").GetString());
    }

    [Fact]
    public async Task Submitted_claim_is_pending_with_the_sum_of_its_lines_and_lists_them()
    {
        var c = await Client.LoggedIn(Emp, EmpPass);
        // Two lines give ExpenseCount 2 and a ClaimAmount of 200.5, and the one staged document
        // gives AttachmentCount 1.
        int id = await Claim(c, Medical, "120.5", "80");
        var mine = Find(await List(c, "my"), "Pending", id);
        Assert.Equal(200.5, mine.GetProperty("ClaimAmount").GetDouble());
        Assert.Equal(2, mine.GetProperty("ExpenseCount").GetInt32());
        Assert.Equal(1, mine.GetProperty("AttachmentCount").GetInt32());
        var exp = await Call(c, "GetExpenseList", "expInfo", D(null, "ID", id.ToString()));
        Assert.Equal(new[] { 120.5, 80 }, exp.GetProperty("Expense").EnumerateArray().Select(e => e.GetProperty("Amount").GetDouble()));
        // The manager's "approve" list holds the same pending claim, and its details name the
        // claimant.
        Assert.Contains("by Asha", Find(await List(await Client.LoggedIn(Mgr, MgrPass), "approve"), "Pending", id).GetProperty("ReimDetails").GetString());
    }

    [Fact]
    public async Task DeleteSessionValues_drops_staged_lines_and_documents()
    {
        var c = await Client.LoggedIn(Emp, EmpPass);
        // One line is staged by SaveExpenses and one document by SaveDocuments, which takes
        // separate parameters and whose reply is not checked.
        await Stage(c, "SaveExpenses", "expInfo", D(null, "ExpenseDate", "2026-12-02", "Amount", "999"));
        await c.Get(Svc + "SaveDocuments", ("FileArray", Convert.ToBase64String(Pdf)), ("FileName", "a.pdf"), ("ActualFileName", "a.pdf"), ("FileDesc", "a"));
        // Clearing the session here means the insert below finds nothing staged.
        await c.Get(Svc + "DeleteSessionValues");
        string place = "P" + Guid.NewGuid().ToString("N");
        await Call(c, "InsertReimbursement", "ReimData", ReimData(null, Medical, place));
        var claim = ByPlace(await List(c, "my"), "Pending", place);
        // With nothing staged, the amount falls back to the 10 from ReimData, and the claim has no
        // lines and no documents.
        Assert.Equal(10, claim.GetProperty("ClaimAmount").GetDouble());
        Assert.Equal(0, claim.GetProperty("ExpenseCount").GetInt32() + claim.GetProperty("AttachmentCount").GetInt32());
    }

    [Fact]
    public async Task WithoutSession_forms_submit_and_list_a_claim()
    {
        // This Client never logs in, so every call below must carry Emp's credentials.
        var c = new Client();
        await Stage(c, "SaveExpensesWithoutSession", "expInfo", D(Emp, "ExpenseDate", "2026-12-03", "Amount", "45", "ExpenseDesc", "Bus"));
        string place = "P" + Guid.NewGuid().ToString("N");
        Assert.True((await Call(c, "InsertReimbursementWithoutSession", "ReimData", ReimData(Emp, Medical, place))).GetProperty("IsSuccess").GetBoolean());
        var claim = ByPlace(await Call(c, "GetReimbursementListWithoutSession", "reimInfo", D(Emp, "Mode", "my")), "Pending", place);
        Assert.Equal(45, claim.GetProperty("ClaimAmount").GetDouble());
        var lines = await Call(c, "GetExpenseListWithoutSession", "expInfo", D(Emp, "ID", claim.GetProperty("ReimID").GetInt32().ToString()));
        Assert.Equal("Bus", lines.GetProperty("Expense").EnumerateArray().Single().GetProperty("ExpTitle").GetString());
    }

    [Fact]
    public async Task WithoutSession_expense_list_keeps_the_fraction_of_an_amount()
    {
        var c = await Client.LoggedIn(Emp, EmpPass);
        int id = await Claim(c, Medical, "45.75");
        // A separate Client with no login reads the lines of a claim made in a session, and 45.75
        // must come back unrounded.
        var lines = await Call(new Client(), "GetExpenseListWithoutSession", "expInfo", D(Emp, "ID", id.ToString()));
        Assert.Equal(45.75, lines.GetProperty("Expense").EnumerateArray().Single().GetProperty("Amount").GetDouble());
    }

    [Fact]
    public async Task WithoutSession_with_a_wrong_password_answers_the_login_failure()
    {
        // "nobody" gets the password "wrong" from D, so the login inside the call fails.
        var res = await Call(new Client(), "InsertReimbursementWithoutSession", "ReimData", ReimData("nobody", Medical, "nowhere"));
        Assert.False(res.GetProperty("IsSuccess").GetBoolean());
        var list = await Call(new Client(), "GetReimbursementListWithoutSession", "reimInfo", D("nobody", "Mode", "my"));
        // After a failed login the list answers an empty Pending array rather than an error.
        Assert.Equal(0, list.GetProperty("Pending").GetArrayLength());
    }

    [Fact]
    public async Task Manager_approves_the_document_then_accepts_the_claim_and_it_downloads_intact()
    {
        var emp = await Client.LoggedIn(Emp, EmpPass);
        int id = await Claim(emp, Conveyance, "300");
        var mgr = await Client.LoggedIn(Mgr, MgrPass);
        // The claim is accepted before its document was approved, so a Conveyance claim is refused
        // here.
        var refused = await Call(mgr, "ReimAuthorisation", "ReimAuthData", D(null, "ID", id.ToString(), "SalaryHeadID", Conveyance, "Action", "Accept", "SanctionedAmount", "250"));
        Assert.False(refused.GetProperty("IsSuccess").GetBoolean());
        Assert.Contains("approve the attachments", refused.GetProperty("Message").GetString());

        var doc = await Attachment(mgr, id);
        Assert.True((await ApproveDoc(mgr, id, doc, "Accept")).GetProperty("IsSuccess").GetBoolean());
        var att = await Attachment(mgr, id);
        Assert.True(att.GetProperty("Approved").GetBoolean());
        Assert.Equal("Accepted", att.GetProperty("Status").GetString());

        // 301 is more than the 300 claimed and is refused; 250 is then accepted and listed as the
        // sanctioned amount.
        Assert.False(await Authorise(mgr, id, Conveyance, "Accept", "301")); // more than claimed
        Assert.True(await Authorise(mgr, id, Conveyance, "Accept", "250"));
        Assert.Equal(250, Find(await List(emp, "my"), "Approved", id).GetProperty("SanctionedAmount").GetDouble());
        Assert.Equal(JsonValueKind.Object, Find(await List(mgr, "approve"), "Approved", id).ValueKind);

        // The download answers a path under view/temp, which a raw GET then fetches. The bytes
        // must equal Pdf.
        var dl = await Call(mgr, "DownloadReimAttachedDocument", "docInfo", D(null, "FileID", doc.GetProperty("AttachmentID").GetInt32().ToString()));
        Assert.True(dl.GetProperty("Success").GetBoolean(), dl.ToString());
        var res = await mgr.Send(new HttpRequestMessage(HttpMethod.Get, "view/temp/" + dl.GetProperty("DownloadPath").GetString()));
        Assert.Equal(Pdf, await res.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task Rejected_claim_and_rejected_document_show_as_rejected()
    {
        var emp = await Client.LoggedIn(Emp, EmpPass);
        int id = await Claim(emp, Conveyance, "70");
        var mgr = await Client.LoggedIn(Mgr, MgrPass);
        // The document is rejected first, yet the rejection of the claim that follows still
        // succeeds.
        Assert.True((await ApproveDoc(mgr, id, await Attachment(mgr, id), "Reject")).GetProperty("IsSuccess").GetBoolean());
        Assert.Equal("Rejected", (await Attachment(emp, id)).GetProperty("Status").GetString());
        Assert.True(await Authorise(mgr, id, Conveyance, "Reject"));
        Assert.Equal(JsonValueKind.Object, Find(await List(emp, "my"), "Rejected", id).ValueKind);
        Assert.Equal(JsonValueKind.Object, Find(await List(mgr, "approve"), "Rejected", id).ValueKind);
        // Once the claim is rejected it leaves the manager's pending queue, so both Accept and a
        // second Reject fail, and the reply carries the quoted message.
        Assert.False(await Authorise(mgr, id, Conveyance, "Accept", "70")); // no longer pending with him
        var again = await Call(mgr, "ReimAuthorisation", "ReimAuthData", D(null, "ID", id.ToString(), "SalaryHeadID", Conveyance, "Action", "Reject"));
        Assert.Equal("Reimbursement application is not pending with you.", again.GetProperty("Message").GetString());
    }

    [Fact]
    public async Task WithoutSession_forms_approve_and_accept_and_the_claimant_cancels_another()
    {
        var emp = await Client.LoggedIn(Emp, EmpPass);
        int id = await Claim(emp, Conveyance, "60");
        var c = new Client();
        // A single unlogged Client acts as the manager by passing Mgr's credentials on each call.
        Assert.True((await ApproveDoc(c, id, await Attachment(c, id, Mgr), "Accept", Mgr)).GetProperty("IsSuccess").GetBoolean());
        Assert.True(await Authorise(c, id, Conveyance, "Accept", "60", Mgr));
        Assert.Equal(60, Find(await List(emp, "my"), "Approved", id).GetProperty("SanctionedAmount").GetDouble());

        int other = await Claim(emp, Medical, "15");
        // The claimant cancels through the WithoutSession form with Emp's credentials.
        Assert.True(await Authorise(c, other, Medical, "Cancel", "0", Emp));
        var mine = await List(emp, "my");
        // A cancelled claim appears in none of the three states of the claimant's list.
        Assert.All(new[] { "Pending", "Approved", "Rejected" }, st => Assert.Equal(JsonValueKind.Undefined, Find(mine, st, other).ValueKind));
        // The claim is no longer pending, so cancelling it again fails.
        Assert.False(await Authorise(emp, other, Medical, "Cancel")); // only a pending claim
    }

    [Fact]
    public async Task Another_employee_does_not_get_the_claim_document()
    {
        var emp = await Client.LoggedIn(Emp, EmpPass);
        var doc = await Attachment(emp, await Claim(emp, Medical, "25"));
        var file = D(null, "FileID", doc.GetProperty("AttachmentID").GetInt32().ToString());
        // 00120 is a different employee from the claimant, who is refused the file, while the
        // claimant downloads it.
        var dl = await Call(await Client.LoggedIn("00120", "emp120"), "DownloadReimAttachedDocument", "docInfo", file);
        Assert.Equal("File not found.", dl.GetProperty("Error").GetString());
        Assert.True((await Call(emp, "DownloadReimAttachedDocument", "docInfo", file)).GetProperty("Success").GetBoolean());
    }

    [Fact]
    public async Task Another_employee_cannot_cancel_the_claim()
    {
        var emp = await Client.LoggedIn(Emp, EmpPass);
        int id = await Claim(emp, Medical, "35");
        // The refused cancel leaves the claim pending, so the owner can still cancel it.
        Assert.False(await Authorise(await Client.LoggedIn("00120", "emp120"), id, Medical, "Cancel"));
        Assert.Equal(JsonValueKind.Object, Find(await List(emp, "my"), "Pending", id).ValueKind);
        Assert.True(await Authorise(emp, id, Medical, "Cancel"));
    }

    [Fact]
    public async Task Day_first_expense_date_is_listed_as_that_day()
    {
        var c = await Client.LoggedIn(Emp, EmpPass);
        string place = "P" + Guid.NewGuid().ToString("N");
        // The date is given day first, so 05-11-2026 must list as 5 November and not as 11 May.
        await Stage(c, "SaveExpenses", "expInfo", D(null, "ExpenseDate", "05-11-2026", "ExpenseDesc", "Taxi", "FLocation", place, "Amount", "30"));
        Assert.True((await Call(c, "InsertReimbursement", "ReimData", ReimData(null, Medical, place))).GetProperty("IsSuccess").GetBoolean());
        int id = ByPlace(await List(c, "my"), "Pending", place).GetProperty("ReimID").GetInt32();
        var exp = await Call(c, "GetExpenseList", "expInfo", D(null, "ID", id.ToString()));
        Assert.Equal("05 Nov 2026", exp.GetProperty("Expense").EnumerateArray().Single().GetProperty("ExpDate").GetString());
    }

    [Fact]
    public async Task Unknown_document_answers_not_found()
    {
        // A Client with no login asks for an id no claim uses, and gets Success false with the
        // not-found error.
        var dl = await Call(new Client(), "DownloadReimAttachedDocument", "docInfo", D(null, "FileID", "987654"));
        Assert.False(dl.GetProperty("Success").GetBoolean());
        Assert.Equal("File not found.", dl.GetProperty("Error").GetString());
    }
}
