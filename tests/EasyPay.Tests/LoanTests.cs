/*
 * Checks, for each seeded login, that the session employee's own loans come back in release order,
 * each flattened to one colon-joined string of account, amount, recovered principal, outstanding
 * sum and rate.
 */
using Xunit;
namespace EasyPay.Tests;

public class LoanTests
{
    [Theory]
    // account:amount:principal recovered:outstanding:interest rate, in the order of release
    [InlineData("00110", "emp110", "HL-00110-01:120000:20000:100000:7.5", "VL-00110-02:50000:5000:45000:9.25")]
    [InlineData("00120", "emp120")]
    public async Task GetLoanDetails_answers_own_loans_with_outstanding_and_rate(string user, string pwd, params string[] expected)
    {
        var c = await Client.LoggedIn(user, pwd);
        var list = Client.Json(await c.Get("Services/Loan.asmx/GetLoanDetails"));
        // The answer is an array whose first element holds LoanDetails. For 00120 that list is
        // empty, so the params array of expected strings is empty too.
        var loans = list[0].GetProperty("LoanDetails").EnumerateArray().Select(l =>
        {
            var b = l.GetProperty("LoanBifergation");
            return string.Join(":", l.GetProperty("LoanAccountNumber").GetString(), l.GetProperty("LoanAmount").GetDecimal().ToString("0.##"),
                b.GetProperty("Principal").GetDecimal().ToString("0.##"), b.GetProperty("OutStanding").GetDecimal().ToString("0.##"),
                l.GetProperty("InterestRate").GetDouble().ToString(System.Globalization.CultureInfo.InvariantCulture));
        });
        Assert.Equal(expected, loans);
    }
}
