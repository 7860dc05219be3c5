// SQL Server stand-in: the TDS 7.4 front. One TdsConnection per client socket; it answers PRELOGIN
// (no TLS), LOGIN7, SQL batches and transaction-manager requests, and hands the SQL to a Session.
using System.Net.Sockets;
using System.Numerics;
using System.Text;
namespace SqlServerStandIn;

public sealed class TdsConnection
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static long nextTran = 0x1000;
    readonly Stream net;
    readonly string pgConnectionString;
    Session session;
    string loginDb = "master";
    int packetSize = 4096;
    byte packetId;
    long tranId; // descriptor of the open transaction, 0 if none

    public TdsConnection(Stream net, string pgConnectionString) { this.net = net; this.pgConnectionString = pgConnectionString; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, reset, data) = ReadMessage();
                if (data == null) return;
                if (reset && session != null)
                {
                    if (tranId != 0) { try { session.Rollback(); } catch { } tranId = 0; }
                    session.ResetOptions();
                    if (session.Database != loginDb) try { session.ExecuteBatch("USE [" + loginDb + "]"); } catch { }
                }
                var tokens = new TokenWriter();
                switch (type)
                {
                    case 0x12: Send(PreloginResponse()); continue;
                    case 0x10: if (Login(data, tokens)) continue; Send(tokens.ToArray()); return;
                    case 0x01: Batch(Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), tokens); break;
                    case 0x0E: Transaction(data, tokens); break;
                    case 0x06: tokens.Done(0x20, 0, 0); break;
                    // Every other message type is refused with error 50000, including the RPC
                    // requests that clients send for parameterized commands and stored procedure
                    // calls, which SQL Server would execute.
                    default: tokens.Error(50000, "TDS packet type 0x" + type.ToString("X2") + " is not supported"); tokens.Done(0x02, 0, 0); break;
                }
                Send(tokens.ToArray());
            }
        }
        catch (Exception e) when (e is not IOException && e is not SocketException) { Console.Error.WriteLine("connection dropped: " + e.Message); }
        catch (Exception) { }
        finally { session?.Dispose(); net.Dispose(); }
    }

    // ---- packets ----

    (byte type, bool reset, byte[] data) ReadMessage()
    {
        var body = new MemoryStream();
        var head = new byte[8];
        byte type = 0; bool reset = false, first = true;
        while (true)
        {
            try { net.ReadExactly(head); } catch (EndOfStreamException) { return (0, false, null); }
            int len = head[2] << 8 | head[3];
            var part = new byte[len - 8];
            net.ReadExactly(part);
            body.Write(part);
            if (first) { type = head[0]; reset = (head[1] & 0x18) != 0; first = false; }
            if ((head[1] & 0x01) != 0) return (type, reset, body.ToArray());
        }
    }

    void Send(byte[] data)
    {
        int max = packetSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var p = new byte[n + 8];
            p[0] = 0x04; // tabular result
            p[1] = (byte)(off + n == data.Length ? 0x01 : 0x00);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
            p[6] = ++packetId;
            Buffer.BlockCopy(data, off, p, 8, n);
            net.Write(p);
            off += n;
        } while (off < data.Length);
        net.Flush();
    }

    static int SkipHeaders(byte[] data) => data.Length >= 4 ? BitConverter.ToInt32(data, 0) : 0; // ALL_HEADERS (TDS 7.2+)

    /// <summary>
    /// Encryption is answered as not supported, so a client that requires TLS cannot connect here,
    /// unlike SQL Server, which negotiates TLS during PRELOGIN.
    /// </summary>
    static byte[] PreloginResponse()
    {
        // options: VERSION(6), ENCRYPTION(1)=NOT_SUP, INSTOPT(1)=0, THREADID(0), MARS(1)=0
        var opts = new (byte token, byte[] data)[] {
            (0, new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
        var m = new MemoryStream();
        int off = opts.Length * 5 + 1;
        foreach (var (t, d) in opts) { m.WriteByte(t); m.WriteByte((byte)(off >> 8)); m.WriteByte((byte)off); m.WriteByte(0); m.WriteByte((byte)d.Length); off += d.Length; }
        m.WriteByte(0xFF);
        foreach (var (_, d) in opts) m.Write(d);
        return m.ToArray();
    }

    // ---- requests ----

    bool Login(byte[] data, TokenWriter tokens)
    {
        // Only the database name is read from the LOGIN7 record; the user name and password are
        // never checked, so any credentials are accepted, where SQL Server authenticates them.
        string Str(int offset) => Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, offset), BitConverter.ToUInt16(data, offset + 2) * 2);
        int size = BitConverter.ToInt32(data, 8);
        string db = Str(68);
        if (db.Length > 0) loginDb = db.ToLowerInvariant();
        try { session = new Session(pgConnectionString, loginDb); }
        catch (Exception e)
        {
            tokens.Error(e is SqlServerException s ? s.Number : 4060, e.Message, 1, 14); tokens.Done(0x02, 0, 0);
            return false;
        }
        loginDb = session.Database ?? loginDb;
        string newSize = (size >= 512 && size <= 32767 ? size : 4096).ToString();
        tokens.EnvChange(1, loginDb, "master");
        // LOGINACK: interface 1, TDS version (big-endian), program name, program version 12.0.2000
        var ack = new TokenWriter();
        ack.Writer.Write((byte)1);
        ack.Writer.Write(new byte[] { 0x74, 0, 0, 4 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Writer.Write(new byte[] { 12, 0, 0x07, 0xD0 });
        var a = ack.ToArray();
        tokens.Writer.Write((byte)0xAD); tokens.Writer.Write((ushort)a.Length); tokens.Writer.Write(a);
        tokens.EnvChange(4, newSize, packetSize.ToString());
        tokens.Done(0, 0, 0);
        Send(tokens.ToArray());
        packetSize = int.Parse(newSize);
        return true;
    }

    void Batch(string sql, TokenWriter tokens)
    {
        if (session == null) { tokens.Error(50000, "Not logged in"); tokens.Done(0x02, 0, 0); return; }
        try
        {
            var results = session.ExecuteBatch(sql);
            foreach (var r in results)
            {
                if (r.Columns != null && r.Columns.Count > 0) WriteRows(r, tokens);
                else if (r.RowCount >= 0) tokens.Done(0x11, 0, r.RowCount); // MORE|COUNT
            }
            tokens.Done(0, 0, 0);
        }
        catch (Exception e) { ErrorReply(e, tokens); }
    }

    void ErrorReply(Exception error, TokenWriter tokens)
    {
        // Clearing the buffer drops the result sets and row counts of statements that already ran
        // in the batch, so the client sees only the error, whereas SQL Server sends those results
        // ahead of it.
        tokens.Clear();
        tokens.Error(error is SqlServerException s ? s.Number : 50000, error.Message);
        tokens.Done(0x02, 0, 0);
    }

    void Transaction(byte[] data, TokenWriter tokens)
    {
        int p = SkipHeaders(data);
        int req = BitConverter.ToUInt16(data, p);
        try
        {
            switch (req)
            {
                case 5: // TM_BEGIN_XACT
                    // The isolation level and transaction name in the begin request are not read,
                    // whereas SQL Server applies them to the new transaction.
                    session.Begin();
                    tranId = Interlocked.Increment(ref nextTran);
                    tokens.EnvChangeBytes(8, BitConverter.GetBytes(tranId), Array.Empty<byte>());
                    break;
                case 7: // TM_COMMIT_XACT
                case 8: // TM_ROLLBACK_XACT
                    if (req == 7) session.Commit(); else session.Rollback();
                    tokens.EnvChangeBytes(req == 7 ? (byte)9 : (byte)10, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
                    tranId = 0;
                    break;
                // Other transaction-manager requests, such as savepoints, fail here, while SQL
                // Server serves them.
                default: throw new SqlServerException(50000, "Transaction manager request " + req + " is not supported");
            }
            tokens.Done(0, 0, 0);
        }
        catch (Exception e) { ErrorReply(e, tokens); }
    }

    // ---- result sets ----

    enum Kind { Int4, Bit, Dec, Double, Date, Str, Bin }

    /// <summary>The TDS type of a column of the CLR types that Session answers (see Column).</summary>
    static Kind KindOf(Type type) =>
        type == typeof(int) ? Kind.Int4 : type == typeof(bool) ? Kind.Bit : type == typeof(decimal) ? Kind.Dec : type == typeof(double) ? Kind.Double :
        type == typeof(DateTime) ? Kind.Date : type == typeof(byte[]) ? Kind.Bin : Kind.Str;

    static void WriteRows(Result result, TokenWriter tokens)
    {
        int n = result.Columns.Count;
        var kinds = new Kind[n];
        var big = new bool[n];   // PLP (MAX) form
        var scale = new int[n];
        var rows = new List<object[]>(result.Rows.Count);
        foreach (var _ in result.Rows) rows.Add(new object[n]);
        for (int c = 0; c < n; c++)
        {
            kinds[c] = KindOf(result.Columns[c].Type);
            for (int i = 0; i < rows.Count; i++)
            {
                var v = rows[i][c] = result.Rows[i][c] is DBNull ? null : result.Rows[i][c];
                if (v is string s && s.Length > 4000 || v is byte[] b && b.Length > 8000) big[c] = true;
                if (v is decimal m) scale[c] = Math.Max(scale[c], Math.Min((int)m.Scale, Math.Max(10, (int)(m / 1.000000000000000000000000000000000m).Scale)));
            }
        }
        // COLMETADATA
        tokens.Writer.Write((byte)0x81); tokens.Writer.Write((ushort)n);
        for (int c = 0; c < n; c++)
        {
            // Every column is described as nullable whatever its source allows, where SQL Server
            // reports each column's real nullability.
            tokens.Writer.Write(0u); tokens.Writer.Write((ushort)0x0009); // user type; flags: nullable, updateable-unknown
            switch (kinds[c])
            {
                case Kind.Int4: tokens.Writer.Write((byte)0x26); tokens.Writer.Write((byte)4); break;
                case Kind.Bit: tokens.Writer.Write((byte)0x68); tokens.Writer.Write((byte)1); break;
                // Decimals are always described with precision 38 and a scale taken from the
                // values in this result, not with the declared precision and scale that SQL Server
                // reports.
                case Kind.Dec: tokens.Writer.Write((byte)0x6A); tokens.Writer.Write((byte)17); tokens.Writer.Write((byte)38); tokens.Writer.Write((byte)scale[c]); break;
                case Kind.Double: tokens.Writer.Write((byte)0x6D); tokens.Writer.Write((byte)8); break;
                case Kind.Date: tokens.Writer.Write((byte)0x6F); tokens.Writer.Write((byte)8); break;
                // String and binary columns get a fixed 8000-byte length, or the MAX form when a
                // value is too long for it, rather than the declared length that SQL Server sends.
                case Kind.Str: tokens.Writer.Write((byte)0xE7); tokens.Writer.Write((ushort)(big[c] ? 0xFFFF : 8000)); tokens.Writer.Write(Collation); break;
                case Kind.Bin: tokens.Writer.Write((byte)0xA5); tokens.Writer.Write((ushort)(big[c] ? 0xFFFF : 8000)); break;
            }
            var name = result.Columns[c].Name ?? "";
            tokens.BVarChar(name.Length > 128 ? name[..128] : name);
        }
        foreach (var row in rows)
        {
            tokens.Writer.Write((byte)0xD1);
            for (int c = 0; c < n; c++) tokens.Value(kinds[c], row[c], big[c], scale[c]);
        }
        tokens.Done(0x11, 0xC1, rows.Count); // MORE|COUNT, SELECT
    }

    sealed class TokenWriter
    {
        readonly MemoryStream buffer = new();
        public readonly BinaryWriter Writer;
        public TokenWriter() { Writer = new BinaryWriter(buffer, Encoding.Unicode); }
        public byte[] ToArray() { Writer.Flush(); return buffer.ToArray(); }
        public void Clear() { Writer.Flush(); buffer.SetLength(0); }

        public void BVarChar(string text) { Writer.Write((byte)text.Length); Writer.Write(Encoding.Unicode.GetBytes(text)); }
        public void USVarChar(string text) { Writer.Write((ushort)text.Length); Writer.Write(Encoding.Unicode.GetBytes(text)); }

        public void Done(ushort status, ushort cmd, long count) { Writer.Write((byte)0xFD); Writer.Write(status); Writer.Write(cmd); Writer.Write(count); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Writer.Write((byte)0xE3); Writer.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            Writer.Write(type); BVarChar(newValue); BVarChar(oldValue);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            Writer.Write((byte)0xE3); Writer.Write((ushort)(3 + newValue.Length + oldValue.Length));
            Writer.Write(type); Writer.Write((byte)newValue.Length); Writer.Write(newValue); Writer.Write((byte)oldValue.Length); Writer.Write(oldValue);
        }

        public void Error(int number, string msg, byte state = 1, byte cls = 16)
        {
            msg ??= "";
            if (msg.Length > 4000) msg = msg[..4000];
            const string server = "EASYPAY";
            Writer.Write((byte)0xAA); Writer.Write((ushort)(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * server.Length + 1 + 4));
            Writer.Write(number); Writer.Write(state); Writer.Write(cls); USVarChar(msg); BVarChar(server); BVarChar(""); Writer.Write(1);
        }

        void Plp(byte[] bytes)
        {
            Writer.Write((ulong)bytes.Length);
            for (int off = 0; off < bytes.Length; off += 8000) { int k = Math.Min(8000, bytes.Length - off); Writer.Write(k); Writer.Write(bytes, off, k); }
            Writer.Write(0);
        }

        public void Value(Kind kind, object value, bool big, int scale)
        {
            if (value == null)
            {
                if (kind == Kind.Str || kind == Kind.Bin) { if (big) Writer.Write(ulong.MaxValue); else Writer.Write((ushort)0xFFFF); }
                else Writer.Write((byte)0);
                return;
            }
            switch (kind)
            {
                case Kind.Int4: Writer.Write((byte)4); Writer.Write((int)value); break;
                case Kind.Bit: Writer.Write((byte)1); Writer.Write((byte)((bool)value ? 1 : 0)); break;
                case Kind.Double: Writer.Write((byte)8); Writer.Write((double)value); break;
                case Kind.Date:
                {
                    var dt = (DateTime)value;
                    int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                    long t = (dt.TimeOfDay.Ticks * 3 + 50000) / 100000; // 1/300 s
                    if (t >= 25920000) { days++; t = 0; }
                    Writer.Write((byte)8); Writer.Write(days); Writer.Write((uint)t);
                    break;
                }
                case Kind.Dec:
                {
                    var d = (decimal)value;
                    var bits = decimal.GetBits(d);
                    var mant = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                    int s = d.Scale;
                    mant = s <= scale ? mant * BigInteger.Pow(10, scale - s) : mant / BigInteger.Pow(10, s - scale);
                    var raw = new byte[16];
                    mant.TryWriteBytes(raw, out _, isUnsigned: true);
                    Writer.Write((byte)17); Writer.Write((byte)(d < 0 ? 0 : 1)); Writer.Write(raw);
                    break;
                }
                case Kind.Str:
                case Kind.Bin:
                {
                    var b = value as byte[] ?? Encoding.Unicode.GetBytes((string)value);
                    if (big) Plp(b); else { Writer.Write((ushort)b.Length); Writer.Write(b); }
                    break;
                }
            }
        }
    }
}
