// TDS wire format for the SQL Server stand-in: packet framing, the response tokens it writes and
// the typed values it reads from RPC requests.
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A T-SQL type: base name (lower case), length (-1 = max), precision, scale.</summary>
record TType(string N, int L = 0, int P = 0, int S = 0)
{
    public bool IsString => N is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "xml";
}

/// <summary>A result column as sent to the client.</summary>
class Col
{
    public string Name = "";
    public byte T;          // TDS type token
    public int Len;         // fixed length of INTN/FLTN/...
    public byte P = 38, S;  // decimal precision/scale, time scale
    public bool Plp;        // nvarchar(max)/varbinary(max)
}

class TdsStream(Stream s, System.Net.Sockets.Socket sock)
{
    public int PacketSize = 4096;
    /// <summary>After a MARS login: SMP framing ([MC-SMP]); each SMP session has its own TDS packet stream.</summary>
    public bool Mars;
    int sid;   // the SMP session of the current request
    readonly Dictionary<int, Smp> smp = new();
    class Smp { public List<byte> In = new(); public uint Seq, Sent; }

    /// <summary>True when the client sent an attention (cancel) or went away while a request runs.</summary>
    public bool Interrupted()
    {
        if (sock == null || !sock.Poll(0, System.Net.Sockets.SelectMode.SelectRead)) return false;
        if (sock.Available == 0) return true;
        if (!Mars) { var m = Read(out var type, out _); return m == null || type == 6; }
        while (sock.Available > 0) if (!Frame()) return true;
        if (!smp.TryGetValue(sid, out var x) || End(x.In) < 0 || x.In[0] != 6) return false;
        Take(x, out _, out _);
        return true;
    }

    static byte[] ReadExact(Stream s, int n)
    {
        var b = new byte[n];
        for (int o = 0; o < n;)
        {
            int r = s.Read(b, o, n - o);
            if (r <= 0) return null;
            o += r;
        }
        return b;
    }

    /// <summary>Reads one message (all packets up to end-of-message); null when the client left.</summary>
    public byte[] Read(out byte type, out byte status)
    {
        if (!Mars) return Msg(s, out type, out status);
        while (true)
        {
            foreach (var (id, x) in smp)
                if (End(x.In) > 0) { sid = id; return Take(x, out type, out status); }
            if (!Frame()) { type = status = 0; return null; }
        }
    }

    static byte[] Msg(Stream s, out byte type, out byte status)
    {
        type = status = 0;
        var ms = new MemoryStream();
        for (bool first = true; ; first = false)
        {
            var h = ReadExact(s, 8);
            if (h == null) return null;
            if (first) { type = h[0]; status = h[1]; }
            var body = ReadExact(s, (h[2] << 8 | h[3]) - 8);
            if (body == null) return null;
            ms.Write(body);
            if ((h[1] & 1) != 0) return ms.ToArray();
        }
    }

    /// <summary>The end of the first complete TDS message in an SMP session's input, or -1.</summary>
    static int End(List<byte> b)
    {
        for (int p = 0, n; p + 8 <= b.Count && (n = b[p + 2] << 8 | b[p + 3]) >= 8 && p + n <= b.Count; p += n)
            if ((b[p + 1] & 1) != 0) return p + n;
        return -1;
    }

    static byte[] Take(Smp x, out byte type, out byte status)
    {
        int n = End(x.In);
        var m = x.In.GetRange(0, n).ToArray();
        x.In.RemoveRange(0, n);
        return Msg(new MemoryStream(m), out type, out status);
    }

    /// <summary>Reads one SMP frame: SYN opens a session, DATA adds to its input, FIN closes it; ACKs need nothing (sends are not windowed here).</summary>
    bool Frame()
    {
        var h = ReadExact(s, 16);
        var p = h == null || h[0] != 0x53 ? null : ReadExact(s, BitConverter.ToInt32(h, 4) - 16);
        if (p == null) return false;
        int id = BitConverter.ToUInt16(h, 2);
        if (h[1] == 4) smp.Remove(id);
        else if (h[1] is 1 or 8)
        {
            if (!smp.TryGetValue(id, out var x)) smp[id] = x = new();
            x.In.AddRange(p);
            x.Seq = BitConverter.ToUInt32(h, 8);
            if (h[1] == 8 && End(x.In) < 0) Write(id, 2, []); // widen the client's window within a long request
        }
        return true;
    }

    /// <summary>Writes raw bytes, or an SMP frame (flags 8 DATA, 2 ACK) for SMP session id; WNDW lets the client send 4 more.</summary>
    void Write(int id, byte flags, byte[] p)
    {
        if (!Mars) { s.Write(p); return; }
        if (!smp.TryGetValue(id, out var x)) return;
        var f = new byte[16 + p.Length];
        f[0] = 0x53; f[1] = flags;
        BitConverter.TryWriteBytes(f.AsSpan(2), (ushort)id);
        BitConverter.TryWriteBytes(f.AsSpan(4), f.Length);
        BitConverter.TryWriteBytes(f.AsSpan(8), flags == 8 ? ++x.Sent : x.Sent);
        BitConverter.TryWriteBytes(f.AsSpan(12), x.Seq + 4);
        p.CopyTo(f, 16);
        s.Write(f);
    }

    public void Send(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var pk = new byte[n + 8];
            // The SPID field of every packet header carries the same fixed bytes on every
            // connection, whereas SQL Server puts the session's own id there.
            new byte[] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, id++, 0 }.CopyTo(pk, 0);
            Array.Copy(data, off, pk, 8, n);
            Write(sid, 8, pk);
            off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

/// <summary>Builds the token stream of one response.</summary>
class Tok
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, DECN = 0x6A, DTN = 0x6F, DATEN = 0x28, TIMEN = 0x29,
        GUIDN = 0x24, NVARCHAR = 0xE7, VARBIN = 0xA5, DT2N = 0x2A;
    public const ushort MORE = 1, ERROR = 2, COUNT = 0x10, ATTN = 0x20;
    public const ushort SELECT = 0xC1, INSERT = 0xC3, DELETE = 0xC4, UPDATE = 0xC5;
    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    public MemoryStream Ms = new();
    public BinaryWriter W;
    public int TdsVersion = 0x74000004;
    long lastDone = -1;
    public bool HadError;

    public Tok() { W = new BinaryWriter(Ms, Encoding.Unicode); }

    public void U8(int v) => W.Write((byte)v);
    public void U16(int v) => W.Write((ushort)v);
    public void I32(int v) => W.Write(v);
    public void BVarchar(string s) { U8(s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVarchar(string s) { U16(s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Writes a token whose first field is its USHORT length.</summary>
    void Sized(byte token, Action body)
    {
        U8(token);
        long p = Ms.Position;
        U16(0);
        body();
        long e = Ms.Position;
        Ms.Position = p;
        U16((int)(e - p - 2));
        Ms.Position = e;
    }

    public void EnvChange(int type, string nv, string ov) => Sized(0xE3, () => { U8(type); BVarchar(nv); BVarchar(ov); });
    public void EnvChange(int type, byte[] nv, byte[] ov) => Sized(0xE3, () => { U8(type); U8(nv.Length); W.Write(nv); U8(ov.Length); W.Write(ov); });

    public void LoginAck() => Sized(0xAD, () =>
    {
        U8(1);
        W.Write(BitConverter.GetBytes(TdsVersion).Reverse().ToArray());
        BVarchar("Microsoft SQL Server");
        W.Write(new byte[] { 11, 0, 0x0C, 0x38 }); // 11.0.3128
    });

    public void Message(bool error, int number, byte cls, string msg, string proc = "", int line = 1)
    {
        if (error) HadError = true;
        Sized((byte)(error ? 0xAA : 0xAB), () =>
        {
            // The state byte is always 1 and the server name is a fixed string, while SQL Server
            // sends the state the error was raised with and its own server name.
            I32(number); U8(1); U8(cls);
            UsVarchar(msg.Length > 4000 ? msg[..4000] : msg);
            BVarchar("HK"); BVarchar(proc); I32(line);
        });
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(byte token, ushort status, ushort cmd, long count)
    {
        U8(token);
        lastDone = Ms.Position;
        U16(status | MORE); U16(cmd); W.Write(count);
    }

    /// <summary>Clears DONE_MORE on the last DONE (or adds a final DONE) and returns the bytes.</summary>
    public byte[] Finish(byte token = 0xFD)
    {
        if (lastDone < 0) Done(token, (ushort)(HadError ? ERROR : 0), 0, 0);
        var b = Ms.ToArray();
        b[lastDone] &= 0xFE;
        if (HadError) b[lastDone] |= (byte)ERROR;
        return b;
    }

    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void ReturnValue(int ordinal, string name, Col c, object v)
    {
        U8(0xAC); U16(ordinal); BVarchar(name); U8(1); I32(0); U16(1);
        TypeInfo(c); Value(c, v);
    }

    public void ColMetadata(List<Col> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0); U16(0x09); // nullable, updatable unknown
            TypeInfo(c);
            BVarchar(c.Name);
        }
    }

    public void Row(List<Col> cols, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], vals[i]);
    }

    void TypeInfo(Col c)
    {
        U8(c.T);
        switch (c.T)
        {
            // The 17-byte decimal form is announced whatever the precision, where SQL Server picks
            // 5, 9, 13 or 17 bytes from the precision.
            case DECN: U8(17); U8(c.P); U8(c.S); break;
            case DATEN: break;
            case TIMEN: case DT2N: U8(c.S); break;
            // Character and binary columns are always announced as 8000 bytes (or max), and
            // character columns with the one fixed collation, instead of the declared length and
            // collation that SQL Server reports for the column.
            case NVARCHAR: U16(c.Plp ? 0xFFFF : 8000); W.Write(Collation); break;
            case VARBIN: U16(c.Plp ? 0xFFFF : 8000); break;
            default: U8(c.Len); break;
        }
    }

    void Value(Col c, object v)
    {
        if (v == null || v is DBNull)
        {
            if (c.T is NVARCHAR or VARBIN)
            {
                if (c.Plp) W.Write(ulong.MaxValue); else U16(0xFFFF);
            }
            else U8(0);
            return;
        }
        switch (c.T)
        {
            case INTN:
                U8(c.Len);
                if (c.Len == 1) U8(Convert.ToByte(v));
                else if (c.Len == 2) W.Write(Convert.ToInt16(v));
                else if (c.Len == 4) W.Write(Convert.ToInt32(v));
                else W.Write(Convert.ToInt64(v));
                break;
            case BITN: U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case FLTN:
                U8(c.Len);
                if (c.Len == 4) W.Write(Convert.ToSingle(v)); else W.Write(Convert.ToDouble(v));
                break;
            case DECN:
                {
                    // Rounding is capped at 28 decimal places, the most System.Decimal holds, so a
                    // value sent for a wider scale carries trailing zeros after that point, while
                    // SQL Server keeps up to 38 digits of scale.
                    var d = Math.Round(Convert.ToDecimal(v), Math.Min((int)c.S, 28), MidpointRounding.AwayFromZero);
                    var bits = decimal.GetBits(d);
                    var bi = new BigInteger(new[] { bits[0], bits[1], bits[2], 0 }.SelectMany(BitConverter.GetBytes).ToArray(), true)
                        * BigInteger.Pow(10, c.S - ((bits[3] >> 16) & 0xFF));
                    if (d < 0) bi = -bi;
                    U8(17); U8(bi.Sign >= 0 ? 1 : 0);
                    var mag = BigInteger.Abs(bi).ToByteArray(true);
                    var buf = new byte[16];
                    Array.Copy(mag, buf, Math.Min(16, mag.Length));
                    W.Write(buf);
                    break;
                }
            case DTN:
                {
                    var dt = ToDateTime(v);
                    int days = (dt.Date - Epoch1900).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    U8(8); I32(days); W.Write((uint)ticks);
                    break;
                }
            case DATEN:
                {
                    int days = (ToDateTime(v).Date - DateTime.MinValue).Days;
                    U8(3); U8(days); U8(days >> 8); U8(days >> 16);
                    break;
                }
            case TIMEN:
                {
                    long t = v is TimeSpan ts ? ts.Ticks : v is TimeOnly to ? to.Ticks : ToDateTime(v).TimeOfDay.Ticks;
                    U8(5); for (int i = 0; i < 5; i++) U8((int)(t >> (8 * i)));
                    break;
                }
            case GUIDN: U8(16); W.Write((v is Guid g ? g : Guid.Parse(v.ToString())).ToByteArray()); break;
            case NVARCHAR: Bytes(c, Encoding.Unicode.GetBytes(Str(v))); break;
            case VARBIN: Bytes(c, (byte[])v); break;
        }
    }

    void Bytes(Col c, byte[] b)
    {
        if (!c.Plp) { U16(b.Length); W.Write(b); return; }
        W.Write((ulong)b.Length);
        if (b.Length > 0) { I32(b.Length); W.Write(b); }
        I32(0);
    }

    public static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTimeOffset o => o.LocalDateTime,
        _ => Convert.ToDateTime(v),
    };

    public static string Str(object v) => v switch
    {
        string s => s,
        bool b => b ? "1" : "0",
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff"),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };

    /// <summary>The TDS column for a PostgreSQL result column, looking at the values for facets.</summary>
    public Col ColFor(string name, string pgType, List<object[]> rows, int i)
    {
        var c = new Col { Name = name };
        bool v73 = TdsVersion >= 0x730A0003;
        switch (pgType)
        {
            case "boolean": c.T = BITN; c.Len = 1; break;
            case "smallint": c.T = INTN; c.Len = 2; break;
            case "integer": c.T = INTN; c.Len = 4; break;
            case "bigint": case "oid": c.T = INTN; c.Len = 8; break;
            case "double precision": c.T = FLTN; c.Len = 8; break;
            case "real": c.T = FLTN; c.Len = 4; break;
            case "uuid": c.T = GUIDN; c.Len = 16; break;
            case "bytea": c.T = VARBIN; c.Plp = rows.Any(r => r[i] is byte[] b && b.Length > 8000); break;
            case "date": if (v73) c.T = DATEN; else { c.T = DTN; c.Len = 8; } break;
            default:
                if (pgType.StartsWith("numeric"))
                {
                    c.T = DECN;
                    var m = System.Text.RegularExpressions.Regex.Match(pgType, @"\((\d+), ?(\d+)\)");
                    if (m.Success) c.S = byte.Parse(m.Groups[2].Value);
                    else foreach (var r in rows)
                            if (r[i] is decimal d) c.S = (byte)Math.Min(Math.Max((int)c.S, d.Scale), 20);
                }
                else if (pgType.StartsWith("timestamp")) { c.T = DTN; c.Len = 8; }
                else if (pgType.StartsWith("time") && v73) { c.T = TIMEN; c.S = 7; }
                else { c.T = NVARCHAR; c.Plp = rows.Any(r => r[i] != null && Str(r[i]).Length > 4000); }
                break;
        }
        return c;
    }

    /// <summary>The TDS column for a value of a T-SQL type (output parameters).</summary>
    public Col ColFor(TType t, object v)
    {
        var c = new Col();
        switch (t.N)
        {
            case "bit": c.T = BITN; c.Len = 1; break;
            case "tinyint": c.T = INTN; c.Len = 1; break;
            case "smallint": c.T = INTN; c.Len = 2; break;
            case "int": c.T = INTN; c.Len = 4; break;
            case "bigint": c.T = INTN; c.Len = 8; break;
            case "float": c.T = FLTN; c.Len = 8; break;
            case "real": c.T = FLTN; c.Len = 4; break;
            case "decimal": case "numeric": case "money": case "smallmoney":
                c.T = DECN; c.P = (byte)(t.P > 0 ? t.P : 38); c.S = (byte)(t.N.EndsWith("money") ? 4 : t.S); break;
            case "datetime": case "smalldatetime": case "datetime2": c.T = DTN; c.Len = 8; break;
            case "date": c.T = DATEN; break;
            case "time": c.T = TIMEN; c.S = 7; break;
            case "uniqueidentifier": c.T = GUIDN; c.Len = 16; break;
            case "binary": case "varbinary": case "image": case "timestamp": case "rowversion":
                c.T = VARBIN; c.Plp = t.L < 0 || t.N == "image" || v is byte[] { Length: > 8000 }; break;
            default: c.T = NVARCHAR; c.Plp = t.L < 0 || t.N is "text" or "ntext" || (v != null && Str(v).Length > 4000); break;
        }
        return c;
    }
}

/// <summary>Reads request payloads: typed RPC parameter values.</summary>
class TdsReader(byte[] b, int pos = 0)
{
    public int Pos = pos;
    public bool End => Pos >= b.Length;
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
    public int I32() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
    public long I64() { var v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = b[Pos..(Pos + n)]; Pos += n; return v; }
    public string UStr(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarchar() => UStr(U8());

    /// <summary>Skips ALL_HEADERS (TDS 7.2+).</summary>
    public void SkipHeaders() { int n = BitConverter.ToInt32(b, Pos); Pos += n; }

    static ulong LE(byte[] x) { ulong v = 0; for (int i = x.Length - 1; i >= 0; i--) v = v << 8 | x[i]; return v; }
    static DateTime Date3(byte[] x) => DateTime.MinValue.AddDays((int)LE(x));

    byte[] Plp()
    {
        var total = (ulong)I64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    /// <summary>Reads TYPE_INFO and a value; returns the value (null for NULL) and its T-SQL type.</summary>
    public object TypedValue(out TType t)
    {
        byte tt = U8();
        int len, scale = 0;
        byte[] v;
        switch (tt)
        {
            case 0x1F: t = new("int"); return null;
            case 0x30: t = new("tinyint"); return U8();
            case 0x32: t = new("bit"); return U8() != 0;
            case 0x34: t = new("smallint"); return (short)U16();
            case 0x38: t = new("int"); return I32();
            case 0x7F: t = new("bigint"); return I64();
            case 0x3B: t = new("real"); return BitConverter.ToSingle(Bytes(4));
            case 0x3E: t = new("float"); return BitConverter.ToDouble(Bytes(8));
            case 0x3D: t = new("datetime"); return DateTime8(Bytes(8));
            case 0x3A: t = new("smalldatetime"); return DateTime4(Bytes(4));
            case 0x3C: t = new("money"); return Money(Bytes(8));
            case 0x7A: t = new("smallmoney"); return I32() / 10000m;
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    int max = U8(); len = U8();
                    t = tt switch
                    {
                        0x26 => new(max switch { 1 => "tinyint", 2 => "smallint", 4 => "int", _ => "bigint" }),
                        0x68 => new("bit"), 0x6D => new(max == 4 ? "real" : "float"), 0x6E => new("money"),
                        0x6F => new(max == 4 ? "smalldatetime" : "datetime"), _ => new("uniqueidentifier"),
                    };
                    if (len == 0) return null;
                    v = Bytes(len);
                    return tt switch
                    {
                        0x26 => len switch { 1 => v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => (object)BitConverter.ToInt64(v) },
                        0x68 => v[0] != 0,
                        0x6D => len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
                        0x6E => len == 4 ? BitConverter.ToInt32(v) / 10000m : Money(v),
                        0x6F => len == 4 ? DateTime4(v) : DateTime8(v),
                        _ => new Guid(v),
                    };
                }
            case 0x6A: case 0x6C:
                {
                    U8(); int p = U8(); scale = U8();
                    t = new("decimal", 0, p, scale);
                    len = U8();
                    if (len == 0) return null;
                    bool pos = U8() == 1;
                    var mag = new BigInteger(Bytes(len - 1), true);
                    var d = (decimal)mag / (decimal)Math.Pow(10, scale);
                    return pos ? d : -d;
                }
            case 0x28: t = new("date"); len = U8(); return len == 0 ? null : Date3(Bytes(3));
            case 0x29: case 0x2A: case 0x2B:
                {
                    scale = U8(); len = U8();
                    t = new(tt == 0x29 ? "time" : tt == 0x2A ? "datetime2" : "datetimeoffset", 0, 0, scale);
                    if (len == 0) return null;
                    int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    var ticks = new TimeSpan((long)LE(Bytes(tl)) * (long)Math.Pow(10, 7 - scale));
                    if (tt == 0x29) return ticks;
                    var dt = Date3(Bytes(3)) + ticks;
                    if (tt == 0x2A) return dt;
                    short off = (short)U16();
                    // The value is moved to the sent offset and the offset itself is then dropped,
                    // giving a plain DateTime, while SQL Server keeps a datetimeoffset parameter
                    // together with its offset.
                    return new DateTimeOffset(dt, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(off)).DateTime;
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    bool uni = tt is 0xE7 or 0xEF, bin = tt is 0xA5 or 0xAD;
                    int max = U16();
                    // The five collation bytes are skipped and char and varchar data are decoded
                    // as Latin-1, whereas SQL Server converts them with the code page of the
                    // collation the client sent.
                    if (!bin) Bytes(5);
                    t = new(tt switch { 0xE7 => "nvarchar", 0xEF => "nchar", 0xA7 => "varchar", 0xAF => "char", 0xA5 => "varbinary", _ => "binary" },
                        max == 0xFFFF ? -1 : uni ? max / 2 : max);
                    if (max == 0xFFFF) v = Plp();
                    else { len = U16(); v = len == 0xFFFF ? null : Bytes(len); }
                    return v == null ? null : bin ? v : uni ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                }
            case 0x63: case 0x23: case 0x22:
                {
                    I32();
                    if (tt != 0x22) Bytes(5);
                    t = new(tt == 0x63 ? "ntext" : tt == 0x23 ? "text" : "image", -1);
                    len = I32();
                    if (len == -1) return null;
                    v = Bytes(len);
                    return tt == 0x22 ? v : tt == 0x63 ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                }
            case 0xF1:
                {
                    // Any XML schema collection named for a typed xml parameter is read and
                    // ignored, so the value is not validated against it as SQL Server does.
                    if (U8() != 0) { U8(); UStr(U8()); UStr(U16()); }
                    t = new("xml", -1);
                    v = Plp();
                    return v == null ? null : Encoding.Unicode.GetString(v);
                }
            // Type tokens not handled above, such as sql_variant, CLR types and table-valued
            // parameters, end in error 8016 here, though SQL Server accepts them as RPC
            // parameters.
            default: throw new SqlErr(8016, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x{tt:X2} is not supported.");
        }
    }

    static decimal Money(byte[] v) => ((long)BitConverter.ToUInt32(v, 0) << 32 | BitConverter.ToUInt32(v, 4)) / 10000m;
    static DateTime DateTime8(byte[] v) => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v, 4) * (TimeSpan.TicksPerSecond / 300.0)));
    static DateTime DateTime4(byte[] v) => new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
}

/// <summary>An error that goes back to the client as a TDS ERROR token.</summary>
class SqlErr(int number, string msg, byte cls = 16) : Exception(msg)
{
    public int Number = number;
    public byte Class = cls;
}
