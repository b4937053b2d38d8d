// Request dispatch of the SQL Server stand-in: pre-login, login, SQL batches, RPCs
// (sp_executesql and stored procedures) and transaction-manager requests of one client connection.
using Npgsql;
using System.Text;

namespace SqlServerStandIn;

partial class Session
{
    readonly TdsStream io;
    int tdsVersion = 0x74000004;
    string loginCatalog = "master";
    bool mars;

    public Session(Stream s, System.Net.Sockets.Socket sock = null) { io = new TdsStream(s, sock); }

    public void Serve()
    {
        try
        {
            while (true)
            {
                var msg = io.Read(out var type, out var status);
                if (msg == null) return;
                w = new Tok { TdsVersion = tdsVersion };
                byte doneToken = 0xFD;
                try
                {
                    if ((status & 0x18) != 0 && pg != null) Reset((status & 0x10) != 0);
                    switch (type)
                    {
                        case 0x12: io.Send(4, Prelogin(msg)); continue;
                        case 0x10: Login(msg); continue;
                        case 0x01:
                            {
                                var r = new TdsReader(msg);
                                r.SkipHeaders();
                                var sql = Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos);
                                if (Program.Verbose) Console.WriteLine("BATCH " + sql);
                                vars.Clear();
                                RunBatch(sql);
                                break;
                            }
                        case 0x03: doneToken = 0xFE; Rpc(msg); break;
                        case 0x0E: Tm(msg); break;
                        case 0x06: w.Done(0xFD, Tok.ATTN, 0, 0); break;
                        // Other message types, such as bulk load, are answered with error 50000
                        // here, whereas SQL Server accepts bulk load requests.
                        default: throw new SqlErr(50000, $"TDS message type {type} is not supported by this stand-in.");
                    }
                }
                catch (AttentionEx) { w.Done(0xFD, Tok.ATTN, 0, 0); }
                catch (SqlErr e) { Error(e, doneToken); }
                catch (NpgsqlException e) { Error(new SqlErr(50000, "PostgreSQL: " + e.Message), doneToken); }
                if (temps.Count > 0) try { DropTemps(); } catch (NpgsqlException) { }
                io.Send(4, w.Finish(doneToken));
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { pg?.Dispose(); }
    }

    void Error(SqlErr e, byte doneToken = 0xFD)
    {
        if (Program.Verbose) Console.WriteLine($"ERROR {e.Number}: {e.Message}");
        lastErr = e;
        w.Message(true, e.Number, e.Class, e.Message);
        w.Done(doneToken, Tok.ERROR, 0, 0);
    }

    /// <summary>Resets the session (RESETCONNECTION, sp_reset_connection); RESETCONNECTIONSKIPTRAN keeps the open transaction.</summary>
    void Reset(bool keepTran = false)
    {
        vars.Clear();
        nocount = false;
        lastErr = null;
        if (tranCount > 0 && !keepTran) { tranCount = 0; Raw("ROLLBACK"); }
        Raw("DISCARD TEMP");
        Use(loginCatalog);
    }

    /// <summary>Answers PRELOGIN; MARS (option 4) is granted when the client asks for it.</summary>
    byte[] Prelogin(byte[] m)
    {
        for (int i = 0; i < m.Length && m[i] != 0xFF; i += 5)
            if (m[i] == 4 && m[i + 4] > 0) mars = m[m[i + 1] << 8 | m[i + 2]] == 1;
        var b = new List<byte>();
        byte[] opts = { 0, 1, 2, 4 };
        // Apart from MARS, which is echoed from the client's request, the PRELOGIN reply is a
        // fixed set of values; SQL Server negotiates options such as encryption from what the
        // client sends.
        byte[][] data = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { (byte)(mars ? 1 : 0) } };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            b.AddRange(new[] { opts[i], (byte)(off >> 8), (byte)off, (byte)0, (byte)data[i].Length });
            off += data[i].Length;
        }
        b.Add(0xFF);
        foreach (var d in data) b.AddRange(d);
        return b.ToArray();
    }

    void Login(byte[] m)
    {
        string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
        int v = BitConverter.ToInt32(m, 4);
        tdsVersion = Math.Min(v, 0x74000004);
        w.TdsVersion = tdsVersion;
        int size = BitConverter.ToInt32(m, 8);
        var db = Field(68);
        loginCatalog = db.Length > 0 ? db : "master";
        if (Program.Verbose) Console.WriteLine($"LOGIN user={Field(40)} db={db} tds={v:X8} packet={size}");
        // The login is accepted whatever user name and password the client sends; SQL Server
        // checks the credentials and answers bad ones with error 18456.
        try
        {
            Catalog = null;
            Use(loginCatalog);
        }
        catch (SqlErr e)
        {
            w = new Tok { TdsVersion = tdsVersion };
            w.Message(true, 4060, 11, $"Cannot open database \"{loginCatalog}\" requested by the login. The login failed. ({e.Message})");
            w.Message(true, 18456, 14, $"Login failed for user '{Field(40)}'.");
            w.Done(0xFD, Tok.ERROR, 0, 0);
            io.Send(4, w.Finish());
            return;
        }
        w = new Tok { TdsVersion = tdsVersion };
        w.EnvChange(1, loginCatalog, "master");
        w.EnvChange(7, Tok.Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        if (size is >= 512 and <= 32767) w.EnvChange(4, size.ToString(), "4096");
        w.LoginAck();
        w.Done(0xFD, 0, 0, 0);
        io.Send(4, w.Finish());
        if (size is >= 512 and <= 32767) io.PacketSize = size;
        io.Mars = mars;
    }

    void Rpc(byte[] msg)
    {
        var r = new TdsReader(msg);
        r.SkipHeaders();
        while (!r.End)
        {
            int nl = r.U16();
            string name = nl == 0xFFFF
                ? r.U16() switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", var id => "sp_procid" + id }
                : r.UStr(nl);
            r.U16();
            var args = new List<(string name, TType t, object v, bool output)>();
            while (!r.End)
            {
                var pn = r.BVarchar();
                byte st = r.U8();
                var val = r.TypedValue(out var t);
                args.Add((pn.Length == 0 ? null : pn, t, val, (st & 1) != 0));
                if (!r.End && msg[r.Pos] is 0xFF or 0xFE or 0x80) { r.U8(); break; }
            }
            RunRpc(name.Split('.')[^1].Trim('[', ']'), args);
        }
    }

    void RunRpc(string name, List<(string name, TType t, object v, bool output)> args)
    {
        if (Program.Verbose) Console.WriteLine($"RPC {name} " + string.Join(", ", args.Select(a => $"{a.name}={a.v}")));
        if (name.Equals("sp_reset_connection", StringComparison.OrdinalIgnoreCase)) { Reset(); w.Done(0xFE, 0, 0, 0); return; }
        var outs = new List<(string name, TType t, object v, int arg)>();
        int status = 0;
        bool failed = false;
        inProc++;
        try { status = Call(name, args, outs); }
        catch (SqlErr e)
        {
            failed = true;
            if (Program.Verbose) Console.WriteLine($"ERROR {e.Number}: {e.Message}");
            lastErr = e;
            w.Message(true, e.Number, e.Class, e.Message, name);
        }
        finally { inProc--; }
        w.ReturnStatus(status);
        foreach (var o in outs)
            if (o.arg >= 0 && args[o.arg].output)
                w.ReturnValue(o.arg, args[o.arg].name ?? o.name, w.ColFor(o.t, o.v), o.v);
        w.Done(0xFE, failed ? Tok.ERROR : (ushort)0, 0, 0);
    }

    void Tm(byte[] msg)
    {
        var r = new TdsReader(msg);
        r.SkipHeaders();
        int type = r.U16();
        switch (type)
        {
            case 5: Begin(); break;
            case 7 or 8:
                {
                    var name = r.BVarchar();
                    bool again = !r.End && (r.U8() & 1) != 0;
                    if (type == 7) Commit();
                    else if (name.Length > 0 && tranCount > 0) Raw("ROLLBACK TO SAVEPOINT " + Emitter.Name(name));
                    else Rollback();
                    if (again) Begin();
                    break;
                }
            case 9: Raw("SAVEPOINT " + Emitter.Name(r.BVarchar())); break;
            // Only begin, commit, rollback and save requests are handled; SQL Server also serves
            // the distributed-transaction requests of this message type.
            default: throw new SqlErr(50000, $"Transaction manager request {type} is not supported by this stand-in.");
        }
        w.Done(0xFD, 0, 0, 0);
    }
}
