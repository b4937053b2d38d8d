// The T-SQL interpreter of the SQL Server stand-in: runs each statement of a batch, procedure
// or EXEC string against the session's PostgreSQL connection. Control flow, variables, procedures
// and transactions live here; each query is rewritten by Emitter and run in PostgreSQL.
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

class Var { public TType T; public object V; }
class Result { public List<string> Names = new(), Types = new(); public List<object[]> Rows = new(); public int Affected; }
class ReturnEx(object v) : Exception { public object V = v; }
class BreakEx : Exception { }
class ContinueEx : Exception { }
class AttentionEx : Exception { }

partial class Session
{
    NpgsqlConnection pg;
    Tok w = new();
    public string Catalog = "master";
    int tranCount;
    long tranId;
    bool nocount;
    long rowcount;
    public object ScopeIdentity;
    SqlErr lastErr;
    Dictionary<string, Var> vars = new(StringComparer.OrdinalIgnoreCase);
    int inProc, nest;
    List<string> temps = new();   // temp tables and table variables to drop when the current scope ends
    readonly Dictionary<string, string> identCache = new();
    static readonly Dictionary<string, TSqlScript> parsed = new();

    public Var Lookup(string name) =>
        vars.TryGetValue(name, out var v) ? v : throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");

    public static TSqlScript Parse(string text)
    {
        lock (parsed) if (parsed.TryGetValue(text, out var s)) return s;
        var f = (TSqlScript)new TSql170Parser(true).Parse(new StringReader(text), out var errs);
        if (errs.Count > 0) throw new SqlErr(102, $"Incorrect syntax near line {errs[0].Line}: {errs[0].Message}");
        lock (parsed) { if (parsed.Count > 500) parsed.Clear(); parsed[text] = f; }
        return f;
    }

    // ---------- running SQL in PostgreSQL ----------

    void Raw(string sql) { using var c = new NpgsqlCommand(sql, pg); c.ExecuteNonQuery(); }

    /// <summary>Runs one PostgreSQL statement; inside a transaction a savepoint keeps the transaction usable after an error, as in SQL Server.</summary>
    Result Run(string sql, List<NpgsqlParameter> ps = null)
    {
        if (io.Interrupted()) throw new AttentionEx();
        bool sp = tranCount > 0;
        if (Program.Verbose) Console.WriteLine("  PG: " + sql);
        if (sp) Raw("SAVEPOINT _hk");
        try
        {
            var res = new Result();
            using (var c = new NpgsqlCommand(sql, pg))
            {
                if (ps != null) foreach (var p in ps) c.Parameters.Add(p);
                using var r = c.ExecuteReader();
                for (int i = 0; i < r.FieldCount; i++) { res.Names.Add(r.GetName(i)); res.Types.Add(r.GetDataTypeName(i)); }
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    res.Rows.Add(row);
                }
                r.Close();
                res.Affected = r.RecordsAffected;
            }
            if (sp) Raw("RELEASE SAVEPOINT _hk");
            return res;
        }
        catch (PostgresException e)
        {
            if (sp) Raw("ROLLBACK TO SAVEPOINT _hk");
            throw Map(e);
        }
    }

    static SqlErr Map(PostgresException e)
    {
        string Q(int i) { var m = Regex.Matches(e.MessageText, "\"([^\"]*)\""); return m.Count > i ? m[i].Groups[1].Value : ""; }
        return e.SqlState switch
        {
            "42P01" => new SqlErr(208, $"Invalid object name '{Q(0)}'."),
            "42703" => new SqlErr(207, $"Invalid column name '{Q(0)}'."),
            "23505" => new SqlErr(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint '{e.ConstraintName}'. Cannot insert duplicate key in object 'dbo.{e.TableName}'. {e.Detail}"),
            "23503" => new SqlErr(547, $"The statement conflicted with the FOREIGN KEY constraint \"{e.ConstraintName}\". The conflict occurred in table \"dbo.{e.TableName}\". {e.Detail}"),
            "23502" => new SqlErr(515, $"Cannot insert the value NULL into column '{e.ColumnName}', table 'dbo.{e.TableName}'; column does not allow nulls. INSERT fails."),
            "23514" => new SqlErr(547, $"The statement conflicted with the CHECK constraint \"{e.ConstraintName}\"."),
            "42P07" or "42710" => new SqlErr(2714, $"There is already an object named '{Q(0)}' in the database."),
            "42P04" => new SqlErr(1801, $"Database '{Q(0)}' already exists. Choose a different database name."),
            "3D000" => new SqlErr(911, $"Database '{Q(0)}' does not exist. Make sure that the name is entered correctly."),
            "22P02" or "22007" or "22008" => new SqlErr(245, "Conversion failed: " + e.MessageText),
            "22012" => new SqlErr(8134, "Divide by zero error encountered."),
            "22001" => new SqlErr(8152, "String or binary data would be truncated."),
            "22003" => new SqlErr(8115, "Arithmetic overflow error: " + e.MessageText),
            "40P01" => new SqlErr(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction."),
            "42601" => new SqlErr(102, "Incorrect syntax: " + e.MessageText),
            "42883" => new SqlErr(402, "Unsupported function or operand types: " + e.MessageText),
            _ => new SqlErr(50000, e.MessageText + (e.Detail != null ? " " + e.Detail : "")),
        };
    }

    object Scalar(string sql, List<NpgsqlParameter> ps = null)
    {
        var r = Run(sql, ps);
        return r.Rows.Count > 0 ? r.Rows[0][0] : null;
    }

    public object Eval(ScalarExpression e, TType t = null)
    {
        if (e is StringLiteral s && (t == null || t.IsString)) return s.Value;
        if (e is NullLiteral) return null;
        if (e is IntegerLiteral il && t == null && int.TryParse(il.Value, out var iv)) return iv;
        var em = new Emitter(this);
        var sql = em.Sql(e);
        return Coerce(Scalar(t == null ? "SELECT " + sql : $"SELECT CAST(({sql}) AS {Emitter.PgType(t)})", em.Ps), t);
    }

    bool EvalBool(BooleanExpression b)
    {
        var em = new Emitter(this);
        return Scalar($"SELECT CASE WHEN {em.Sql(b)} THEN 1 ELSE 0 END", em.Ps) is 1;
    }

    static object Coerce(object v, TType t)
    {
        if (v == null || t == null) return v;
        return t.N switch
        {
            "bit" => Convert.ToBoolean(v),
            "tinyint" => Convert.ToByte(v),
            "smallint" => Convert.ToInt16(v),
            "int" => Convert.ToInt32(v),
            "bigint" => Convert.ToInt64(v),
            "decimal" or "numeric" or "money" or "smallmoney" => Convert.ToDecimal(v),
            "float" => Convert.ToDouble(v),
            "real" => Convert.ToSingle(v),
            "datetime" or "smalldatetime" or "datetime2" or "date" or "datetimeoffset" => Tok.ToDateTime(v),
            "uniqueidentifier" => v is Guid ? v : Guid.Parse(v.ToString()),
            "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => v,
            "time" => v,
            _ => Tok.Str(v),
        };
    }

    public string Global(string name, Emitter e, bool pl)
    {
        switch (name.ToLowerInvariant())
        {
            case "@@rowcount": return pl ? "0" : e.Param(new("int"), (int)rowcount);
            case "@@identity": return pl ? "NULL" : e.Param(new("decimal", 0, 38), ScopeIdentity);
            case "@@trancount": return pl ? "1" : e.Param(new("int"), tranCount);
            case "@@error": return pl ? "0" : e.Param(new("int"), lastErr?.Number ?? 0);
            // @@SPID gives the PostgreSQL backend process id here, not a SQL Server session id.
            case "@@spid": return "pg_backend_pid()";
            case "@@version": return "'Microsoft SQL Server 2012 (SP1) - 11.0.3128.0 (stand-in over PostgreSQL)'";
            case "@@servername" or "@@servicename": return "'HK'";
            case "@@language": return "'us_english'";
            // @@DATEFIRST is always 7 in this stub; SQL Server reports the value set by SET
            // DATEFIRST.
            case "@@datefirst": return "7";
            // @@FETCH_STATUS is always -1 here, whatever fetches ran; SQL Server gives the status
            // of the last FETCH.
            case "@@fetch_status": return "-1";
            case "@@max_precision": return "38";
            default: throw new SqlErr(50000, $"{name} is not supported by this stand-in.");
        }
    }

    public string ErrorFunc(string n, Emitter e) => n switch
    {
        "error_message" => e.Param(new("nvarchar"), lastErr?.Message),
        "error_number" => e.Param(new("int"), lastErr?.Number),
        "error_severity" => e.Param(new("int"), lastErr == null ? null : (int)lastErr.Class),
        "error_state" or "error_line" => e.Param(new("int"), lastErr == null ? null : 1),
        _ => "NULL",
    };

    public string IdentityColumn(string table)
    {
        var key = Catalog + "." + table;
        if (identCache.TryGetValue(key, out var c)) return c;
        using var cmd = new NpgsqlCommand("SELECT attname::text FROM pg_attribute WHERE attrelid = to_regclass($1) AND attidentity <> ''", pg);
        cmd.Parameters.Add(new NpgsqlParameter { Value = Emitter.Name(table) });
        return identCache[key] = cmd.ExecuteScalar() as string;
    }

    /// <summary>The columns an INSERT without a column list fills, as in SQL Server all but the identity column; null when the table has none.</summary>
    public string InsertColumns(string table)
    {
        if (table == null || IdentityColumn(table) == null) return null;
        using var cmd = new NpgsqlCommand("SELECT string_agg(quote_ident(attname), ', ' ORDER BY attnum) FROM pg_attribute WHERE attrelid = to_regclass($1) AND attnum > 0 AND NOT attisdropped AND attidentity = ''", pg);
        cmd.Parameters.Add(new NpgsqlParameter { Value = Emitter.Name(table) });
        return cmd.ExecuteScalar() as string;
    }

    // ---------- statements ----------

    void Done(ushort cmd, long count, bool hasCount = true) =>
        w.Done((byte)(inProc > 0 ? 0xFF : 0xFD), (ushort)(nocount || !hasCount ? 0 : Tok.COUNT), cmd, count);

    public void RunBatch(string text)
    {
        foreach (var b in Parse(text).Batches)
        {
            try { ExecList(b.Statements); }
            catch (ReturnEx) { }
        }
    }

    /// <summary>Runs a procedure body or EXEC string; the temp tables it creates go when it ends.</summary>
    void Scoped(Action a)
    {
        var keep = temps;
        var nc = nocount;
        temps = new();
        nest++;
        try { a(); }
        finally
        {
            nest--;
            nocount = nc;
            DropTemps();
            temps = keep;
        }
    }

    public void DropTemps()
    {
        foreach (var t in temps) try { Run("DROP TABLE IF EXISTS " + Emitter.Name(t)); } catch (SqlErr) { }
        temps.Clear();
    }

    void ExecList(IEnumerable<TSqlStatement> l) { foreach (var s in l) Exec(s); }
    void ExecList(StatementList l) { if (l != null) ExecList(l.Statements); }

    void Exec(TSqlStatement st)
    {
        switch (st)
        {
            case SelectStatement s: Select(s); break;
            case InsertStatement or UpdateStatement or DeleteStatement: Dml((DataModificationStatement)st); break;
            case DeclareVariableStatement d:
                foreach (var e in d.Declarations)
                {
                    var t = Emitter.TypeOf(e.DataType);
                    vars[e.VariableName.Value] = new Var { T = t, V = e.Value == null ? null : Eval(e.Value, t) };
                }
                break;
            case SetVariableStatement sv:
                {
                    var v = Lookup(sv.Variable.Name);
                    if (sv.AssignmentKind == AssignmentKind.Equals) { v.V = Eval(sv.Expression, v.T); break; }
                    var em = new Emitter(this);
                    var op = sv.AssignmentKind switch { AssignmentKind.AddEquals => "+", AssignmentKind.SubtractEquals => "-", AssignmentKind.MultiplyEquals => "*", _ => "/" };
                    var sql = $"SELECT CAST(({em.Param(v.T, v.V)} {op} ({em.Sql(sv.Expression)})) AS {Emitter.PgType(v.T)})";
                    v.V = Coerce(Scalar(sql, em.Ps), v.T);
                    break;
                }
            case IfStatement i:
                if (EvalBool(i.Predicate)) Exec(i.ThenStatement);
                else if (i.ElseStatement != null) Exec(i.ElseStatement);
                break;
            case WhileStatement wh:
                for (int n = 0; EvalBool(wh.Predicate); n++)
                {
                    // SQL Server puts no cap on WHILE iterations; this stub fails the loop with
                    // error 50000 after a million passes.
                    if (n > 1000000) throw new SqlErr(50000, "WHILE loop ran more than a million times.");
                    try { Exec(wh.Statement); }
                    catch (BreakEx) { break; }
                    catch (ContinueEx) { }
                }
                break;
            case BreakStatement: throw new BreakEx();
            case ContinueStatement: throw new ContinueEx();
            case BeginEndBlockStatement b: ExecList(b.StatementList); break;
            case TryCatchStatement tc:
                try { ExecList(tc.TryStatements); }
                catch (SqlErr e) { lastErr = e; ExecList(tc.CatchStatements); }
                break;
            case ReturnStatement r: throw new ReturnEx(r.Expression == null ? 0 : Eval(r.Expression, new("int")));
            case PrintStatement p: w.Message(false, 0, 0, Tok.Str(Eval(p.Expression) ?? "")); break;
            case RaiseErrorStatement re:
                {
                    var msg = Tok.Str(Eval(re.FirstParameter) ?? "");
                    int k = 0;
                    var args = re.OptionalParameters.Select(a => Tok.Str(Eval(a) ?? "(null)")).ToList();
                    // Each format specification is replaced by the argument's plain text, with
                    // width, precision and flags ignored, and the state argument is never used;
                    // SQL Server applies the printf-style formatting and looks up a numeric first
                    // argument as a message id.
                    msg = Regex.Replace(msg, @"%[-+ 0#]*\d*(\.\d+)?[sdiuxXo]", m => k < args.Count ? args[k++] : m.Value);
                    var sev = Convert.ToInt32(Eval(re.SecondParameter));
                    if (sev <= 10) w.Message(false, 50000, (byte)sev, msg);
                    else throw new SqlErr(50000, msg, (byte)Math.Min((int)sev, 16));
                    break;
                }
            case ThrowStatement th:
                if (th.ErrorNumber == null) throw lastErr ?? new SqlErr(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                // Any error number is accepted here; SQL Server rejects THROW numbers below 50000
                // with an error of its own.
                throw new SqlErr(Convert.ToInt32(Eval(th.ErrorNumber)), Tok.Str(Eval(th.Message)));
            case ExecuteStatement ex: Execute(ex.ExecuteSpecification); break;
            case BeginTransactionStatement: Begin(); break;
            case CommitTransactionStatement: Commit(); break;
            case RollbackTransactionStatement rb:
                if (rb.Name != null && tranCount > 0) Raw("ROLLBACK TO SAVEPOINT " + Emitter.Name(rb.Name.Value));
                else Rollback();
                break;
            case SaveTransactionStatement sv: Raw("SAVEPOINT " + Emitter.Name(sv.Name.Value)); break;
            case UseStatement u: Use(u.DatabaseName.Value); break;
            case PredicateSetStatement ps:
                // Only NOCOUNT takes effect; other options such as XACT_ABORT, ANSI_NULLS or
                // QUOTED_IDENTIFIER are accepted and ignored, while SQL Server applies them.
                if (ps.Options.HasFlag(SetOptions.NoCount)) nocount = ps.IsOn;
                break;
            // SQL Server, in contrast, rejects an explicit value for an identity column unless
            // IDENTITY_INSERT is ON for that table.
            case SetIdentityInsertStatement: break; // explicit identity values are always accepted
            // These statements are accepted and change nothing here; in SQL Server they set the
            // isolation level, limit rows (SET ROWCOUNT), alter database settings, and manage
            // logins, users and permissions.
            case SetTransactionIsolationLevelStatement or SetOnOffStatement or SetRowCountStatement
                or AlterTableConstraintModificationStatement or CheckpointStatement or SetCommandStatement
                or AlterDatabaseStatement or SecurityStatement or CreateUserStatement or CreateLoginStatement: break;
            case ProcedureStatementBody pb: SaveProc(pb); break;
            case DropProcedureStatement dp:
                foreach (var o in dp.Objects)
                    if (Run("DELETE FROM _tsql_objects WHERE name = $1 AND type = 'P'", [new() { Value = o.BaseIdentifier.Value }]).Affected == 0 && !dp.IsIfExists)
                        throw new SqlErr(3701, $"Cannot drop the procedure '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.");
                break;
            case TriggerStatementBody tb: CreateTrigger(tb); break;
            case DropTriggerStatement dt: foreach (var o in dt.Objects) DropTrigger(o.BaseIdentifier.Value, dt.IsIfExists); break;
            case CreateDatabaseStatement cd: CreateDatabase(cd.DatabaseName.Value); break;
            case DropDatabaseStatement dd: foreach (var d in dd.Databases) DropDatabase(d.Value, dd.IsIfExists); break;
            // Table variables are backed by PostgreSQL tables, so a ROLLBACK undoes changes to
            // them; SQL Server table variables keep their rows through a rollback.
            case DeclareTableVariableStatement tv:
                Run($"DROP TABLE IF EXISTS {Emitter.Name(tv.Body.VariableName.Value)}");
                Ddl(CreateTable(tv.Body.VariableName.Value, tv.Body.Definition, true));
                temps.Add(tv.Body.VariableName.Value);
                break;
            default:
                Ddl(DdlSql(st) ?? throw new SqlErr(50000, $"{st.GetType().Name} is not supported by this stand-in."));
                if (st is CreateTableStatement ct && ct.SchemaObjectName.BaseIdentifier.Value.StartsWith('#') && nest > 0) temps.Add(ct.SchemaObjectName.BaseIdentifier.Value);
                break;
        }
    }

    void Ddl(IEnumerable<string> sqls)
    {
        identCache.Clear();
        foreach (var s in sqls) Run(s);
    }

    /// <summary>Display names of a query's result columns as SQL Server gives them (aliases keep their case).</summary>
    static List<string> DisplayNames(QueryExpression q)
    {
        while (q is BinaryQueryExpression b) q = b.FirstQueryExpression;
        while (q is QueryParenthesisExpression p) q = p.QueryExpression;
        if (q is not QuerySpecification qs || qs.SelectElements.Any(e => e is not SelectScalarExpression)) return null;
        return qs.SelectElements.Cast<SelectScalarExpression>().Select(e => e.ColumnName?.Value ??
            (e.Expression is ColumnReferenceExpression c && c.MultiPartIdentifier != null ? c.MultiPartIdentifier.Identifiers[^1].Value : "")).ToList();
    }

    void Select(SelectStatement s)
    {
        var em = new Emitter(this);
        var sql = em.Sql(s, s.OptimizerHints.Count > 0 ? s.QueryExpression.LastTokenIndex : -1);
        if (s.Into != null && s.Into.BaseIdentifier.Value.StartsWith('#'))
        {
            sql = sql.Replace(" INTO \"#", " INTO TEMP \"#");
            if (nest > 0) temps.Add(s.Into.BaseIdentifier.Value);
        }
        var r = Run(sql, em.Ps);
        var qs = s.QueryExpression as QuerySpecification;
        if (qs != null && qs.SelectElements.Any(e => e is SelectSetVariable))
        {
            if (r.Rows.Count > 0)
                for (int i = 0; i < qs.SelectElements.Count; i++)
                    if (qs.SelectElements[i] is SelectSetVariable sv) { var v = Lookup(sv.Variable.Name); v.V = Coerce(r.Rows[^1][i], v.T); }
            rowcount = r.Rows.Count;
            return;
        }
        if (s.Into != null) { rowcount = r.Affected; Done(Tok.SELECT, rowcount); return; }
        SendRows(r, DisplayNames(s.QueryExpression));
        rowcount = r.Rows.Count;
        Done(Tok.SELECT, rowcount);
    }

    void SendRows(Result r, List<string> names)
    {
        if (names?.Count != r.Names.Count) names = r.Names;
        var cols = r.Names.Select((n, i) => w.ColFor(names[i], r.Types[i], r.Rows, i)).ToList();
        w.ColMetadata(cols);
        foreach (var row in r.Rows) w.Row(cols, row);
    }

    void Dml(DataModificationStatement st)
    {
        var em = new Emitter(this);
        var sql = em.Sql(st);
        var spec = st switch { InsertStatement i => (DataModificationSpecification)i.InsertSpecification, UpdateStatement u => u.UpdateSpecification, _ => ((DeleteStatement)st).DeleteSpecification };
        var target = (spec.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value ?? (spec.Target as VariableTableReference)?.Variable.Name;
        var output = spec.OutputClause?.SelectColumns ?? spec.OutputIntoClause?.SelectColumns;
        string idc = st is InsertStatement && target != null ? IdentityColumn(target) : null;
        if (output != null)
        {
            sql += " RETURNING " + string.Join(", ", output.Select(c => c is SelectScalarExpression { Expression: ColumnReferenceExpression cr } se
                ? Emitter.Name(cr.MultiPartIdentifier.Identifiers[^1].Value) + (se.ColumnName != null ? " AS " + Emitter.Name(se.ColumnName.Value) : "")
                : throw new SqlErr(50000, "Only columns are supported in OUTPUT by this stand-in.")));
            if (spec.OutputIntoClause is { } oi)
            {
                var into = new Emitter(this).Sql(oi.IntoTable);
                var cols = oi.IntoTableColumns.Count > 0 ? "(" + string.Join(", ", oi.IntoTableColumns.Select(c => Emitter.Name(c.MultiPartIdentifier.Identifiers[^1].Value))) + ")" : "";
                sql = $"WITH _o AS ({sql}) INSERT INTO {into} {cols} SELECT * FROM _o";
            }
            idc = null;
        }
        else if (idc != null) sql += " RETURNING " + Emitter.Name(idc);
        var r = Run(sql, em.Ps);
        rowcount = idc != null || spec.OutputClause != null ? r.Rows.Count : r.Affected;
        if (idc != null && r.Rows.Count > 0) ScopeIdentity = Convert.ToDecimal(r.Rows[^1][0]);
        if (idc != null && ((InsertStatement)st).InsertSpecification.Columns.Any(c => string.Equals(c.MultiPartIdentifier.Identifiers[^1].Value, idc, StringComparison.OrdinalIgnoreCase)))
            Run($"SELECT setval(pg_get_serial_sequence($1, $2), greatest(coalesce(max({Emitter.Name(idc)}), 0) + 1, 1), false) FROM {Emitter.Name(target)}",
                [new() { Value = Emitter.Name(target) }, new() { Value = idc }]);
        if (spec.OutputClause != null) SendRows(r, null);
        Done(st switch { InsertStatement => Tok.INSERT, UpdateStatement => Tok.UPDATE, _ => Tok.DELETE }, rowcount);
    }

    // ---------- EXEC, procedures, sp_executesql ----------

    void Execute(ExecuteSpecification es)
    {
        switch (es.ExecutableEntity)
        {
            case ExecutableStringList sl:
                {
                    var text = string.Concat(sl.Strings.Select(s => Tok.Str(Eval(s) ?? "")));
                    var keep = vars;
                    vars = new(StringComparer.OrdinalIgnoreCase);
                    try { Scoped(() => RunBatch(text)); } finally { vars = keep; }
                    break;
                }
            case ExecutableProcedureReference pr:
                {
                    var name = pr.ProcedureReference.ProcedureReference?.Name.BaseIdentifier.Value
                        ?? Tok.Str(Lookup(pr.ProcedureReference.ProcedureVariable.Name).V);
                    var args = pr.Parameters.Select(p =>
                    {
                        var val = p.ParameterValue is VariableReference vr ? Lookup(vr.Name) : new Var { V = Eval(p.ParameterValue) };
                        return (name: p.Variable?.Name, t: val.T, v: val.V, output: p.IsOutput);
                    }).ToList();
                    var outs = new List<(string, TType, object, int arg)>();
                    int status;
                    inProc++;
                    try { status = Call(name, args, outs); }
                    finally { inProc--; }
                    foreach (var o in outs)
                        if (o.arg >= 0 && args[o.arg].output && pr.Parameters[o.arg].ParameterValue is VariableReference vr)
                        { var v = Lookup(vr.Name); v.V = Coerce(o.Item3, v.T); }
                    if (es.Variable != null) Lookup(es.Variable.Name).V = status;
                    break;
                }
            default: throw new SqlErr(50000, "This form of EXEC is not supported by this stand-in.");
        }
    }

    /// <summary>Calls a stored procedure (or sp_executesql); returns its RETURN status and fills outs with its output parameters.</summary>
    int Call(string name, List<(string name, TType t, object v, bool output)> args, List<(string, TType, object, int arg)> outs)
    {
        var keep = vars;
        vars = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            IList<TSqlStatement> body;
            int off = 0;
            var decl = new List<(string name, TType t, ScalarExpression def, bool output)>();
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                if (args.Count == 0) throw new SqlErr(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                body = Parse(Tok.Str(args[0].v)).Batches.SelectMany(b => b.Statements).ToList();
                if (args.Count > 1 && args[1].v is string d && d.Trim().Length > 0)
                {
                    var ps = (CreateProcedureStatement)Parse("CREATE PROCEDURE p " + d + " AS RETURN").Batches[0].Statements[0];
                    decl.AddRange(ps.Parameters.Select(p => (p.VariableName.Value, Emitter.TypeOf(p.DataType), p.Value, p.Modifier == ParameterModifier.Output)));
                }
                args = args.Skip(2).ToList();
                off = 2;
            }
            else
            {
                var def = Scalar("SELECT def FROM _tsql_objects WHERE name = $1 AND type = 'P'", [new() { Value = name }]) as string
                    ?? throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
                var pb = (ProcedureStatementBody)Parse(def).Batches[0].Statements[0];
                decl.AddRange(pb.Parameters.Select(p => (p.VariableName.Value, Emitter.TypeOf(p.DataType), p.Value, p.Modifier == ParameterModifier.Output)));
                body = pb.StatementList?.Statements ?? new List<TSqlStatement>();
            }
            // Arguments whose names match no declared parameter are ignored here, while SQL Server
            // fails the call with an error for them.
            var argOf = new int[decl.Count];
            for (int i = 0; i < decl.Count; i++)
            {
                var (pn, t, def, _) = decl[i];
                int k = args.FindIndex(a => string.Equals(a.name, pn, StringComparison.OrdinalIgnoreCase));
                if (k < 0 && i < args.Count && args[i].name == null) k = i;
                object v;
                if (k >= 0) v = Coerce(args[k].v, t);
                else if (def != null) v = Eval(def, t);
                else throw new SqlErr(201, $"Procedure or function '{name}' expects parameter '{pn}', which was not supplied.");
                vars[pn] = new Var { T = t, V = v };
                argOf[i] = k < 0 ? -1 : k + off;
            }
            int status = 0;
            try { Scoped(() => ExecList(body)); }
            catch (ReturnEx r) { status = Convert.ToInt32(r.V ?? 0); }
            for (int i = 0; i < decl.Count; i++)
                if (decl[i].output) outs.Add((decl[i].name, decl[i].t, vars[decl[i].name].V, argOf[i]));
            return status;
        }
        finally { vars = keep; }
    }

    void SaveProc(ProcedureStatementBody pb)
    {
        var name = pb.ProcedureReference.Name.BaseIdentifier.Value;
        var toks = pb.ScriptTokenStream;
        var text = new StringBuilder();
        for (int i = pb.FirstTokenIndex; i <= pb.LastTokenIndex; i++) text.Append(toks[i].Text);
        var def = text.ToString();
        if (pb is AlterProcedureStatement) def = Regex.Replace(def, @"^\s*ALTER", "CREATE", RegexOptions.IgnoreCase);
        var upsert = pb is CreateProcedureStatement ? "" : " ON CONFLICT (name) DO UPDATE SET def = EXCLUDED.def";
        Run("INSERT INTO _tsql_objects (name, type, def) VALUES ($1, 'P', $2)" + upsert, [new() { Value = name }, new() { Value = def }]);
    }

    // ---------- transactions ----------

    byte[] Descriptor() => BitConverter.GetBytes(tranId);

    public void Begin()
    {
        if (tranCount++ > 0) return;
        Raw("BEGIN");
        tranId++;
        w.EnvChange(8, Descriptor(), Array.Empty<byte>());
    }

    public void Commit()
    {
        if (tranCount == 0) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount > 0) return;
        try { Raw("COMMIT"); }
        catch (PostgresException e) { w.EnvChange(9, Array.Empty<byte>(), Descriptor()); throw Map(e); }
        w.EnvChange(9, Array.Empty<byte>(), Descriptor());
    }

    public void Rollback()
    {
        if (tranCount == 0) throw new SqlErr(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        Raw("ROLLBACK");
        w.EnvChange(10, Array.Empty<byte>(), Descriptor());
    }
}
