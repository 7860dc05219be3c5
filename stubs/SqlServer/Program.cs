// SQL Server stand-in for the EasyPay back end: a TDS 7.4 server over PostgreSQL; not SQL Server.
//   SqlServer <port> "<npgsql connection string>"            serve TDS on 127.0.0.1:<port>
//   SqlServer --load "<npgsql connection string>" <file.sql>   run a script, batches split on GO lines
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SqlServerStandIn;

if (args.Length == 3 && args[0] == "--load") return Load(args[1], args[2]);
if (args.Length != 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServer <port> \"<npgsql connection string>\"\n       SqlServer --load \"<npgsql connection string>\" <file.sql>");
    return 2;
}
var listener = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    new Thread(() => new TdsConnection(client.GetStream(), args[1]).Run()) { IsBackground = true }.Start();
}

static int Load(string pgConnectionString, string file)
{
    var batches = Regex.Split(File.ReadAllText(file), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    int errors = 0;
    Session session;
    try { session = new Session(pgConnectionString, "master"); }
    catch (Exception e) { Console.Error.WriteLine(e.Message); return 1; }
    using var _ = session;
    foreach (var batch in batches)
    {
        if (string.IsNullOrWhiteSpace(batch)) continue;
        try { session.ExecuteBatch(batch); }
        catch (Exception e)
        {
            errors++;
            var first = batch.Split('\n').Select(l => l.Trim()).First(l => l.Length > 0);
            Console.Error.WriteLine($"{file}: error in batch \"{first}\": {e.Message}");
        }
    }
    return errors == 0 ? 0 : 1;
}
