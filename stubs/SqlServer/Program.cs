// Stand-in for SQL Server, for this project's tests and start scripts: a TDS server on
// 127.0.0.1:1433 that parses the T-SQL it receives (Microsoft.SqlServer.TransactSql.ScriptDom),
// rewrites it to PostgreSQL and runs it there (one PostgreSQL database per catalog).
// Usage: dotnet SqlServer.dll [--port 1433] [--pghost 127.0.0.1] [--pgport 5432] [--pguser postgres]
// (or the environment variables SQLSTANDIN_PORT, PGHOST, PGPORT, PGUSER, PGPASSWORD).
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
    static string host = Env("PGHOST", "127.0.0.1"), user = Env("PGUSER", "postgres"), pass = Env("PGPASSWORD", "");
    static int pgPort = int.Parse(Env("PGPORT", "5432")), port = int.Parse(Env("SQLSTANDIN_PORT", "1433"));
    public static bool Verbose = Environment.GetEnvironmentVariable("SQLSTANDIN_LOG") == "1";

    static string Env(string n, string d) => Environment.GetEnvironmentVariable(n) is { Length: > 0 } v ? v : d;

    public static string PgConn(string db) =>
        $"Host={host};Port={pgPort};Username={user};Password={pass};Database={db};Include Error Detail=true;Timeout=30;Command Timeout=0";

    static void Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i += 2)
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--pghost": host = args[i + 1]; break;
                case "--pgport": pgPort = int.Parse(args[i + 1]); break;
                case "--pguser": user = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); Environment.Exit(2); break;
            }
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, PostgreSQL at {host}:{pgPort} as {user}");
        while (true)
        {
            var c = l.AcceptTcpClient();
            c.NoDelay = true;
            new Thread(() => { using (c) new Session(c.GetStream(), c.Client).Serve(); }) { IsBackground = true }.Start();
        }
    }
}
