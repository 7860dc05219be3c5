using System.Net;
using System.Text.Json;
using Xunit;

namespace EasyPay.Tests;

/// <summary>
/// Talks to the running application as the phone app does: HTTP GET with one JSON string per parameter,
/// answers in JSON or JSONP, and a cookie container that keeps the session.
/// </summary>
public sealed class Client
{
    /// <summary>
    /// Must end with a slash: relative request paths resolve against BaseAddress, and without one
    /// the last segment of the base path would be replaced.
    /// </summary>
    public static readonly string BaseUrl = Environment.GetEnvironmentVariable("EASYPAY_URL") ?? "http://127.0.0.1:8080/";
    readonly HttpClient http;

    public Client()
    {
        // Each client has its own cookie container and so its own session; a test acting as two
        // users needs two clients.
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl) };
    }

    /// <summary>GET path?name=value&amp;... (values URL-encoded); answers the body.</summary>
    public async Task<string> Get(string path, params (string name, string value)[] args)
    {
        // With no arguments q is empty and no question mark is added.
        string q = string.Join("&", args.Select(a => a.name + "=" + Uri.EscapeDataString(a.value)));
        var res = await http.GetAsync(path + (q == "" ? "" : "?" + q));
        return await res.Content.ReadAsStringAsync();
    }

    /// <summary>Login.asmx/EmployeeLogin in this client's session; answers the JSON.</summary>
    public async Task<JsonElement> EmployeeLogin(string user, string pswd, string company = "evtevo") =>
        Json(await Get("Services/Login.asmx/EmployeeLogin", ("companycode", company), ("loginuserid", user), ("pswd", pswd), ("dbname", "dbeasypay_evnolix")));

    /// <summary>A new client whose session is logged in as the seed employee (the login asserted).</summary>
    public static async Task<Client> LoggedIn(string user, string pswd)
    {
        var c = new Client();
        var res = await c.EmployeeLogin(user, pswd);
        Assert.True(res.GetProperty("IsSuccess").GetBoolean(), res.ToString());
        return c;
    }

    public async Task<HttpResponseMessage> Send(HttpRequestMessage req) => await http.SendAsync(req);

    /// <summary>POST a JSON body (read by AllStuff.GetParams); answers the body.</summary>
    public async Task<string> PostJson(string path, object body)
    {
        var res = await http.PostAsync(path, new StringContent(JsonSerializer.Serialize(body), System.Text.Encoding.UTF8, "application/json"));
        return await res.Content.ReadAsStringAsync();
    }

    /// <summary>The JSON of an answer, with a JSONP wrapper such as mycallback(...) taken off.</summary>
    public static JsonElement Json(string body)
    {
        body = body.Trim();
        // A name before the parenthesis marks a JSONP wrapper; a body starting with { or [ is
        // plain JSON and is left whole.
        int open = body.IndexOf('(');
        if (open > 0 && body.EndsWith(")") && !body.StartsWith("{") && !body.StartsWith("["))
            body = body.Substring(open + 1, body.Length - open - 2);
        return JsonDocument.Parse(body).RootElement;
    }
}
