// T-SQL to PostgreSQL rewriting for the SQL Server stand-in: each ScriptDom fragment is written
// back token by token, with the nodes that differ between the dialects rewritten on the way.
// Identifiers become lower-case quoted names; variables become $n parameters (or PL/pgSQL
// variables inside triggers).
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using NpgsqlTypes;
using System.Text;

namespace SqlServerStandIn;

class Emitter
{
    readonly Session S;
    readonly bool pl;                // PL/pgSQL (trigger body) mode
    public HashSet<string> Pseudo;   // pl mode: transition tables that exist (inserted/deleted)
    public List<NpgsqlParameter> Ps = new();
    readonly Dictionary<TSqlFragment, int> order = new();
    readonly Dictionary<(IList<TSqlParserToken>, int), List<TSqlFragment>> starts = new();
    StringBuilder sb = new();
    readonly HashSet<TSqlFragment> bare = new();   // variables assigned straight to a column: typed by the column

    public Emitter(Session s, bool plMode = false) { S = s; pl = plMode; }

    class Indexer(Emitter e) : TSqlFragmentVisitor
    {
        public override void Visit(TSqlFragment n)
        {
            if (e.order.ContainsKey(n) || n.FirstTokenIndex < 0) return;
            e.order[n] = e.order.Count;
            var k = (n.ScriptTokenStream, n.FirstTokenIndex);
            if (!e.starts.TryGetValue(k, out var l)) e.starts[k] = l = new();
            l.Add(n);
        }
    }

    /// <summary>PostgreSQL text of a fragment.</summary>
    public string Sql(TSqlFragment f, int last = -1, int first = -1)
    {
        if (!order.ContainsKey(f)) f.Accept(new Indexer(this));
        var keep = sb;
        sb = new StringBuilder();
        if (last >= 0) Range(first >= 0 ? first : f.FirstTokenIndex, last, f); else F(f);
        var r = sb.ToString();
        sb = keep;
        return r.Trim();
    }

    void W(string s) => sb.Append(s);

    void F(TSqlFragment f)
    {
        if (f == null) return;
        if (!Handle(f)) Range(f.FirstTokenIndex, f.LastTokenIndex, f);
    }

    void List<T>(IEnumerable<T> l, string sep = ", ") where T : TSqlFragment
    {
        bool first = true;
        foreach (var x in l) { if (!first) W(sep); first = false; F(x); }
    }

    /// <summary>Writes tokens a..b of self's stream; nested nodes that need rewriting are handed to Handle.</summary>
    void Range(int a, int b, TSqlFragment self)
    {
        var T = self.ScriptTokenStream;
        int me = order.TryGetValue(self, out var o) ? o : -1;
        for (int i = a; i <= b; i++)
        {
            if (starts.TryGetValue((T, i), out var cands))
            {
                TSqlFragment best = null;
                foreach (var c in cands)
                    if (order[c] > me && c.LastTokenIndex <= b && Special(c) && (best == null || order[c] < order[best])) best = c;
                if (best != null) { Handle(best); i = best.LastTokenIndex; continue; }
            }
            var t = T[i];
            switch (t.TokenType)
            {
                case TSqlTokenType.WhiteSpace: case TSqlTokenType.SingleLineComment: case TSqlTokenType.MultilineComment:
                    if (sb.Length > 0 && sb[^1] != ' ') W(" ");
                    break;
                case TSqlTokenType.Semicolon: break;
                case TSqlTokenType.UnicodeStringLiteral: W(t.Text[1..]); break;
                case TSqlTokenType.QuotedIdentifier: W(Name(t.Text.Trim('[', ']', '"'))); break;
                default: W(t.Text); break;
            }
        }
    }

    static bool Special(TSqlFragment f) => f switch
    {
        QuerySpecification q => q.TopRowFilter != null,
        UnqualifiedJoin u => u.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin,
        Identifier or SchemaObjectName or VariableReference or GlobalVariableExpression or FunctionCall or ConvertCall
            or CastCall or TryCastCall or TryConvertCall or DataTypeReference or TopRowFilter or NamedTableReference
            or ExpressionWithSortOrder or LikePredicate or AssignmentSetClause or InsertSpecification or DeleteSpecification
            or IIfCall or IdentifierOrValueExpression or SelectSetVariable or StringLiteral or BinaryLiteral
            or ParameterlessCall or VariableTableReference or ExistsPredicate or UpdateSpecification => true,
        _ => false,
    };

    public static string Name(string n) => "\"" + n.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

    bool Handle(TSqlFragment f)
    {
        switch (f)
        {
            case Identifier id: W(Name(id.Value)); return true;
            case IdentifierOrValueExpression iv: W(Name(iv.Value)); return true;
            case StringLiteral s: W(Lit(s.Value)); return true;
            case BinaryLiteral bl: W("'\\x" + bl.Value[2..] + "'::bytea"); return true;
            case SchemaObjectName so:
                {
                    var sch = so.SchemaIdentifier?.Value.ToLowerInvariant();
                    // Every schema other than sys and information_schema is dropped and only the
                    // base name is written, so dbo.t and other.t reach the same PostgreSQL table,
                    // unlike SQL Server, where each schema has its own objects.
                    if (sch is "sys" or "information_schema") W(sch == "sys" ? "sys." : "_info.");
                    W(Name(so.BaseIdentifier.Value));
                    return true;
                }
            case VariableReference v: W(Var(v.Name, bare.Contains(v))); return true;
            case GlobalVariableExpression g: W(S.Global(g.Name, this, pl)); return true;
            case ParameterlessCall pc:
                // Every parameterless call except CURRENT_TIMESTAMP (CURRENT_USER, SESSION_USER,
                // SYSTEM_USER, USER) yields the fixed name 'dbo', not the caller's real login or
                // user.
                W(pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "localtimestamp" : "'dbo'");
                return true;
            case FunctionCall fc: Func(fc); return true;
            case CastCall c: Cast(c.Parameter, TypeOf(c.DataType)); return true;
            case TryCastCall c: Cast(c.Parameter, TypeOf(c.DataType)); return true;
            case ConvertCall c: Convert(c.DataType, c.Parameter, c.Style); return true;
            case TryConvertCall c: Convert(c.DataType, c.Parameter, c.Style); return true;
            case DataTypeReference d: W(PgType(d)); return true;
            case TopRowFilter: return true;
            case QuerySpecification q when q.TopRowFilter != null:
                Range(q.FirstTokenIndex, q.LastTokenIndex, q);
                // TOP ... PERCENT writes no LIMIT, so all rows come back, where SQL Server returns
                // only that share of them.
                if (!q.TopRowFilter.Percent) { W(" LIMIT ("); F(q.TopRowFilter.Expression); W(")"); }
                return true;
            case NamedTableReference nt:
                {
                    var n = nt.SchemaObject.BaseIdentifier.Value.ToLowerInvariant();
                    if (pl && n is "inserted" or "deleted" && !Pseudo.Contains(n))
                        W($"(SELECT * FROM {Pseudo.First()} WHERE false)");
                    else F(nt.SchemaObject);
                    if (nt.Alias != null) W(" AS " + Name(nt.Alias.Value));
                    else if (pl && n is "inserted" or "deleted" && !Pseudo.Contains(n)) W(" AS " + n);
                    return true;
                }
            case VariableTableReference vt:
                W(Name(vt.Variable.Name));
                if (vt.Alias != null) W(" AS " + Name(vt.Alias.Value));
                return true;
            case ExpressionWithSortOrder es:
                F(es.Expression);
                W(es.SortOrder == SortOrder.Descending ? " DESC NULLS LAST" : " ASC NULLS FIRST");
                return true;
            case LikePredicate lp:
                // ILIKE keeps % and _ but treats T-SQL bracket classes such as [a-c] or [^0-9] as
                // plain characters, so those patterns match otherwise than in SQL Server.
                W("CAST("); F(lp.FirstExpression); W(" AS text)" + (lp.NotDefined ? " NOT" : "") + " ILIKE CAST(");
                F(lp.SecondExpression); W(" AS text)");
                if (lp.EscapeExpression != null) { W(" ESCAPE "); F(lp.EscapeExpression); }
                return true;
            case UnqualifiedJoin uj:
                F(uj.FirstTableReference);
                W(uj.UnqualifiedJoinType == UnqualifiedJoinType.CrossApply ? " CROSS JOIN LATERAL " : " LEFT JOIN LATERAL ");
                F(uj.SecondTableReference);
                if (uj.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply) W(" ON true");
                return true;
            case AssignmentSetClause a:
                if (a.Column == null) throw new SqlErr(50000, "SET @variable = column = ... is not supported by this stand-in.");
                var col = Name(a.Column.MultiPartIdentifier.Identifiers[^1].Value);
                if (a.NewValue is VariableReference) bare.Add(a.NewValue);
                W(col + " = ");
                if (a.AssignmentKind != AssignmentKind.Equals)
                    W(col + " " + a.AssignmentKind switch { AssignmentKind.AddEquals => "+", AssignmentKind.SubtractEquals => "-", AssignmentKind.MultiplyEquals => "*", _ => "/" } + " ");
                F(a.NewValue);
                return true;
            case InsertSpecification ins:
                W("INSERT INTO "); F(ins.Target);
                if (ins.Columns.Count > 0)
                {
                    W(" (");
                    W(string.Join(", ", ins.Columns.Select(c => Name(c.MultiPartIdentifier.Identifiers[^1].Value))));
                    W(")");
                }
                else if (ins.InsertSource is not ValuesInsertSource { IsDefaultValues: true } && S.InsertColumns(
                    (ins.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value ?? (ins.Target as VariableTableReference)?.Variable.Name) is { } all)
                    W($" ({all})");
                if (ins.InsertSource is ValuesInsertSource vs)
                    foreach (var cv in vs.RowValues.SelectMany(r => r.ColumnValues).OfType<VariableReference>()) bare.Add(cv);
                W(" "); F(ins.InsertSource);
                return true;
            case DeleteSpecification del: Dml("DELETE FROM ", del.Target, null, del.FromClause, del.WhereClause); return true;
            case UpdateSpecification up: Dml("UPDATE ", up.Target, up.SetClauses, up.FromClause, up.WhereClause); return true;
            case IIfCall ii:
                W("CASE WHEN "); F(ii.Predicate); W(" THEN "); F(ii.ThenExpression); W(" ELSE "); F(ii.ElseExpression); W(" END");
                return true;
            case SelectSetVariable sv: F(sv.Expression); return true;
            case ExistsPredicate ep:
                if (!sb.ToString().TrimEnd().EndsWith("EXISTS", StringComparison.OrdinalIgnoreCase)) W("EXISTS ");
                F(ep.Subquery);
                return true;
        }
        return false;
    }

    /// <summary>T-SQL's UPDATE/DELETE alias ... FROM t alias JOIN ... becomes UPDATE t AS alias ... FROM/USING ... WHERE.</summary>
    void Dml(string verb, TableReference targetRef, IList<SetClause> sets, FromClause from, WhereClause where)
    {
        var target = (targetRef as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
        var refs = from?.TableReferences.ToList() ?? new List<TableReference>();
        NamedTableReference hit = null;
        BooleanExpression on = null;
        bool Match(TableReference r) => r is NamedTableReference n && target != null &&
            (string.Equals(n.Alias?.Value, target, StringComparison.OrdinalIgnoreCase) ||
             n.Alias == null && string.Equals(n.SchemaObject.BaseIdentifier.Value, target, StringComparison.OrdinalIgnoreCase));
        for (int i = 0; i < refs.Count && hit == null; i++)
        {
            if (Match(refs[i])) { hit = (NamedTableReference)refs[i]; refs.RemoveAt(i); }
            else if (refs[i] is QualifiedJoin { QualifiedJoinType: QualifiedJoinType.Inner } qj && Match(qj.FirstTableReference))
            { hit = (NamedTableReference)qj.FirstTableReference; on = qj.SearchCondition; refs[i] = qj.SecondTableReference; }
        }
        W(verb);
        if (hit != null) { F(hit.SchemaObject); W(" AS " + Name(hit.Alias?.Value ?? hit.SchemaObject.BaseIdentifier.Value)); }
        else F(targetRef);
        if (sets != null) { W(" SET "); List(sets); }
        if (refs.Count > 0) { W(sets != null ? " FROM " : " USING "); List(refs); }
        if (on != null || where != null)
        {
            W(" WHERE ");
            if (on != null) { W("("); F(on); W(")"); }
            if (on != null && where != null) W(" AND ");
            if (where != null) { W("("); F(where.SearchCondition); W(")"); }
        }
    }

    string Var(string name, bool untyped = false)
    {
        if (pl) return "_v_" + name[1..].ToLowerInvariant();
        var v = S.Lookup(name);
        return Param(v.T, v.V, untyped);
    }

    /// <summary>Adds a typed parameter and returns its placeholder; a NULL string is an untyped NULL, which SQL Server converts to any type.</summary>
    public string Param(TType t, object v, bool untyped = false)
    {
        var (dbt, cast) = NpgType(t);
        if (v == null && dbt == NpgsqlDbType.Text) return "NULL";
        if (untyped && dbt == NpgsqlDbType.Text) (dbt, cast) = (NpgsqlDbType.Unknown, "");
        if (v is byte b) v = (short)b;
        if (v != null && dbt == NpgsqlDbType.Text && v is not string) v = Tok.Str(v);
        Ps.Add(new NpgsqlParameter { Value = v ?? DBNull.Value, NpgsqlDbType = dbt });
        return "$" + Ps.Count + cast;
    }

    static (NpgsqlDbType, string) NpgType(TType t) => t.N switch
    {
        "bit" => (NpgsqlDbType.Boolean, ""),
        "tinyint" or "smallint" => (NpgsqlDbType.Smallint, ""),
        "int" => (NpgsqlDbType.Integer, ""),
        "bigint" => (NpgsqlDbType.Bigint, ""),
        "decimal" or "numeric" or "money" or "smallmoney" => (NpgsqlDbType.Numeric, ""),
        "float" => (NpgsqlDbType.Double, ""),
        "real" => (NpgsqlDbType.Real, ""),
        "datetime" or "smalldatetime" or "datetime2" or "datetimeoffset" => (NpgsqlDbType.Timestamp, ""),
        "date" => (NpgsqlDbType.Date, ""),
        "time" => (NpgsqlDbType.Time, ""),
        "uniqueidentifier" => (NpgsqlDbType.Uuid, ""),
        "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => (NpgsqlDbType.Bytea, ""),
        _ => (NpgsqlDbType.Text, "::citext"),
    };

    public static TType TypeOf(DataTypeReference d)
    {
        var name = d.Name.BaseIdentifier.Value.ToLowerInvariant();
        if (d is SqlDataTypeReference sd) name = sd.SqlDataTypeOption.ToString().ToLowerInvariant();
        var ps = (d as ParameterizedDataTypeReference)?.Parameters ?? new List<Literal>();
        int P(int i) => ps.Count > i ? (ps[i] is MaxLiteral ? -1 : int.Parse(ps[i].Value)) : 0;
        if (name == "sysname") return new("nvarchar", 128);
        return name is "decimal" or "numeric" ? new(name, 0, ps.Count > 0 ? P(0) : 18, P(1)) : new(name, ps.Count > 0 ? P(0) : name.Contains("char") ? 30 : 0, 0, 0)
        { };
    }

    public static string PgType(DataTypeReference d) => PgType(TypeOf(d));

    public static string PgType(TType t) => t.N switch
    {
        "bit" => "boolean",
        "tinyint" or "smallint" => "smallint",
        "int" => "integer",
        "bigint" => "bigint",
        "decimal" or "numeric" => $"numeric({(t.P > 0 ? t.P : 18)},{t.S})",
        "money" => "numeric(19,4)",
        "smallmoney" => "numeric(10,4)",
        "float" => t.L is > 0 and <= 24 ? "real" : "double precision",
        "real" => "real",
        "datetime" => "timestamp(3)",
        "smalldatetime" => "timestamp(0)",
        "datetime2" => "timestamp",
        "date" => "date",
        "time" => "time",
        "datetimeoffset" => "timestamptz",
        "uniqueidentifier" => "uuid",
        "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => "bytea",
        "xml" => "text",
        _ => "citext",
    };

    static readonly Dictionary<string, string> Parts = new()
    {
        ["yy"] = "year", ["yyyy"] = "year", ["qq"] = "quarter", ["q"] = "quarter", ["mm"] = "month", ["m"] = "month",
        ["dy"] = "dayofyear", ["y"] = "dayofyear", ["dd"] = "day", ["d"] = "day", ["wk"] = "week", ["ww"] = "week",
        ["dw"] = "weekday", ["w"] = "weekday", ["hh"] = "hour", ["mi"] = "minute", ["n"] = "minute",
        ["ss"] = "second", ["s"] = "second", ["ms"] = "millisecond", ["isowk"] = "week", ["iso_week"] = "week",
    };

    static string Part(ScalarExpression e)
    {
        var p = (e is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers[^1].Value : (e as Literal)?.Value ?? "").ToLowerInvariant();
        return Parts.GetValueOrDefault(p, p);
    }

    /// <summary>A date argument; T-SQL's integer dates count days from 1900-01-01.</summary>
    void DateArg(ScalarExpression e)
    {
        if (e is IntegerLiteral or UnaryExpression { Expression: IntegerLiteral })
        { W("(timestamp '1900-01-01' + ("); F(e); W(") * interval '1 day')"); }
        else { W("CAST("); F(e); W(" AS timestamp)"); }
    }

    void Func(FunctionCall fc)
    {
        var n = fc.FunctionName.Value.ToLowerInvariant();
        var a = fc.Parameters;
        void Args() { W("("); if (fc.UniqueRowFilter == UniqueRowFilter.Distinct) W("DISTINCT "); List(a); W(")"); }
        void Call(string name) { W(name); Args(); }
        switch (n)
        {
            case "getdate" or "sysdatetime" or "current_timestamp": W("localtimestamp"); return;
            case "getutcdate" or "sysutcdatetime": W("(now() at time zone 'utc')"); return;
            case "sysdatetimeoffset": W("now()"); return;
            case "isnull": Call("coalesce"); return;
            case "len": W("length(rtrim(CAST("); F(a[0]); W(" AS text)))"); return;
            case "datalength": Call("octet_length"); return;
            case "newid" or "newsequentialid": W("gen_random_uuid()"); return;
            case "count": W("CAST(count"); Args(); Over(fc); W(" AS integer)"); return;
            case "count_big": Call("count"); Over(fc); return;
            case "sum": Call("tsum"); Over(fc); return;
            case "avg": Call("tavg"); Over(fc); return;
            case "scope_identity" or "ident_current": W(pl ? "NULL" : Param(new("decimal", 0, 38), S.ScopeIdentity)); return;
            case "error_message" or "error_number" or "error_severity" or "error_state" or "error_line" or "error_procedure":
                // Inside trigger bodies every ERROR_ function except ERROR_MESSAGE yields 50000,
                // not the number, severity, state, line or procedure of the error that was caught.
                W(pl ? (n == "error_message" ? "SQLERRM" : "50000") : S.ErrorFunc(n, this)); return;
            case "user_name" or "suser_sname" or "suser_name" or "system_user" or "current_user": W("'dbo'"); return;
            // DB_NAME with an argument always gives NULL here, while SQL Server returns the name
            // of the database with that id.
            case "db_name": W(a.Count == 0 ? Lit(S.Catalog) : "NULL"); return;
            case "space": W("repeat(' ', "); F(a[0]); W(")"); return;
            case "replicate": Call("repeat"); return;
            case "char" or "nchar": Call("chr"); return;
            case "unicode": Call("ascii"); return;
            // Any seed argument is dropped, so RAND(seed) does not repeat its sequence as it does
            // in SQL Server.
            case "rand": W("random()"); return;
            case "square": W("power("); F(a[0]); W(", 2)"); return;
            case "log" when a.Count == 1: Call("ln"); return;
            case "log10": Call("log"); return;
            case "ceiling": Call("ceiling"); return;
            case "round":
                // Any third argument selects truncation, even 0, whereas SQL Server truncates only
                // when that argument is nonzero and otherwise rounds.
                W(a.Count > 2 ? "trunc(CAST(" : "round(CAST("); F(a[0]); W(" AS numeric), "); F(a[1]); W(")");
                return;
            case "year" or "month" or "day":
                W($"CAST(date_part('{n}', "); DateArg(a[0]); W(") AS integer)"); return;
            case "datepart":
                {
                    var p = Part(a[0]);
                    // Adding 1 to PostgreSQL's dow (Sunday 0) numbers Sunday as 1, the result SQL
                    // Server gives only under SET DATEFIRST 7; other DATEFIRST settings are not
                    // followed.
                    if (p == "weekday") { W("(CAST(date_part('dow', "); DateArg(a[1]); W(") AS integer) + 1)"); return; }
                    if (p == "millisecond") { W("(CAST(date_part('milliseconds', "); DateArg(a[1]); W(") AS integer) % 1000)"); return; }
                    W($"CAST(floor(date_part('{(p == "dayofyear" ? "doy" : p)}', "); DateArg(a[1]); W(")) AS integer)");
                    return;
                }
            case "datename":
                {
                    var p = Part(a[0]);
                    W(p switch { "month" => "trim(to_char(", "weekday" => "trim(to_char(", _ => "CAST(date_part(" + Lit(p == "dayofyear" ? "doy" : p) + ", " });
                    DateArg(a[1]);
                    W(p switch { "month" => ", 'Month'))", "weekday" => ", 'Day'))", _ => ") AS integer)::text" });
                    return;
                }
            case "dateadd":
                {
                    var p = Part(a[0]);
                    var unit = p switch { "quarter" => "3 month", "dayofyear" or "weekday" => "1 day", "millisecond" => "1 millisecond", _ => "1 " + p };
                    W("("); DateArg(a[2]); W(" + ("); F(a[1]); W($") * interval '{unit}')");
                    return;
                }
            case "datediff":
                W($"datediff('{Part(a[0])}', "); DateArg(a[1]); W(", "); DateArg(a[2]); W(")"); return;
            case "eomonth":
                W("CAST(date_trunc('month', "); DateArg(a[0]); W(") + interval '1 month' - interval '1 day' AS date)"); return;
        }
        if (fc.CallTarget != null && fc.CallTarget is not MultiPartIdentifierCallTarget) throw new SqlErr(50000, $"Call of {n} is not supported by this stand-in.");
        W(fc.CallTarget != null ? Name(n) : n);
        Args();
        Over(fc);
    }

    void Over(FunctionCall fc)
    {
        if (fc.OverClause == null) return;
        W(" OVER (");
        if (fc.OverClause.Partitions.Count > 0) { W("PARTITION BY "); List(fc.OverClause.Partitions); W(" "); }
        if (fc.OverClause.OrderByClause != null) F(fc.OverClause.OrderByClause);
        W(")");
    }

    static readonly Dictionary<int, string> Styles = new()
    {
        [101] = "MM/DD/YYYY", [103] = "DD/MM/YYYY", [104] = "DD.MM.YYYY", [105] = "DD-MM-YYYY", [110] = "MM-DD-YYYY",
        [111] = "YYYY/MM/DD", [112] = "YYYYMMDD", [102] = "YYYY.MM.DD", [106] = "DD Mon YYYY", [114] = "HH24:MI:SS:MS", [23] = "YYYY-MM-DD", [108] = "HH24:MI:SS", [8] = "HH24:MI:SS",
        [120] = "YYYY-MM-DD HH24:MI:SS", [20] = "YYYY-MM-DD HH24:MI:SS", [121] = "YYYY-MM-DD HH24:MI:SS.MS",
        [21] = "YYYY-MM-DD HH24:MI:SS.MS", [126] = "YYYY-MM-DD\"T\"HH24:MI:SS.MS", [127] = "YYYY-MM-DD\"T\"HH24:MI:SS.MS",
    };

    void Convert(DataTypeReference dt, ScalarExpression e, ScalarExpression style)
    {
        var t = TypeOf(dt);
        var fmt = style is IntegerLiteral il && Styles.TryGetValue(int.Parse(il.Value), out var f) ? f : null;
        // A style that is not in Styles, or one given as an expression rather than a literal, is
        // dropped and the value is cast with the default format, where SQL Server applies the
        // style or rejects it.
        if (fmt == null) { Cast(e, t); return; }
        W(CastStart(t) + (t.IsString ? "_conv_str(" : "_conv_dt("));
        F(e);
        W($", '{fmt}')");
        CastEnd(t);
    }

    /// <summary>CAST to a T-SQL type; a string type with a length truncates as in SQL Server.</summary>
    void Cast(ScalarExpression e, TType t)
    {
        W(CastStart(t));
        F(e);
        CastEnd(t);
    }

    static string CastStart(TType t) => t.IsString && t.L > 0 ? "CAST(CAST(" : "CAST(";
    void CastEnd(TType t) => W(t.IsString && t.L > 0 ? $" AS varchar({t.L})) AS citext)" : $" AS {PgType(t)})");
}
