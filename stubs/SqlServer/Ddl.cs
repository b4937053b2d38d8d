// DDL of the SQL Server stand-in: tables, indexes, views, triggers (as PL/pgSQL trigger functions
// over transition tables named inserted/deleted) and databases (one PostgreSQL database each).
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using System.Text;

namespace SqlServerStandIn;

partial class Session
{
    static string N(string s) => Emitter.Name(s);
    static string Base(SchemaObjectName o) => o.BaseIdentifier.Value;
    /// <summary>
    /// Only the column name is kept, so an index column declared DESC is built ascending here,
    /// while SQL Server keeps the declared order.
    /// </summary>
    static string Cols(IEnumerable<ColumnWithSortOrder> l) => string.Join(", ", l.Select(c => N(c.Column.MultiPartIdentifier.Identifiers[^1].Value)));
    static string Cols(IEnumerable<Identifier> l) => string.Join(", ", l.Select(c => N(c.Value)));

    IEnumerable<string> DdlSql(TSqlStatement st)
    {
        var em = new Emitter(this);
        switch (st)
        {
            case CreateTableStatement ct:
                if (ct.SelectStatement != null) return null;
                return CreateTable(Base(ct.SchemaObjectName), ct.Definition, Base(ct.SchemaObjectName).StartsWith('#'));
            case AlterTableAddTableElementStatement at:
                {
                    var t = N(Base(at.SchemaObjectName));
                    var l = at.Definition.ColumnDefinitions.Select(c => $"ALTER TABLE {t} ADD COLUMN {Column(c, em)}").ToList();
                    foreach (var c in at.Definition.TableConstraints)
                        l.Add(c is DefaultConstraintDefinition d ? $"ALTER TABLE {t} ALTER COLUMN {N(d.Column.Value)} SET DEFAULT {em.Sql(d.Expression)}"
                            : $"ALTER TABLE {t} ADD {Constraint(c, em)}");
                    return l;
                }
            case AlterTableAlterColumnStatement ac:
                {
                    var pre = $"ALTER TABLE {N(Base(ac.SchemaObjectName))} ALTER COLUMN {N(ac.ColumnIdentifier.Value)} ";
                    var l = new List<string>();
                    if (ac.DataType != null) { var ty = Emitter.PgType(ac.DataType); l.Add(pre + $"TYPE {ty} USING {N(ac.ColumnIdentifier.Value)}::{ty}"); }
                    if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NotNull) l.Add(pre + "SET NOT NULL");
                    if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.Null) l.Add(pre + "DROP NOT NULL");
                    return l;
                }
            case AlterTableDropTableElementStatement ad:
                // Constraints are always dropped with IF EXISTS, so naming a missing constraint
                // succeeds silently, whereas SQL Server raises an error unless IF EXISTS is
                // written.
                return ad.AlterTableDropTableElements.Select(e => $"ALTER TABLE {N(Base(ad.SchemaObjectName))} DROP " +
                    (e.TableElementType == TableElementType.Column ? "COLUMN " + (e.IsIfExists ? "IF EXISTS " : "") : "CONSTRAINT IF EXISTS ") + N(e.Name.Value));
            case DropTableStatement dt:
                {
                    var names = dt.Objects.Select(Base).ToList();
                    return [$"DROP TABLE {(dt.IsIfExists ? "IF EXISTS " : "")}{string.Join(", ", names.Select(N))}",
                        $"DELETE FROM _tsql_objects WHERE tbl IN ({string.Join(", ", names.Select(n => Emitter.Lit(n.ToLowerInvariant())))})"];
                }
            case CreateIndexStatement ci:
                return [$"CREATE {(ci.Unique ? "UNIQUE " : "")}INDEX {N(Base(ci.OnName) + "_" + ci.Name.Value)} ON {N(Base(ci.OnName))} ({Cols(ci.Columns)})" +
                    (ci.IncludeColumns.Count > 0 ? $" INCLUDE ({string.Join(", ", ci.IncludeColumns.Select(c => N(c.MultiPartIdentifier.Identifiers[^1].Value)))})" : "") +
                    (ci.FilterPredicate != null ? " WHERE " + em.Sql(ci.FilterPredicate) : "")];
            case DropIndexStatement di:
                return di.DropIndexClauses.OfType<DropIndexClause>().Select(c => $"DROP INDEX {(di.IsIfExists ? "IF EXISTS " : "")}{N(Base(c.Object) + "_" + c.Index.Value)}");
            case ViewStatementBody v:
                {
                    var name = N(Base(v.SchemaObjectName));
                    var cols = v.Columns.Count > 0 ? $" ({Cols(v.Columns)})" : "";
                    var l = new List<string>();
                    // ALTER VIEW and CREATE OR ALTER VIEW drop and recreate the view, so they fail
                    // when another view depends on it, which SQL Server's ALTER VIEW allows.
                    if (v is not CreateViewStatement) l.Add($"DROP VIEW IF EXISTS {name}");
                    l.Add($"CREATE VIEW {name}{cols} AS {em.Sql(v.SelectStatement)}");
                    return l;
                }
            case DropViewStatement dv:
                return [$"DROP VIEW {(dv.IsIfExists ? "IF EXISTS " : "")}{string.Join(", ", dv.Objects.Select(o => N(Base(o))))}"];
        }
        return null;
    }

    List<string> CreateTable(string name, TableDefinition def, bool temp)
    {
        var em = new Emitter(this);
        var parts = def.ColumnDefinitions.Select(c => Column(c, em)).Concat(def.TableConstraints.Select(c => Constraint(c, em))).ToList();
        var l = new List<string> { $"CREATE {(temp ? "TEMP " : "")}TABLE {N(name)} ({string.Join(", ", parts)})" };
        foreach (var ix in def.Indexes)
            l.Add($"CREATE {(ix.Unique ? "UNIQUE " : "")}INDEX {N(name + "_" + ix.Name.Value)} ON {N(name)} ({Cols(ix.Columns)})");
        return l;
    }

    static string Column(ColumnDefinition c, Emitter em)
    {
        // Computed columns are rejected here, while SQL Server supports them.
        if (c.ComputedColumnExpression != null) throw new SqlErr(50000, "Computed columns are not supported by this stand-in.");
        var s = new StringBuilder(N(c.ColumnIdentifier.Value) + " " + Emitter.PgType(c.DataType));
        // GENERATED BY DEFAULT accepts explicit values for the identity column on any insert,
        // whereas SQL Server rejects them unless IDENTITY_INSERT is ON.
        if (c.IdentityOptions is { } io)
            s.Append(" GENERATED BY DEFAULT AS IDENTITY" + (io.IdentitySeed != null ? $" (START WITH {em.Sql(io.IdentitySeed)} INCREMENT BY {em.Sql(io.IdentityIncrement)})" : ""));
        if (c.DefaultConstraint != null) s.Append(" DEFAULT " + em.Sql(c.DefaultConstraint.Expression));
        foreach (var k in c.Constraints)
            s.Append(k switch
            {
                NullableConstraintDefinition n => n.Nullable ? " NULL" : " NOT NULL",
                UniqueConstraintDefinition u => u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE",
                ForeignKeyConstraintDefinition f => $" REFERENCES {N(Base(f.ReferenceTableName))}" + (f.ReferencedTableColumns.Count > 0 ? $" ({Cols(f.ReferencedTableColumns)})" : "") + Actions(f),
                CheckConstraintDefinition ch => $" CHECK ({em.Sql(ch.CheckCondition)})",
                DefaultConstraintDefinition d => " DEFAULT " + em.Sql(d.Expression),
                _ => "",
            });
        return s.ToString();
    }

    static string Actions(ForeignKeyConstraintDefinition f)
    {
        static string A(DeleteUpdateAction a) => a switch { DeleteUpdateAction.Cascade => "CASCADE", DeleteUpdateAction.SetNull => "SET NULL", DeleteUpdateAction.SetDefault => "SET DEFAULT", _ => null };
        return (A(f.DeleteAction) is { } d ? " ON DELETE " + d : "") + (A(f.UpdateAction) is { } u ? " ON UPDATE " + u : "");
    }

    static string Constraint(ConstraintDefinition c, Emitter em)
    {
        var name = c.ConstraintIdentifier != null ? $"CONSTRAINT {N(c.ConstraintIdentifier.Value)} " : "";
        return name + c switch
        {
            UniqueConstraintDefinition u => (u.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE") + $" ({Cols(u.Columns)})",
            ForeignKeyConstraintDefinition f => $"FOREIGN KEY ({Cols(f.Columns)}) REFERENCES {N(Base(f.ReferenceTableName))}" +
                (f.ReferencedTableColumns.Count > 0 ? $" ({Cols(f.ReferencedTableColumns)})" : "") + Actions(f),
            CheckConstraintDefinition ch => $"CHECK ({em.Sql(ch.CheckCondition)})",
            _ => throw new SqlErr(50000, $"{c.GetType().Name} is not supported by this stand-in."),
        };
    }

    // ---------- triggers ----------

    void CreateTrigger(TriggerStatementBody tb)
    {
        // INSTEAD OF triggers and database- or server-scoped triggers are refused, though SQL
        // Server supports them.
        if (tb.TriggerType == TriggerType.InsteadOf || tb.TriggerObject.TriggerScope != TriggerScope.Normal)
            throw new SqlErr(50000, "Only AFTER triggers on tables are supported by this stand-in.");
        var name = tb.Name.BaseIdentifier.Value;
        var table = Base(tb.TriggerObject.Name);
        if (tb is not CreateTriggerStatement) DropTrigger(name, true);
        else if (Scalar("SELECT 1 FROM _tsql_objects WHERE name = $1", [new() { Value = name }]) != null)
            throw new SqlErr(2714, $"There is already an object named '{name}' in the database.");
        var sqls = new List<string>();
        foreach (var a in tb.TriggerActions)
        {
            var ev = a.TriggerActionType.ToString().ToUpperInvariant();
            var em = new Emitter(this, true)
            {
                Pseudo = ev switch { "INSERT" => ["inserted"], "DELETE" => ["deleted"], _ => ["inserted", "deleted"] }
            };
            var decls = new StringBuilder();
            var body = Pl(tb.StatementList.Statements, em, decls);
            var fn = N(name + "__" + ev[0]);
            sqls.Add($"CREATE OR REPLACE FUNCTION {fn}() RETURNS trigger LANGUAGE plpgsql AS $hk$\nDECLARE\n{decls}BEGIN\n{body}RETURN NULL;\nEND $hk$");
            var refs = ev switch { "INSERT" => "NEW TABLE AS inserted", "DELETE" => "OLD TABLE AS deleted", _ => "NEW TABLE AS inserted OLD TABLE AS deleted" };
            sqls.Add($"CREATE TRIGGER {fn} AFTER {ev} ON {N(table)} REFERENCING {refs} FOR EACH STATEMENT EXECUTE FUNCTION {fn}()");
        }
        Ddl(sqls);
        Run("INSERT INTO _tsql_objects (name, type, tbl) VALUES ($1, 'TR', $2)", [new() { Value = name }, new() { Value = table.ToLowerInvariant() }]);
    }

    void DropTrigger(string name, bool ifExists)
    {
        var tbl = Scalar("DELETE FROM _tsql_objects WHERE name = $1 AND type = 'TR' RETURNING tbl", [new() { Value = name }]) as string;
        if (tbl == null)
        {
            if (ifExists) return;
            throw new SqlErr(3701, $"Cannot drop the trigger '{name}', because it does not exist or you do not have permission.");
        }
        foreach (var e in "IUD")
        {
            var fn = N(name + "__" + e);
            Run($"DROP TRIGGER IF EXISTS {fn} ON {N(tbl)}");
            Run($"DROP FUNCTION IF EXISTS {fn}()");
        }
    }

    /// <summary>PL/pgSQL for the statements of a trigger body.</summary>
    string Pl(IEnumerable<TSqlStatement> sts, Emitter em, StringBuilder decls)
    {
        var s = new StringBuilder();
        foreach (var st in sts)
        {
            switch (st)
            {
                case BeginEndBlockStatement b: s.Append(Pl(b.StatementList.Statements, em, decls)); break;
                case TryCatchStatement tc:
                    var c = Pl(tc.CatchStatements.Statements, em, decls);
                    s.Append($"BEGIN\n{Pl(tc.TryStatements.Statements, em, decls)}EXCEPTION WHEN OTHERS THEN\n{(c.Length > 0 ? c : "NULL;\n")}END;\n");
                    break;
                case IfStatement i:
                    s.Append($"IF {em.Sql(i.Predicate)} THEN\n{Pl([i.ThenStatement], em, decls)}");
                    if (i.ElseStatement != null) s.Append($"ELSE\n{Pl([i.ElseStatement], em, decls)}");
                    s.Append("END IF;\n");
                    break;
                case WhileStatement wh: s.Append($"WHILE {em.Sql(wh.Predicate)} LOOP\n{Pl([wh.Statement], em, decls)}END LOOP;\n"); break;
                case BreakStatement: s.Append("EXIT;\n"); break;
                case ContinueStatement: s.Append("CONTINUE;\n"); break;
                case DeclareVariableStatement d:
                    foreach (var e in d.Declarations)
                    {
                        var v = "_v_" + e.VariableName.Value[1..].ToLowerInvariant();
                        decls.Append($"{v} {Emitter.PgType(e.DataType)};\n");
                        if (e.Value != null) s.Append($"{v} := {em.Sql(e.Value)};\n");
                    }
                    break;
                case SetVariableStatement sv: s.Append($"_v_{sv.Variable.Name[1..].ToLowerInvariant()} := {em.Sql(sv.Expression)};\n"); break;
                case SelectStatement sel when sel.QueryExpression is QuerySpecification qs && qs.SelectElements.All(e => e is SelectSetVariable):
                    {
                        var sets = qs.SelectElements.Cast<SelectSetVariable>().ToList();
                        s.Append($"SELECT {string.Join(", ", sets.Select(e => em.Sql(e.Expression)))} INTO {string.Join(", ", sets.Select(e => "_v_" + e.Variable.Name[1..].ToLowerInvariant()))}");
                        if (qs.FromClause != null) s.Append(" " + em.Sql(qs, qs.LastTokenIndex, qs.FromClause.FirstTokenIndex));
                        s.Append(";\n");
                        break;
                    }
                case InsertStatement or UpdateStatement or DeleteStatement: s.Append(em.Sql(st) + ";\n"); break;
                case ReturnStatement: s.Append("RETURN NULL;\n"); break;
                // RAISERROR always aborts, with only its first argument as the message; SQL Server
                // treats severity 10 or below as informational and fills the remaining arguments
                // into the message.
                case RaiseErrorStatement re: s.Append($"RAISE EXCEPTION '%', {em.Sql(re.FirstParameter)};\n"); break;
                // A bare THROW has no message and so falls to the default case, whereas SQL Server
                // rethrows the caught error.
                case ThrowStatement th when th.Message != null: s.Append($"RAISE EXCEPTION '%', {em.Sql(th.Message)};\n"); break;
                case RollbackTransactionStatement: s.Append("RAISE EXCEPTION 'The transaction ended in the trigger. The batch has been aborted.';\n"); break;
                // PRINT and row-returning SELECT statements are dropped from triggers, so their
                // messages and rows never reach the client as they would from SQL Server.
                case PredicateSetStatement or PrintStatement or SelectStatement: break;
                default: throw new SqlErr(50000, $"{st.GetType().Name} in a trigger is not supported by this stand-in.");
            }
        }
        return s.ToString();
    }

    // ---------- databases ----------

    static string PgDb(string catalog) => catalog.ToLowerInvariant() is "master" or "tempdb" or "model" or "msdb" or "" ? "postgres" : catalog.ToLowerInvariant();

    NpgsqlConnection Open(string catalog)
    {
        var c = new NpgsqlConnection(Program.PgConn(PgDb(catalog)));
        try { c.Open(); }
        catch (PostgresException e) when (e.SqlState == "3D000") { c.Dispose(); throw new SqlErr(911, $"Database '{catalog}' does not exist. Make sure that the name is entered correctly."); }
        catch (NpgsqlException e) { c.Dispose(); throw new SqlErr(50000, "Cannot reach PostgreSQL: " + e.Message); }
        PgSetup.Ensure(c);
        return c;
    }

    public void Use(string catalog)
    {
        if (string.Equals(catalog, Catalog, StringComparison.OrdinalIgnoreCase) && pg != null) return;
        var c = Open(catalog);
        pg?.Dispose();
        pg = c;
        var old = Catalog;
        Catalog = catalog;
        identCache.Clear();
        if (old != null) w.EnvChange(1, catalog, old);
        // Switching databases discards an open transaction, while SQL Server keeps it open across
        // USE.
        if (tranCount > 0) { tranCount = 0; w.EnvChange(10, Array.Empty<byte>(), Descriptor()); }
    }

    void CreateDatabase(string name)
    {
        if (tranCount > 0) throw new SqlErr(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
        // UTF-8 with a Unicode-aware ctype, so that case-insensitive comparison works for å, ä, ö.
        try { Run($"CREATE DATABASE {N(PgDb(name))} TEMPLATE template0 ENCODING 'UTF8' LOCALE 'C.UTF-8'"); }
        catch (SqlErr e) when (e.Number == 50000) { Run("CREATE DATABASE " + N(PgDb(name))); }
        Open(name).Dispose();
    }

    void DropDatabase(string name, bool ifExists)
    {
        if (tranCount > 0) throw new SqlErr(226, "DROP DATABASE statement not allowed within multi-statement transaction.");
        if (PgDb(name) == "postgres") throw new SqlErr(3708, $"Cannot drop the database '{name}' because it is a system database.");
        // The current database is left for master first and FORCE ends other sessions'
        // connections; SQL Server refuses to drop a database that any session is using.
        if (PgDb(Catalog) == PgDb(name)) Use("master");
        NpgsqlConnection.ClearAllPools();
        Run($"DROP DATABASE {(ifExists ? "IF EXISTS " : "")}{N(PgDb(name))} WITH (FORCE)");
        PgSetup.Forget(PgDb(name));
    }
}
