// Runs a T-SQL script (batches separated by GO lines) against the SQL Server at 127.0.0.1,
// as sqlcmd would; used by the start script to create the catalogs. Usage: runsql.exe DATABASE FILE
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

static class RunSql
{
    static int Main(string[] args)
    {
        var cs = "Data Source=127.0.0.1,1433;Initial Catalog=" + args[0] + ";User ID=hk;Password=hk;Pooling=false";
        using (var con = new SqlConnection(cs))
        {
            con.Open();
            foreach (var batch in Regex.Split(File.ReadAllText(args[1]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0) continue;
                using (var cmd = new SqlCommand(batch, con) { CommandTimeout = 300 })
                    cmd.ExecuteNonQuery();
            }
        }
        return 0;
    }
}
