// What the SQL Server stand-in installs in each PostgreSQL database it serves: citext for
// case-insensitive strings, T-SQL-like operators, functions and aggregates, the registry of
// procedures and triggers, and the sysobjects / sys.* / INFORMATION_SCHEMA views.
using Npgsql;

namespace SqlServerStandIn;

static class PgSetup
{
    const int Version = 3;

    /// <summary>
    /// Some helpers differ from SQL Server: isnumeric accepts only plain decimal and exponent
    /// forms, so a lone currency sign gives 0 rather than 1; str pads with lpad, which cuts an
    /// oversized result instead of returning asterisks; sysobjects reports the current time as
    /// crdate; sys.columns gives PostgreSQL type oids and attlen, which is -1 for variable-length
    /// types where SQL Server gives byte lengths; and sys.databases names only the postgres
    /// database master, leaving tempdb, model and msdb unlisted.
    /// </summary>
    const string Sql = """
CREATE EXTENSION IF NOT EXISTS citext;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS _info;
CREATE TABLE IF NOT EXISTS _tsql_objects (id integer GENERATED ALWAYS AS IDENTITY (START WITH 1000000000), name citext PRIMARY KEY, type text NOT NULL, tbl text, def text);
CREATE OR REPLACE FUNCTION _op(o text, l text, r text, f text) RETURNS void LANGUAGE plpgsql AS $f$
  BEGIN
    EXECUTE format('CREATE OPERATOR %s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = %s)', o, l, r, f);
  EXCEPTION WHEN duplicate_function OR duplicate_object THEN NULL;
  END $f$;
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;

CREATE OR REPLACE FUNCTION _tcat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
SELECT _op('+', 'text', 'text', '_tcat');
CREATE OR REPLACE FUNCTION _tsadd(timestamp, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 + $2 * interval ''1 day''';
SELECT _op('+', 'timestamp', 'integer', '_tsadd');
CREATE OR REPLACE FUNCTION _tssub(timestamp, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 - $2 * interval ''1 day''';
SELECT _op('-', 'timestamp', 'integer', '_tssub');
DO $$
  DECLARE t text; o text; i int := 0;
  BEGIN
    FOREACH o IN ARRAY ARRAY['=', '<>'] LOOP
      i := i + 1;
      EXECUTE format('CREATE OR REPLACE FUNCTION _b%s_a(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT $1 %s ($2 <> 0)''', i, o);
      EXECUTE format('CREATE OR REPLACE FUNCTION _b%s_b(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT ($1 <> 0) %s $2''', i, o);
      PERFORM _op(o, 'boolean', 'integer', format('_b%s_a', i));
      PERFORM _op(o, 'integer', 'boolean', format('_b%s_b', i));
    END LOOP;
    FOREACH t IN ARRAY ARRAY['timestamp', 'date', 'integer', 'bigint', 'numeric'] LOOP
      FOREACH o IN ARRAY ARRAY['=', '<>', '<', '<=', '>', '>='] LOOP
        i := i + 1;
        EXECUTE format('CREATE OR REPLACE FUNCTION _c%s_a(text, %s) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT $1::%s %s $2''', i, t, t, o);
        EXECUTE format('CREATE OR REPLACE FUNCTION _c%s_b(%s, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT $1 %s $2::%s''', i, t, o, t);
        PERFORM _op(o, 'text', t, format('_c%s_a', i));
        PERFORM _op(o, t, 'text', format('_c%s_b', i));
      END LOOP;
    END LOOP;
  END $$;

CREATE OR REPLACE AGGREGATE tsum(integer) (SFUNC = int4pl, STYPE = integer);
CREATE OR REPLACE AGGREGATE tsum(bigint) (SFUNC = int8pl, STYPE = bigint);
CREATE OR REPLACE AGGREGATE tsum(numeric) (SFUNC = numeric_add, STYPE = numeric);
CREATE OR REPLACE AGGREGATE tsum(double precision) (SFUNC = float8pl, STYPE = double precision);
CREATE OR REPLACE AGGREGATE tsum(real) (SFUNC = float4pl, STYPE = real);
CREATE OR REPLACE FUNCTION _s2(integer, smallint) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE coalesce($1, 0) + $2 END';
CREATE OR REPLACE AGGREGATE tsum(smallint) (SFUNC = _s2, STYPE = integer);
CREATE OR REPLACE FUNCTION _avg_i(bigint[]) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1[1] = 0 THEN NULL ELSE ($1[2] / $1[1])::integer END';
CREATE OR REPLACE AGGREGATE tavg(integer) (SFUNC = int4_avg_accum, STYPE = bigint[], FINALFUNC = _avg_i, INITCOND = '{0,0}');
CREATE OR REPLACE AGGREGATE tavg(smallint) (SFUNC = int2_avg_accum, STYPE = bigint[], FINALFUNC = _avg_i, INITCOND = '{0,0}');
CREATE OR REPLACE FUNCTION _acc8(numeric[], bigint) RETURNS numeric[] LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE ARRAY[$1[1] + 1, $1[2] + $2] END';
CREATE OR REPLACE FUNCTION _avg8(numeric[]) RETURNS bigint LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1[1] = 0 THEN NULL ELSE trunc($1[2] / $1[1])::bigint END';
CREATE OR REPLACE AGGREGATE tavg(bigint) (SFUNC = _acc8, STYPE = numeric[], FINALFUNC = _avg8, INITCOND = '{0,0}');
CREATE OR REPLACE AGGREGATE tavg(numeric) (SFUNC = numeric_avg_accum, STYPE = internal, FINALFUNC = numeric_avg);
CREATE OR REPLACE AGGREGATE tavg(double precision) (SFUNC = float8_accum, STYPE = double precision[], FINALFUNC = float8_avg, INITCOND = '{0,0,0}');

CREATE OR REPLACE FUNCTION charindex(text, text, integer DEFAULT 1) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE WHEN strpos(lower(substr($2, greatest($3, 1))), lower($1)) = 0 THEN 0
              ELSE strpos(lower(substr($2, greatest($3, 1))), lower($1)) + greatest($3, 1) - 1 END $f$;
CREATE OR REPLACE FUNCTION datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE $1
    WHEN 'year' THEN date_part('year', $3) - date_part('year', $2)
    WHEN 'quarter' THEN (date_part('year', $3) - date_part('year', $2)) * 4 + date_part('quarter', $3) - date_part('quarter', $2)
    WHEN 'month' THEN (date_part('year', $3) - date_part('year', $2)) * 12 + date_part('month', $3) - date_part('month', $2)
    WHEN 'week' THEN (($3::date - date_part('dow', $3)::int) - ($2::date - date_part('dow', $2)::int)) / 7
    WHEN 'day' THEN $3::date - $2::date
    WHEN 'dayofyear' THEN $3::date - $2::date
    WHEN 'weekday' THEN $3::date - $2::date
    WHEN 'hour' THEN floor(extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600)
    WHEN 'minute' THEN floor(extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60)
    WHEN 'second' THEN floor(extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2)))
    ELSE floor(extract(epoch FROM $3 - $2) * 1000) END::integer $f$;
CREATE OR REPLACE FUNCTION isnumeric(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE WHEN $1 ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN 1 ELSE 0 END $f$;
CREATE OR REPLACE FUNCTION _conv_str(timestamp, text) RETURNS text LANGUAGE sql STABLE AS 'SELECT to_char($1, $2)';
CREATE OR REPLACE FUNCTION _conv_str(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE OR REPLACE FUNCTION _conv_str(numeric, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
CREATE OR REPLACE FUNCTION _conv_dt(text, text) RETURNS timestamp LANGUAGE sql STABLE AS
  $f$SELECT CASE WHEN $2 LIKE 'YYYY-MM-DD%' THEN regexp_replace($1, ':\s+', ':', 'g')::timestamp ELSE to_timestamp($1, $2)::timestamp END$f$;
CREATE OR REPLACE FUNCTION _conv_dt(timestamp, text) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE OR REPLACE FUNCTION serverproperty(text) RETURNS citext LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE lower($1) WHEN 'engineedition' THEN '3' WHEN 'productversion' THEN '11.0.3128.0' WHEN 'productlevel' THEN 'SP1'
    WHEN 'edition' THEN 'Developer Edition (64-bit)' WHEN 'servername' THEN 'HK' WHEN 'machinename' THEN 'HK'
    WHEN 'collation' THEN 'SQL_Latin1_General_CP1_CI_AS' WHEN 'isfulltextinstalled' THEN '0' END $f$;
CREATE OR REPLACE FUNCTION str(double precision, integer DEFAULT 10, integer DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS
  'SELECT lpad(round($1::numeric, $3)::text, $2)';
CREATE OR REPLACE FUNCTION string_split(text, text) RETURNS TABLE (value citext) LANGUAGE sql IMMUTABLE AS 'SELECT unnest(string_to_array($1, $2))::citext';
CREATE OR REPLACE FUNCTION _pgdb(text) RETURNS text LANGUAGE sql IMMUTABLE AS
  $f$SELECT CASE WHEN lower($1) IN ('master', 'tempdb', 'model', 'msdb') THEN 'postgres' ELSE lower($1) END$f$;
CREATE OR REPLACE FUNCTION db_id(text DEFAULT NULL) RETURNS integer LANGUAGE sql STABLE AS
  $f$SELECT oid::integer FROM pg_database WHERE datname = coalesce(_pgdb($1), current_database())$f$;

DROP VIEW IF EXISTS sysobjects CASCADE;
CREATE VIEW sysobjects AS
  SELECT c.oid::integer AS id, c.relname::citext AS name, t.x AS xtype, t.x AS type, 1 AS uid, 0 AS parent_obj, localtimestamp(3) AS crdate
    FROM pg_class c CROSS JOIN LATERAL (SELECT (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::citext AS x) t
    WHERE c.relnamespace IN ('public'::regnamespace, pg_my_temp_schema()) AND c.relkind IN ('r', 'v', 'p') AND c.relname <> '_tsql_objects'
  UNION ALL
  SELECT o.oid::integer, o.conname::citext, t.x, t.x, 1, o.conrelid::integer, localtimestamp(3)
    FROM pg_constraint o CROSS JOIN LATERAL (SELECT (CASE o.contype WHEN 'p' THEN 'PK' WHEN 'f' THEN 'F' WHEN 'u' THEN 'UQ' ELSE 'C' END)::citext AS x) t
    WHERE o.connamespace = 'public'::regnamespace AND o.conrelid <> '_tsql_objects'::regclass
  UNION ALL
  SELECT id, name, type::citext, type::citext, 1, coalesce(to_regclass(quote_ident(tbl))::oid::integer, 0), localtimestamp(3) FROM _tsql_objects;
CREATE OR REPLACE FUNCTION object_id(text, text DEFAULT NULL) RETURNS integer LANGUAGE sql STABLE AS $f$
  SELECT id FROM sysobjects WHERE name = regexp_replace(replace(replace($1, '[', ''), ']', ''), '^.*\.', '')::citext AND ($2 IS NULL OR type = $2) LIMIT 1 $f$;
DROP VIEW IF EXISTS sys.objects CASCADE;
CREATE VIEW sys.objects AS
  SELECT id AS object_id, name, type, (CASE type WHEN 'U' THEN 'USER_TABLE' WHEN 'V' THEN 'VIEW' WHEN 'P' THEN 'SQL_STORED_PROCEDURE'
    WHEN 'TR' THEN 'SQL_TRIGGER' WHEN 'PK' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'F' THEN 'FOREIGN_KEY_CONSTRAINT'
    WHEN 'UQ' THEN 'UNIQUE_CONSTRAINT' ELSE 'CHECK_CONSTRAINT' END)::citext AS type_desc,
    1 AS schema_id, parent_obj AS parent_object_id, crdate AS create_date, crdate AS modify_date, false AS is_ms_shipped
  FROM sysobjects;
DROP VIEW IF EXISTS sys.tables CASCADE;
CREATE VIEW sys.tables AS SELECT * FROM sys.objects WHERE type = 'U';
DROP VIEW IF EXISTS sys.views CASCADE;
CREATE VIEW sys.views AS SELECT * FROM sys.objects WHERE type = 'V';
DROP VIEW IF EXISTS sys.procedures CASCADE;
CREATE VIEW sys.procedures AS SELECT * FROM sys.objects WHERE type = 'P';
DROP VIEW IF EXISTS sys.triggers CASCADE;
CREATE VIEW sys.triggers AS SELECT * FROM sys.objects WHERE type = 'TR';
DROP VIEW IF EXISTS sys.foreign_keys CASCADE;
CREATE VIEW sys.foreign_keys AS SELECT * FROM sys.objects WHERE type = 'F';
DROP VIEW IF EXISTS sys.schemas CASCADE;
CREATE VIEW sys.schemas AS SELECT 1 AS schema_id, 'dbo'::citext AS name;
DROP VIEW IF EXISTS sys.columns CASCADE;
CREATE VIEW sys.columns AS
  SELECT a.attrelid::integer AS object_id, a.attname::citext AS name, a.attnum::integer AS column_id, a.atttypid::integer AS system_type_id,
    a.atttypid::integer AS user_type_id, a.attlen::smallint AS max_length, NOT a.attnotnull AS is_nullable, a.attidentity <> '' AS is_identity, false AS is_computed
  FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid
  WHERE c.relnamespace IN ('public'::regnamespace, pg_my_temp_schema()) AND a.attnum > 0 AND NOT a.attisdropped;
DROP VIEW IF EXISTS sys.databases CASCADE;
CREATE VIEW sys.databases AS
  SELECT (CASE datname WHEN 'postgres' THEN 'master' ELSE datname END)::citext AS name, oid::integer AS database_id,
    'SQL_Latin1_General_CP1_CI_AS'::citext AS collation_name, 0 AS state
  FROM pg_database WHERE NOT datistemplate;
DROP VIEW IF EXISTS _info.tables CASCADE;
CREATE VIEW _info.tables AS
  SELECT table_catalog::citext, 'dbo'::citext AS table_schema, table_name::citext, (CASE table_type WHEN 'VIEW' THEN 'VIEW' ELSE 'BASE TABLE' END)::citext AS table_type
  FROM information_schema.tables WHERE table_schema = 'public' AND table_name <> '_tsql_objects';
DROP VIEW IF EXISTS _info.columns CASCADE;
CREATE VIEW _info.columns AS
  SELECT table_catalog::citext, 'dbo'::citext AS table_schema, table_name::citext, column_name::citext, ordinal_position::integer,
    column_default::citext, is_nullable::citext, (CASE WHEN udt_name = 'citext' THEN 'nvarchar' ELSE data_type END)::citext AS data_type,
    character_maximum_length::integer, numeric_precision::smallint, numeric_scale::integer
  FROM information_schema.columns WHERE table_schema = 'public' AND table_name <> '_tsql_objects';
DROP VIEW IF EXISTS _info.routines CASCADE;
CREATE VIEW _info.routines AS
  SELECT current_database()::citext AS routine_catalog, 'dbo'::citext AS routine_schema, name AS routine_name, 'PROCEDURE'::citext AS routine_type
  FROM _tsql_objects WHERE type = 'P';
CREATE OR REPLACE FUNCTION _hk_setup() RETURNS integer LANGUAGE sql AS 'SELECT #VERSION#';
""";

    /// <summary>Installs (or brings up to date) the helpers in the connection's database.</summary>
    static readonly HashSet<string> ready = new();

    public static void Forget(string db) { lock (ready) ready.Remove(db); }

    public static void Ensure(NpgsqlConnection c)
    {
        lock (ready) if (ready.Contains(c.Database)) return;
        int Have()
        {
            using var q = new NpgsqlCommand("SELECT CASE WHEN to_regproc('public._hk_setup') IS NULL THEN 0 ELSE 1 END", c);
            if ((int)q.ExecuteScalar() == 0) return 0;
            using var v = new NpgsqlCommand("SELECT _hk_setup()", c);
            return (int)v.ExecuteScalar();
        }
        if (Have() == Version) { lock (ready) ready.Add(c.Database); return; }
        using (var tx = c.BeginTransaction())
        {
            using (var l = new NpgsqlCommand("SELECT pg_advisory_xact_lock(7331)", c, tx)) l.ExecuteNonQuery();
            if (Have() != Version)
                foreach (var st in System.Text.RegularExpressions.Regex.Split(Sql.Replace("#VERSION#", Version.ToString()), @";\r?\n(?!\s)"))
                    if (st.Trim().Length > 0)
                        using (var s = new NpgsqlCommand(st, c, tx)) s.ExecuteNonQuery();
            tx.Commit();
        }
        lock (ready) ready.Add(c.Database);
#pragma warning disable CS0618
        c.ReloadTypes();
#pragma warning restore CS0618
    }
}
