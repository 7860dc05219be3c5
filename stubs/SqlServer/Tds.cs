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
    readonly string pg;
    Session session;
    string loginDb = "master";
    int packetSize = 4096;
    byte packetId;
    long tranId; // descriptor of the open transaction, 0 if none

    public TdsConnection(Stream net, string pg) { this.net = net; this.pg = pg; }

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
                    if (session.Database != loginDb) try { session.ExecuteBatch("USE [" + loginDb + "]"); } catch { }
                }
                var w = new TokenWriter();
                switch (type)
                {
                    case 0x12: Send(PreloginResponse()); continue;
                    case 0x10: if (Login(data, w)) continue; Send(w.ToArray()); return;
                    case 0x01: Batch(Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), w); break;
                    case 0x0E: Transaction(data, w); break;
                    case 0x06: w.Done(0x20, 0, 0); break;
                    default: w.Error(50000, "TDS packet type 0x" + type.ToString("X2") + " is not supported"); w.Done(0x02, 0, 0); break;
                }
                Send(w.ToArray());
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

    static int SkipHeaders(byte[] d) => d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0; // ALL_HEADERS (TDS 7.2+)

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

    bool Login(byte[] d, TokenWriter w)
    {
        string Str(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        int size = BitConverter.ToInt32(d, 8);
        string db = Str(68);
        if (db.Length > 0) loginDb = db.ToLowerInvariant();
        try { session = new Session(pg, loginDb); }
        catch (Exception e)
        {
            w.Error(e is SqlServerException s ? s.Number : 4060, e.Message, 1, 14); w.Done(0x02, 0, 0);
            return false;
        }
        loginDb = session.Database ?? loginDb;
        string newSize = (size >= 512 && size <= 32767 ? size : 4096).ToString();
        w.EnvChange(1, loginDb, "master");
        w.EnvChangeBytes(7, Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        // LOGINACK: interface 1, TDS version (big-endian), program name, program version 12.0.2000
        var ack = new TokenWriter();
        ack.B.Write((byte)1);
        ack.B.Write(new byte[] { 0x74, 0, 0, 4 });
        ack.BVarChar("Microsoft SQL Server");
        ack.B.Write(new byte[] { 12, 0, 0x07, 0xD0 });
        var a = ack.ToArray();
        w.B.Write((byte)0xAD); w.B.Write((ushort)a.Length); w.B.Write(a);
        w.EnvChange(4, newSize, packetSize.ToString());
        w.Done(0, 0, 0);
        Send(w.ToArray());
        packetSize = int.Parse(newSize);
        return true;
    }

    void Batch(string sql, TokenWriter w)
    {
        if (session == null) { w.Error(50000, "Not logged in"); w.Done(0x02, 0, 0); return; }
        try
        {
            string db = session.Database;
            var results = session.ExecuteBatch(sql);
            if (session.Database != db) w.EnvChange(1, session.Database, db);
            foreach (var r in results)
            {
                if (r.Columns != null && r.Columns.Count > 0) WriteRows(r, w);
                else if (r.RowCount >= 0) w.Done(0x11, 0, r.RowCount); // MORE|COUNT
            }
            w.Done(0, 0, 0);
        }
        catch (Exception e) { ErrorReply(e, w); }
    }

    void ErrorReply(Exception e, TokenWriter w)
    {
        w.Clear();
        w.Error(e is SqlServerException s ? s.Number : 50000, e.Message);
        w.Done(0x02, 0, 0);
    }

    void Transaction(byte[] d, TokenWriter w)
    {
        int p = SkipHeaders(d);
        int req = BitConverter.ToUInt16(d, p);
        try
        {
            switch (req)
            {
                case 5: // TM_BEGIN_XACT
                    session.Begin();
                    tranId = Interlocked.Increment(ref nextTran);
                    w.EnvChangeBytes(8, BitConverter.GetBytes(tranId), Array.Empty<byte>());
                    break;
                case 7: // TM_COMMIT_XACT
                case 8: // TM_ROLLBACK_XACT
                    if (req == 7) session.Commit(); else session.Rollback();
                    w.EnvChangeBytes(req == 7 ? (byte)9 : (byte)10, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
                    tranId = 0;
                    break;
                default: throw new SqlServerException(50000, "Transaction manager request " + req + " is not supported");
            }
            w.Done(0, 0, 0);
        }
        catch (Exception e) { ErrorReply(e, w); }
    }

    // ---- result sets ----

    enum Kind { Int1, Int2, Int4, Int8, Bit, Dec, F4, F8, Date, Str, Bin, Guid }

    static Kind KindOf(Type t) =>
        t == typeof(byte) ? Kind.Int1 : t == typeof(short) ? Kind.Int2 : t == typeof(int) ? Kind.Int4 : t == typeof(long) ? Kind.Int8 :
        t == typeof(bool) ? Kind.Bit : t == typeof(decimal) ? Kind.Dec : t == typeof(float) ? Kind.F4 : t == typeof(double) ? Kind.F8 :
        t == typeof(DateTime) ? Kind.Date : t == typeof(byte[]) ? Kind.Bin : t == typeof(Guid) ? Kind.Guid : Kind.Str;

    static readonly Type[] ClrOf = { typeof(byte), typeof(short), typeof(int), typeof(long), typeof(bool), typeof(decimal),
        typeof(float), typeof(double), typeof(DateTime), typeof(string), typeof(byte[]), typeof(Guid) };

    static object Conv(object v, Kind k)
    {
        if (v == null || v is DBNull) return null;
        var t = ClrOf[(int)k];
        if (v.GetType() == t) return v;
        if (k == Kind.Str) return v is byte[] b ? Convert.ToHexString(b) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        return Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
    }

    static void WriteRows(Result r, TokenWriter w)
    {
        int n = r.Columns.Count;
        var kinds = new Kind[n];
        var big = new bool[n];   // PLP (MAX) form
        var scale = new int[n];
        var rows = new List<object[]>(r.Rows.Count);
        foreach (var _ in r.Rows) rows.Add(new object[n]);
        for (int c = 0; c < n; c++)
        {
            var t = r.Columns[c].Type;
            if (t == null || t == typeof(object))
                t = r.Rows.Select(x => x[c]).FirstOrDefault(v => v != null && v is not DBNull)?.GetType() ?? typeof(string);
            kinds[c] = KindOf(t);
            for (int i = 0; i < rows.Count; i++)
            {
                var v = rows[i][c] = Conv(r.Rows[i][c], kinds[c]);
                if (v is string s && s.Length > 4000 || v is byte[] b && b.Length > 8000) big[c] = true;
                if (v is decimal m) scale[c] = Math.Max(scale[c], Math.Min((int)m.Scale, Math.Max(10, (int)(m / 1.000000000000000000000000000000000m).Scale)));
            }
        }
        // COLMETADATA
        w.B.Write((byte)0x81); w.B.Write((ushort)n);
        for (int c = 0; c < n; c++)
        {
            w.B.Write(0u); w.B.Write((ushort)0x0009); // user type; flags: nullable, updateable-unknown
            switch (kinds[c])
            {
                case Kind.Int1: case Kind.Int2: case Kind.Int4: case Kind.Int8:
                    w.B.Write((byte)0x26); w.B.Write((byte)(kinds[c] == Kind.Int1 ? 1 : kinds[c] == Kind.Int2 ? 2 : kinds[c] == Kind.Int4 ? 4 : 8)); break;
                case Kind.Bit: w.B.Write((byte)0x68); w.B.Write((byte)1); break;
                case Kind.Dec: w.B.Write((byte)0x6A); w.B.Write((byte)17); w.B.Write((byte)38); w.B.Write((byte)scale[c]); break;
                case Kind.F4: w.B.Write((byte)0x6D); w.B.Write((byte)4); break;
                case Kind.F8: w.B.Write((byte)0x6D); w.B.Write((byte)8); break;
                case Kind.Date: w.B.Write((byte)0x6F); w.B.Write((byte)8); break;
                case Kind.Guid: w.B.Write((byte)0x24); w.B.Write((byte)16); break;
                case Kind.Str: w.B.Write((byte)0xE7); w.B.Write((ushort)(big[c] ? 0xFFFF : 8000)); w.B.Write(Collation); break;
                case Kind.Bin: w.B.Write((byte)0xA5); w.B.Write((ushort)(big[c] ? 0xFFFF : 8000)); break;
            }
            var name = r.Columns[c].Name ?? "";
            w.BVarChar(name.Length > 128 ? name[..128] : name);
        }
        foreach (var row in rows)
        {
            w.B.Write((byte)0xD1);
            for (int c = 0; c < n; c++) w.Value(kinds[c], row[c], big[c], scale[c]);
        }
        w.Done(0x11, 0xC1, rows.Count); // MORE|COUNT, SELECT
    }

    sealed class TokenWriter
    {
        readonly MemoryStream m = new();
        public readonly BinaryWriter B;
        public TokenWriter() { B = new BinaryWriter(m, Encoding.Unicode); }
        public byte[] ToArray() { B.Flush(); return m.ToArray(); }
        public void Clear() { B.Flush(); m.SetLength(0); }

        public void BVarChar(string s) { B.Write((byte)s.Length); B.Write(Encoding.Unicode.GetBytes(s)); }
        public void USVarChar(string s) { B.Write((ushort)s.Length); B.Write(Encoding.Unicode.GetBytes(s)); }

        public void Done(ushort status, ushort cmd, long count) { B.Write((byte)0xFD); B.Write(status); B.Write(cmd); B.Write(count); }

        public void EnvChange(byte type, string nv, string ov)
        {
            B.Write((byte)0xE3); B.Write((ushort)(3 + 2 * (nv.Length + ov.Length)));
            B.Write(type); BVarChar(nv); BVarChar(ov);
        }

        public void EnvChangeBytes(byte type, byte[] nv, byte[] ov)
        {
            B.Write((byte)0xE3); B.Write((ushort)(3 + nv.Length + ov.Length));
            B.Write(type); B.Write((byte)nv.Length); B.Write(nv); B.Write((byte)ov.Length); B.Write(ov);
        }

        public void Error(int number, string msg, byte state = 1, byte cls = 16)
        {
            msg ??= "";
            if (msg.Length > 4000) msg = msg[..4000];
            const string server = "EASYPAY";
            B.Write((byte)0xAA); B.Write((ushort)(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * server.Length + 1 + 4));
            B.Write(number); B.Write(state); B.Write(cls); USVarChar(msg); BVarChar(server); BVarChar(""); B.Write(1);
        }

        void Plp(byte[] b)
        {
            B.Write((ulong)b.Length);
            for (int off = 0; off < b.Length; off += 8000) { int k = Math.Min(8000, b.Length - off); B.Write(k); B.Write(b, off, k); }
            B.Write(0);
        }

        public void Value(Kind k, object v, bool big, int scale)
        {
            if (v == null)
            {
                if (k == Kind.Str || k == Kind.Bin) { if (big) B.Write(ulong.MaxValue); else B.Write((ushort)0xFFFF); }
                else B.Write((byte)0);
                return;
            }
            switch (k)
            {
                case Kind.Int1: B.Write((byte)1); B.Write((byte)v); break;
                case Kind.Int2: B.Write((byte)2); B.Write((short)v); break;
                case Kind.Int4: B.Write((byte)4); B.Write((int)v); break;
                case Kind.Int8: B.Write((byte)8); B.Write((long)v); break;
                case Kind.Bit: B.Write((byte)1); B.Write((byte)((bool)v ? 1 : 0)); break;
                case Kind.F4: B.Write((byte)4); B.Write((float)v); break;
                case Kind.F8: B.Write((byte)8); B.Write((double)v); break;
                case Kind.Guid: B.Write((byte)16); B.Write(((Guid)v).ToByteArray()); break;
                case Kind.Date:
                {
                    var dt = (DateTime)v;
                    int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                    long t = (dt.TimeOfDay.Ticks * 3 + 50000) / 100000; // 1/300 s
                    if (t >= 25920000) { days++; t = 0; }
                    B.Write((byte)8); B.Write(days); B.Write((uint)t);
                    break;
                }
                case Kind.Dec:
                {
                    var d = (decimal)v;
                    var bits = decimal.GetBits(d);
                    var mant = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                    int s = d.Scale;
                    mant = s <= scale ? mant * BigInteger.Pow(10, scale - s) : mant / BigInteger.Pow(10, s - scale);
                    var raw = new byte[16];
                    mant.TryWriteBytes(raw, out _, isUnsigned: true);
                    B.Write((byte)17); B.Write((byte)(d < 0 ? 0 : 1)); B.Write(raw);
                    break;
                }
                case Kind.Str:
                case Kind.Bin:
                {
                    var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    if (big) Plp(b); else { B.Write((ushort)b.Length); B.Write(b); }
                    break;
                }
            }
        }
    }
}
