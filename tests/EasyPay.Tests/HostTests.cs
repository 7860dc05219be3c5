/*
 * Smoke tests, run through a Client with no session: each listed ASMX service must answer its
 * HelloWorld method, and two pages must return HTTP 200.
 */
using Xunit;
namespace EasyPay.Tests;

public class HostTests
{
    [Theory]
    [InlineData("Login")]
    [InlineData("EmployeeProfile")]
    [InlineData("Loan")]
    [InlineData("LeaveRequest")]
    [InlineData("Reimbursement")]
    [InlineData("Attendance")]
    public async Task HelloWorld_answers_on_each_service(string service)
    {
        // Only the text is checked, so the test passes whatever wrapper surrounds the greeting.
        string body = await new Client().Get("Services/" + service + ".asmx/HelloWorld");
        Assert.Contains("Hello World", body);
    }

    [Theory]
    [InlineData("Default.aspx")]
    [InlineData("WF_LA.aspx")]
    public async Task Pages_answer(string page)
    {
        var res = await new Client().Send(new HttpRequestMessage(HttpMethod.Get, page));
        Assert.Equal(System.Net.HttpStatusCode.OK, res.StatusCode);
    }
}
