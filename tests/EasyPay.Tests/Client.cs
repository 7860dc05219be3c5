using System.Net;
using System.Text.Json;

namespace EasyPay.Tests;

/// <summary>
/// Talks to the running application as the phone app does: HTTP GET with one JSON string per parameter,
/// answers in JSON or JSONP, and a cookie container that keeps the session.
/// </summary>
public sealed class Client
{
    public static readonly string BaseUrl = Environment.GetEnvironmentVariable("EASYPAY_URL") ?? "http://127.0.0.1:8080/";
    readonly HttpClient http;

    public Client()
    {
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl) };
    }

    /// <summary>GET path?name=value&amp;... (values URL-encoded); answers the body.</summary>
    public async Task<string> Get(string path, params (string name, string value)[] args)
    {
        string q = string.Join("&", args.Select(a => a.name + "=" + Uri.EscapeDataString(a.value)));
        var res = await http.GetAsync(path + (q == "" ? "" : "?" + q));
        return await res.Content.ReadAsStringAsync();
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
        int open = body.IndexOf('(');
        if (open > 0 && body.EndsWith(")") && !body.StartsWith("{") && !body.StartsWith("["))
            body = body.Substring(open + 1, body.Length - open - 2);
        return JsonDocument.Parse(body).RootElement;
    }
}
