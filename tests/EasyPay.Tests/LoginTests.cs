/*
 * Drives the login service endpoints over HTTP against the seed data. These are the session-free
 * mobile logins, which take every credential in one JSON argument, the session logins whose cookie
 * later calls rely on, password recovery and change, and the registration and start-up lookups of
 * the company's database. Most tests build the request JSON, call one endpoint and check IsSuccess
 * with the exact message or the fields returned. The two password-change tests alter the stored
 * password of 00130 and restore it before they end, so each relies on the other finishing cleanly.
 */
using Xunit;
using System.Text.Json;

namespace EasyPay.Tests;

/// <summary>Login.asmx: mobile and session logins, image, forgot and change password, logout (seed logins in db/easypay.sql).</summary>
public class LoginTests
{
    /// <summary>
    /// Database name sent in every login payload; the RegisterMe and StartUp tests expect this same
    /// name back in their answers.
    /// </summary>
    const string Db = "dbeasypay_evnolix";

    /// <summary>
    /// Builds the loginInfo JSON for the mobile logins. The apk defaults to 31, and the device and
    /// token ids are derived from the user so each login differs; for example, user 00110 gives
    /// deviceid test-device-00110.
    /// </summary>
    static string LoginInfo(string user, string pswd, string company = "evtevo", string apk = "31", bool encrypt = false) =>
        JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["companycode"] = company, ["loginuserid"] = user, ["pswd"] = pswd, ["dbname"] = Db,
            ["file_version_install"] = "1", ["file_version_update"] = "1", ["imgdate"] = "", ["deviceid"] = "test-device-" + user,
            ["apkversion"] = apk, ["registrationtokenid"] = "token-" + user, ["isPassEncrypt"] = encrypt ? "true" : "false"
        });

    /// <summary>
    /// Spells a password as its character codes joined by dots, the form sent when isPassEncrypt is
    /// true or to EmployeeLoginEncrypt; for example, emp110 becomes 101.109.112.49.49.48.
    /// </summary>
    static string Codes(string s) => string.Join(".", s.Select(c => ((int)c).ToString()));

    [Fact]
    public async Task LoginWithoutSession_answers_employee_menus_flags_and_image()
    {
        // The password goes as character codes with encrypt set, so this login also covers the
        // service's decoding of the password.
        var r = Client.Json(await new Client().Get("Services/Login.asmx/LoginWithoutSession", ("loginInfo", LoginInfo("00110", Codes("emp110"), encrypt: true))));
        Assert.True(r.GetProperty("IsSuccess").GetBoolean(), r.ToString());
        Assert.Equal("Mrs. Asha Nair", r.GetProperty("EmployeeName").GetString());
        Assert.Equal("Evnolix Technologies", r.GetProperty("CompanyName").GetString());
        Assert.Equal("Female", r.GetProperty("Gender").GetString());
        Assert.True(r.GetProperty("EnableLocationService").GetBoolean());
        // 00110 has a stored image, so EmpImg is a non-empty array; the iOS test below expects an
        // empty one for 00120.
        Assert.True(r.GetProperty("EmpImg").GetArrayLength() > 0);
        var groups = r.GetProperty("GroupMenus").EnumerateArray().ToList();
        // This app version gets its menus nested under group menus; Single fails if the LEAVE
        // group appears zero times or more than once.
        var leave = groups.Single(g => g.GetProperty("MenuCode").GetString() == "LEAVE");
        Assert.Contains(leave.GetProperty("Menus").EnumerateArray(), m => m.GetProperty("MenuCode").GetString() == "APPLEAVE");
        // NEWS is deactivated by the company, SURVEY not taken: their menus are left out
        Assert.DoesNotContain(groups.SelectMany(g => g.GetProperty("Menus").EnumerateArray()), m => m.GetProperty("MenuCode").GetString() is "NEWS" or "SURVEY");
    }

    [Fact]
    public async Task LoginWithoutSession_old_app_gets_the_flat_menus_of_the_company()
    {
        // An apk version of 2.9 instead of the default 31 is expected to get a flat Menus list
        // rather than GroupMenus, in the fixed order checked below.
        var r = Client.Json(await new Client().Get("Services/Login.asmx/LoginWithoutSession", ("loginInfo", LoginInfo("00120", "emp120", apk: "2.9"))));
        Assert.True(r.GetProperty("IsSuccess").GetBoolean(), r.ToString());
        var codes = r.GetProperty("Menus").EnumerateArray().Select(m => m.GetProperty("MenuCode").GetString()).ToList();
        Assert.Equal(new[] { "DASHBOARD", "USER", "MARKATT", "APPLEAVE" }, codes);
    }

    [Fact]
    public async Task LoginWithoutSession_iOS_answers_the_other_employee()
    {
        var r = Client.Json(await new Client().Get("Services/Login.asmx/LoginWithoutSession_iOS", ("loginInfo", LoginInfo("00120", "emp120"))));
        Assert.True(r.GetProperty("IsSuccess").GetBoolean(), r.ToString());
        Assert.Equal("Mr. Vikram S Patil", r.GetProperty("EmployeeName").GetString());
        Assert.Equal(0, r.GetProperty("EmpImg").GetArrayLength());
    }

    /// <summary>
    /// Each row breaks one part of the login: a wrong password, an unknown user, or an unknown
    /// company code, which the mobile login reports as an inactive app service.
    /// </summary>
    [Theory]
    [InlineData("evtevo", "00110", "wrong", "Invalid Password.")]
    [InlineData("evtevo", "99999", "emp110", "Invalid User Name.")]
    [InlineData("nosuchco", "00110", "emp110", "Your mobile app service is not activated, Please contact to your Administrator.")]
    public async Task LoginWithoutSession_refuses_a_bad_login(string company, string user, string pswd, string msg)
    {
        var r = Client.Json(await new Client().Get("Services/Login.asmx/LoginWithoutSession", ("loginInfo", LoginInfo(user, pswd, company))));
        Assert.False(r.GetProperty("IsSuccess").GetBoolean());
        Assert.Equal(msg, r.GetProperty("Msg").GetString());
    }

    /// <summary>
    /// The session login words the unknown company as an invalid code, unlike the mobile login
    /// above.
    /// </summary>
    [Theory]
    [InlineData("evtevo", "00110", "wrong", "Invalid Password.")]
    [InlineData("nosuchco", "00110", "emp110", "Invalid Company Code.")]
    public async Task EmployeeLogin_refuses_a_bad_login(string company, string user, string pswd, string msg)
    {
        var r = await new Client().EmployeeLogin(user, pswd, company);
        Assert.False(r.GetProperty("IsSuccess").GetBoolean());
        Assert.Equal(msg, r.GetProperty("Msg").GetString());
    }

    [Fact]
    public async Task EmployeeLogin_keeps_the_session_until_ClearSesion()
    {
        // The same client, and so the same session cookie, serves every call here; a new Client
        // would start without a session.
        var c = new Client();
        var r = await c.EmployeeLogin("00110", "emp110");
        Assert.True(r.GetProperty("IsSuccess").GetBoolean(), r.ToString());
        Assert.True(r.GetProperty("UserID").GetInt32() > 0);

        var img = Client.Json(await c.Get("Services/Login.asmx/GetEmployeeImage"));
        Assert.Equal(JsonValueKind.Array, img.GetProperty("Img").ValueKind);

        // After ClearSesion the image call finds no employee in the session and answers Img as
        // null instead of an array.
        await c.Get("Services/Login.asmx/ClearSesion");
        img = Client.Json(await c.Get("Services/Login.asmx/GetEmployeeImage"));
        Assert.Equal(JsonValueKind.Null, img.GetProperty("Img").ValueKind);
    }

    [Fact]
    public async Task EmployeeLoginEncrypt_decodes_the_password()
    {
        var c = new Client();
        // Here the payload is an anonymous object with only four fields and the argument is named
        // login_info; 00120 is expected to be employee 3.
        string info = JsonSerializer.Serialize(new { companycode = "evtevo", loginuserid = "00120", pswd = Codes("emp120"), dbname = Db });
        var r = Client.Json(await c.Get("Services/Login.asmx/EmployeeLoginEncrypt", ("login_info", info)));
        Assert.True(r.GetProperty("IsSuccess").GetBoolean(), r.ToString());
        Assert.Equal(3, r.GetProperty("EmployeeID").GetInt32());
    }

    /// <summary>
    /// Covers a user with an email address, one without, and an unknown user; only the first counts
    /// as success.
    /// </summary>
    [Theory]
    [InlineData("00110", true, "Your login details have been sent to your registered email address.")]
    [InlineData("00130", false, "No email address is registered for this user, please contact your administrator.")]
    [InlineData("99999", false, "Invalid User Name.")]
    public async Task ForgotPassword_mails_the_login_details(string user, bool ok, string msg)
    {
        var r = Client.Json(await new Client().Get("Services/Login.asmx/ForgotPassword", ("companycode", "evtevo"), ("loginuserid", user), ("dbname", Db)));
        Assert.Equal(ok, r.GetProperty("IsSuccess").GetBoolean());
        Assert.Equal(msg, r.GetProperty("Msg").GetString());
    }

    // 00130 is kept for these two (one class: they run one after the other)
    [Fact]
    public async Task ChangePassword_checks_the_old_password_and_stores_the_new_one()
    {
        var c = new Client();
        Assert.True((await c.EmployeeLogin("00130", "emp130")).GetProperty("IsSuccess").GetBoolean());
        // Local helper that reuses the logged-in client c, since ChangePassword takes the employee
        // from the session and is sent only the old and new passwords.
        async Task<JsonElement> Change(string o, string n) => Client.Json(await c.Get("Services/Login.asmx/ChangePassword",
            ("ChangePwdInfo", JsonSerializer.Serialize(new { oldpswd = o, newpsd = n }))));

        var r = await Change("wrong", "new130");
        Assert.False(r.GetProperty("IsSuccess").GetBoolean());
        Assert.Equal("Old password is incorrect.", r.GetProperty("Msg").GetString());

        // The new password is proven with a fresh client, then changed back to emp130 so the seed
        // password holds for the iOS test and for later runs.
        Assert.True((await Change("emp130", "new130")).GetProperty("IsSuccess").GetBoolean());
        Assert.True((await new Client().EmployeeLogin("00130", "new130")).GetProperty("IsSuccess").GetBoolean());
        Assert.True((await Change("new130", "emp130")).GetProperty("IsSuccess").GetBoolean());
    }

    [Fact]
    public async Task ChangePassword_iOS_logs_in_and_changes()
    {
        // Every call uses a new client, because the iOS variant logs in from LoginName and
        // LoginPassword in the payload; @new yields a JSON property named new.
        async Task<JsonElement> Change(string login, string o, string n) => Client.Json(await new Client().Get("Services/Login.asmx/ChangePassword_iOS",
            ("ChangePwdInfo", JsonSerializer.Serialize(new { DBName = Db, CompanyCode = "evtevo", LoginName = "00130", LoginPassword = login, old = o, @new = n }))));

        var r = await Change("emp130", "wrong", "ios130");
        Assert.False(r.GetProperty("IsSuccess").GetBoolean());
        Assert.Equal("Old password is incorrect.", r.GetProperty("Msg").GetString());

        // LoginPassword must be the current password, so the call that restores emp130 logs in
        // with ios130.
        Assert.True((await Change("emp130", "emp130", "ios130")).GetProperty("IsSuccess").GetBoolean());
        Assert.True((await Change("ios130", "ios130", "emp130")).GetProperty("IsSuccess").GetBoolean());
    }
}

/// <summary>Login.asmx RegisterMe and StartUp (single-database settings).</summary>
public class RegistrationTests
{
    /// <summary>
    /// Both values of Next succeed for a valid company code; only the unknown company fails, and
    /// its answer is not checked for a database list.
    /// </summary>
    [Theory]
    [InlineData("true", "evtevo", true, "Successful")]
    [InlineData("true", "nosuchco", false, "Invalid Company Code.")]
    [InlineData("false", "evtevo", true, "Successful")]
    public async Task RegisterMe_checks_the_company_code(string next, string code, bool ok, string msg)
    {
        string reg = JsonSerializer.Serialize(new { Next = next, CompanyCode = code, DB = "dbeasypay_evnolix" });
        var r = Client.Json(await new Client().Get("Services/Login.asmx/RegisterMe", ("regData", reg)));
        Assert.Equal(ok, r.GetProperty("IsSuccess").GetBoolean());
        Assert.Equal(msg, r.GetProperty("Mesg").GetString());
        if (ok)
            Assert.Contains(r.GetProperty("dbList").EnumerateArray(), d => d.GetProperty("DB").GetString() == "dbeasypay_evnolix");
    }

    [Theory]
    [InlineData("evtevo", true, "Registration successful.")]
    [InlineData("nosuchco", false, "Invalid Company Code")]
    public async Task StartUp_checks_the_company_code(string code, bool ok, string msg)
    {
        // On failure StartUp's message has no closing period, unlike the Login.asmx messages
        // above.
        string reg = JsonSerializer.Serialize(new { SoftKey = "", DBName = "", CompanyCode = code });
        var r = Client.Json(await new Client().Get("Services/Login.asmx/StartUp", ("regData", reg)));
        Assert.Equal(ok, r.GetProperty("IsSuccess").GetBoolean());
        Assert.Equal(msg, r.GetProperty("ResultMsg").GetString());
        if (ok)
            Assert.Equal("dbeasypay_evnolix", r.GetProperty("DB").GetString());
    }

    [Fact]
    public async Task StartUp_without_a_code_takes_the_only_company()
    {
        // An empty company code is expected to resolve to the single company of the seed, whose
        // code comes back in CompanyCode.
        string reg = JsonSerializer.Serialize(new { SoftKey = "", DBName = "", CompanyCode = "" });
        var r = Client.Json(await new Client().Get("Services/Login.asmx/StartUp", ("regData", reg)));
        Assert.True(r.GetProperty("IsSuccess").GetBoolean(), r.ToString());
        Assert.Equal("evtevo", r.GetProperty("CompanyCode").GetString());
    }
}
