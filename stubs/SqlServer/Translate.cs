// SQL Server stand-in (not SQL Server): turns one parsed T-SQL statement into PostgreSQL text.
// It walks the ScriptDom tree once, notes the nodes that need rewriting by their first token,
// and renders the token stream, replacing those nodes (TOP -> LIMIT, CONVERT, isnull, names, types...).
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
namespace SqlServerStandIn;

sealed class Translator
{
    readonly IList<TSqlParserToken> T;
    readonly Dictionary<int, List<TSqlFragment>> at = new();
    readonly HashSet<TSqlFragment> active = new(), paren = new(), unqualify = new();
    readonly Func<string, string> vars;        // @v / @@x -> SQL literal
    public QueryExpression LimitQuery;          // the statement's own query: SET ROWCOUNT applies to it
    public long Limit;
    public SchemaObjectName Into;               // SELECT ... INTO name

    public Translator(TSqlFragment root, Func<string, string> vars)
    {
        T = root.ScriptTokenStream;
        this.vars = vars;
        root.Accept(new Walker(n =>
        {
            if (n.FirstTokenIndex < 0) return;
            if (n is BinaryQueryExpression b)
                foreach (var q in new[] { b.FirstQueryExpression, b.SecondQueryExpression })
                    if (q is QuerySpecification { TopRowFilter: not null }) paren.Add(q);
            if (n is BinaryQueryExpression { OrderByClause: not null } u) // PostgreSQL orders a UNION by output names only
                u.OrderByClause.Accept(new Walker(c => { if (c is ColumnReferenceExpression) unqualify.Add(c); }));
            if (!at.TryGetValue(n.FirstTokenIndex, out var l)) at[n.FirstTokenIndex] = l = new();
            l.Add(n);
        }));
        foreach (var l in at.Values) l.Sort((a, b) => b.LastTokenIndex.CompareTo(a.LastTokenIndex));
    }

    sealed class Walker : TSqlFragmentVisitor
    {
        readonly Action<TSqlFragment> f;
        public Walker(Action<TSqlFragment> f) { this.f = f; }
        public override void Visit(TSqlFragment node) => f(node);
    }

    public string R(TSqlFragment n)
    {
        if (n == null) return "";
        int a = n.FirstTokenIndex; // ScriptDom starts an EXISTS predicate at its "(": take the keyword too
        if (n is ExistsPredicate) while (a > 0 && (T[a - 1].TokenType == TSqlTokenType.WhiteSpace || T[a - 1].TokenType == TSqlTokenType.Exists)) if (T[--a].TokenType == TSqlTokenType.Exists) break;
        return R(a, n.LastTokenIndex);
    }

    /// <summary>Renders tokens a..b, rewriting the widest rewritable node that starts at each token.</summary>
    public string R(int a, int b)
    {
        var sb = new StringBuilder();
        for (int i = a; i <= b;)
        {
            string s = null; TSqlFragment hit = null;
            if (at.TryGetValue(i, out var l))
                foreach (var n in l)
                {
                    if (n.LastTokenIndex > b || active.Contains(n)) continue;
                    active.Add(n);
                    try { s = Rw(n); } finally { active.Remove(n); }
                    if (s != null) { hit = n; break; }
                }
            if (hit != null) { sb.Append(' ').Append(s).Append(' '); i = hit.LastTokenIndex + 1; continue; }
            sb.Append(Tok(T[i])); i++;
        }
        return sb.ToString();
    }

    string Tok(TSqlParserToken t) => t.TokenType switch
    {
        TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment or TSqlTokenType.Semicolon or TSqlTokenType.EndOfFile => " ",
        TSqlTokenType.Identifier => t.Text.StartsWith('#') ? Q(t.Text) : t.Text.ToLowerInvariant(),
        TSqlTokenType.QuotedIdentifier or TSqlTokenType.AsciiStringOrQuotedIdentifier => Q(Unquote(t.Text)),
        TSqlTokenType.UnicodeStringLiteral => t.Text.Substring(1),
        TSqlTokenType.HexLiteral => t.Text.Length <= 2 ? "''::bytea" : "'\\x" + t.Text.Substring(2) + "'::bytea",
        TSqlTokenType.Variable => vars(t.Text),
        TSqlTokenType.Money => t.Text.TrimStart('$'),
        _ => t.Text,
    };

    static string Unquote(string s) => s[0] == '[' ? s[1..^1].Replace("]]", "]") : s[0] == '"' ? s[1..^1].Replace("\"\"", "\"") : s;
    public static string Q(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    public static string Name(Identifier id) => id.QuoteType != QuoteType.NotQuoted || id.Value.StartsWith('#') || PgReserved.Contains(id.Value.ToLowerInvariant()) ? Q(id.Value) : id.Value.ToLowerInvariant();

    /// <summary>A table name: db.dbo.t, db..t -> "db"."t"; dbo.t -> "t"; sys.x and information_schema.x stay.</summary>
    public static string Table(SchemaObjectName n)
    {
        var schema = n.SchemaIdentifier?.Value?.ToLowerInvariant();
        if (schema is "sys" or "information_schema") return schema + "." + n.BaseIdentifier.Value.ToLowerInvariant();
        var db = n.DatabaseIdentifier?.Value;
        var t = Name(n.BaseIdentifier);
        return string.IsNullOrEmpty(db) || n.BaseIdentifier.Value.StartsWith('#') || Session.SchemaOf(db) == "public" ? t : Q(db) + "." + t;
    }

    string Rw(TSqlFragment n)
    {
        switch (n)
        {
            case Identifier id: return Name(id);
            case SchemaObjectName so: return (so == Into && so.BaseIdentifier.Value.StartsWith('#') ? "temp " : "") + Table(so);
            case DataTypeReference d: return PgType(d, false);
            case QuerySpecification q: return Query(q);
            case SelectScalarExpression s when s.ColumnName != null:
                return R(s.Expression) + " as " + Q(s.ColumnName.Value);
            case SelectSetVariable v: return R(v.Expression);
            case FunctionCall f: return Function(f);
            case ConvertCall c: return Convert(c.DataType, R(c.Parameter), c.Style);
            case TryConvertCall c: return Convert(c.DataType, R(c.Parameter), c.Style);
            case CastCall c: return Convert(c.DataType, R(c.Parameter), null);
            case TryCastCall c: return Convert(c.DataType, R(c.Parameter), null);
            case ParameterlessCall p: return p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "localtimestamp" : "current_user";
            case IIfCall i: return $"case when {R(i.Predicate)} then {R(i.ThenExpression)} else {R(i.ElseExpression)} end";
            case ColumnReferenceExpression c when c.MultiPartIdentifier?.Count >= 2 && unqualify.Contains(c):
                return Name(c.MultiPartIdentifier.Identifiers.Last());
            case ColumnReferenceExpression c when c.MultiPartIdentifier?.Count >= 3:
                return string.Join(".", c.MultiPartIdentifier.Identifiers.TakeLast(2).Select(Name));
            case ColumnReferenceExpression c when c.MultiPartIdentifier?.Count == 2 && c.MultiPartIdentifier[0].Value.ToLowerInvariant() is "inserted" or "deleted":
                return Name(c.MultiPartIdentifier[1]);
            case NamedTableReference t when t.TableHints.Count > 0:
                return Table(t.SchemaObject) + (t.Alias != null ? " " + Name(t.Alias) : "");
            case UnqualifiedJoin j when j.UnqualifiedJoinType == UnqualifiedJoinType.CrossApply:
                return R(j.FirstTableReference) + " cross join lateral " + R(j.SecondTableReference);
            case UnqualifiedJoin j when j.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply:
                return R(j.FirstTableReference) + " left join lateral " + R(j.SecondTableReference) + " on true";
        }
        return null;
    }

    string Query(QuerySpecification q)
    {
        string limit = q.TopRowFilter != null ? R(q.TopRowFilter.Expression) : null;
        if (q == LimitQuery && Limit > 0) limit = limit == null ? Limit.ToString() : $"least({limit}, {Limit})";
        if (limit == null) return null;
        string s = q.TopRowFilter == null ? R(q.FirstTokenIndex, q.LastTokenIndex)
            : R(q.FirstTokenIndex, q.TopRowFilter.FirstTokenIndex - 1) + R(q.TopRowFilter.LastTokenIndex + 1, q.LastTokenIndex);
        s += " limit " + limit;
        return paren.Contains(q) ? "(" + s + ")" : s;
    }

    // ---- functions ----
    static readonly Dictionary<string, string> Units = new()
    {
        ["year"] = "year", ["yy"] = "year", ["yyyy"] = "year", ["quarter"] = "quarter", ["qq"] = "quarter", ["q"] = "quarter",
        ["month"] = "month", ["mm"] = "month", ["m"] = "month", ["dayofyear"] = "doy", ["dy"] = "doy", ["y"] = "doy",
        ["day"] = "day", ["dd"] = "day", ["d"] = "day", ["week"] = "week", ["wk"] = "week", ["ww"] = "week",
        ["weekday"] = "dow", ["dw"] = "dow", ["w"] = "dow", ["hour"] = "hour", ["hh"] = "hour", ["minute"] = "minute",
        ["mi"] = "minute", ["n"] = "minute", ["second"] = "second", ["ss"] = "second", ["s"] = "second",
        ["millisecond"] = "millisecond", ["ms"] = "millisecond",
    };

    string Function(FunctionCall f)
    {
        string name = f.FunctionName.Value.ToLowerInvariant();
        var ps = f.Parameters;
        string P(int i) => R(ps[i]);
        string Call(string fn, IEnumerable<string> args) =>
            fn + "(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "distinct " : "") + string.Join(", ", args) + ")" + (f.OverClause != null ? " " + R(f.OverClause) : "");
        string All() => string.Join(", ", ps.Select(R));
        string Unit() => Units.TryGetValue(R(ps[0]).Trim().Trim('"', '\'').ToLowerInvariant(), out var u) ? u
            : throw new SqlServerException(155, $"'{R(ps[0]).Trim()}' is not a recognized datepart option.");
        switch (name)
        {
            case "isnull" when ps.Count == 2:
                if (ps[1] is StringLiteral { Value: "" }) return $"coalesce(cast({P(0)} as text), '')";
                if (ps[1] is IntegerLiteral il && int.TryParse(il.Value, out int iv) && iv is >= -32768 and <= 32767)
                    return $"coalesce({P(0)}, cast({iv} as smallint))";
                return $"coalesce({P(0)}, {P(1)})";
            case "count": return "cast(" + Call("count", ps.Select(R)) + " as integer)";
            case "count_big": return Call("count", ps.Select(R));
            case "getdate" or "sysdatetime" or "current_timestamp": return "localtimestamp";
            case "getutcdate" or "sysutcdatetime": return "(now() at time zone 'utc')";
            case "scope_identity" or "ident_current": return vars("@@identity");
            case "error_message" or "error_number" or "error_severity" or "error_state" or "error_line" or "error_procedure": return vars(name + "()");
            case "datediff" or "datediff_big": return $"datediff('{Unit()}', {P(1)}, {P(2)})";
            case "dateadd": return $"dateadd('{Unit()}', {P(1)}, {P(2)})";
            case "datepart": return $"datepart('{Unit()}', {P(1)})";
            case "datename": return $"datename('{Unit()}', {P(1)})";
            case "char" or "nchar": return $"chr({All()})";
            case "unicode": return $"ascii({All()})";
            case "rand": return "random()";
            case "log" when ps.Count == 1: return $"ln({P(0)})";
            case "atn2": return $"atan2({All()})";
            case "user_name" or "suser_name" or "suser_sname" or "system_user": return "current_user";
            case "host_name": return "'localhost'";
        }
        return Call(name, ps.Select(R));
    }

    static readonly Dictionary<int, string> Styles = new()
    {
        [1] = "MM/DD/YY", [101] = "MM/DD/YYYY", [2] = "YY.MM.DD", [102] = "YYYY.MM.DD", [3] = "DD/MM/YY", [103] = "DD/MM/YYYY",
        [4] = "DD.MM.YY", [104] = "DD.MM.YYYY", [5] = "DD-MM-YY", [105] = "DD-MM-YYYY", [6] = "DD Mon YY", [106] = "DD Mon YYYY",
        [7] = "Mon DD, YY", [107] = "Mon DD, YYYY", [8] = "HH24:MI:SS", [108] = "HH24:MI:SS", [24] = "HH24:MI:SS",
        [10] = "MM-DD-YY", [110] = "MM-DD-YYYY", [11] = "YY/MM/DD", [111] = "YYYY/MM/DD", [12] = "YYMMDD", [112] = "YYYYMMDD",
        [20] = "YYYY-MM-DD HH24:MI:SS", [120] = "YYYY-MM-DD HH24:MI:SS", [21] = "YYYY-MM-DD HH24:MI:SS.MS", [121] = "YYYY-MM-DD HH24:MI:SS.MS",
        [23] = "YYYY-MM-DD", [126] = "YYYY-MM-DD\"T\"HH24:MI:SS.MS", [0] = "Mon DD YYYY FMHH12:MIAM", [100] = "Mon DD YYYY FMHH12:MIAM",
        [9] = "Mon DD YYYY HH12:MI:SS:MSAM", [109] = "Mon DD YYYY HH12:MI:SS:MSAM", [13] = "DD Mon YYYY HH24:MI:SS:MS",
        [113] = "DD Mon YYYY HH24:MI:SS:MS", [14] = "HH24:MI:SS:MS", [114] = "HH24:MI:SS:MS", [22] = "MM/DD/YY HH12:MI:SS AM",
    };

    string Convert(DataTypeReference type, string x, ScalarExpression style)
    {
        string t = PgType(type, false);
        var opt = (type as SqlDataTypeReference)?.SqlDataTypeOption;
        bool str = opt is SqlDataTypeOption.VarChar or SqlDataTypeOption.NVarChar or SqlDataTypeOption.Char or SqlDataTypeOption.NChar;
        bool date = opt is SqlDataTypeOption.Date or SqlDataTypeOption.DateTime or SqlDataTypeOption.DateTime2 or SqlDataTypeOption.SmallDateTime;
        if (style is IntegerLiteral l && int.TryParse(l.Value, out int st))
        {
            if (str && Styles.TryGetValue(st, out var fmt)) return $"cast(to_char(cast({x} as timestamp), '{fmt}') as {t})";
            if (date) return $"cast(ss_todate({x}, {st}) as {t})";
        }
        if (opt is SqlDataTypeOption.Int or SqlDataTypeOption.BigInt or SqlDataTypeOption.SmallInt or SqlDataTypeOption.TinyInt)
            return $"cast(ss_trunc({x}) as {t})";
        return $"cast({x} as {t})";
    }

    /// <summary>The PostgreSQL type for a T-SQL type; bit is smallint (and smallint is kept for bit alone).</summary>
    public static string PgType(DataTypeReference d, bool ddl)
    {
        if (d is not SqlDataTypeReference s)
            return d.Name.BaseIdentifier.Value.ToLowerInvariant() switch { "sysname" => "varchar(128)", "xml" => "text", var n => n };
        var p = s.Parameters.Select(x => x is MaxLiteral ? "max" : x.Value).ToList();
        string len = p.Count == 0 || p[0] == "max" ? "" : "(" + p[0] + ")";
        return s.SqlDataTypeOption switch
        {
            SqlDataTypeOption.Int or SqlDataTypeOption.SmallInt or SqlDataTypeOption.TinyInt => "integer",
            SqlDataTypeOption.BigInt => "bigint",
            SqlDataTypeOption.Bit => "smallint",
            SqlDataTypeOption.Decimal or SqlDataTypeOption.Numeric => p.Count == 0 ? "numeric(18,0)" : "numeric(" + string.Join(",", p) + ")",
            SqlDataTypeOption.Money => "numeric(19,4)",
            SqlDataTypeOption.SmallMoney => "numeric(10,4)",
            SqlDataTypeOption.Float => p.Count == 1 && int.TryParse(p[0], out int b) && b <= 24 ? "real" : "double precision",
            SqlDataTypeOption.Real => "real",
            SqlDataTypeOption.DateTime or SqlDataTypeOption.SmallDateTime or SqlDataTypeOption.DateTime2 => "timestamp",
            SqlDataTypeOption.DateTimeOffset => "timestamptz",
            SqlDataTypeOption.Date => "date",
            SqlDataTypeOption.Time => "time",
            SqlDataTypeOption.Char or SqlDataTypeOption.NChar => "char" + (len == "" ? (ddl ? "(1)" : "(30)") : len),
            SqlDataTypeOption.VarChar or SqlDataTypeOption.NVarChar => "varchar" + len,
            SqlDataTypeOption.Text or SqlDataTypeOption.NText => "text",
            SqlDataTypeOption.Binary or SqlDataTypeOption.VarBinary or SqlDataTypeOption.Image or SqlDataTypeOption.Timestamp or SqlDataTypeOption.Rowversion => "bytea",
            SqlDataTypeOption.UniqueIdentifier => "uuid",
            _ => "text",
        };
    }

    // ---- DDL pieces ----
    public string ColumnDef(ColumnDefinition c)
    {
        var sb = new StringBuilder(Name(c.ColumnIdentifier));
        if (c.ComputedColumnExpression != null) return null; // computed columns are left out
        sb.Append(' ').Append(PgType(c.DataType, true));
        if (c.IdentityOptions is { } io)
            sb.Append(" generated by default as identity").Append(io.IdentitySeed == null ? "" : $" (start with {R(io.IdentitySeed)} increment by {R(io.IdentityIncrement)})");
        if (c.DefaultConstraint != null) sb.Append(" default ").Append(R(c.DefaultConstraint.Expression));
        foreach (var k in c.Constraints)
            if (k is NullableConstraintDefinition nc) sb.Append(nc.Nullable ? " null" : " not null");
            else if (k is UniqueConstraintDefinition u) sb.Append(u.IsPrimaryKey ? " primary key" : " unique");
        return sb.ToString();
    }

    public string Constraint(ConstraintDefinition k) => k is UniqueConstraintDefinition u && u.Columns.Count > 0
        ? (u.IsPrimaryKey ? "primary key (" : "unique (") + string.Join(", ", u.Columns.Select(c => Name(c.Column.MultiPartIdentifier.Identifiers.Last()))) + ")"
        : null; // foreign keys and checks are not enforced here

    /// <summary>PostgreSQL keywords that can't be bare column or table names.</summary>
    static readonly HashSet<string> PgReserved = new(@"all analyse analyze and any array as asc asymmetric both case cast check collate column
        constraint create current_catalog current_date current_role current_time current_timestamp current_user default deferrable desc
        distinct do else end except false fetch for foreign from grant group having in initially intersect into lateral leading limit
        localtime localtimestamp not null offset on only or order placing primary references returning select session_user some symmetric
        table then to trailing true union unique user using variadic when where window with authorization binary collation concurrently
        cross current_schema freeze full ilike inner is isnull join left like natural notnull outer overlaps right similar tablesample
        verbose between bigint bit boolean char character coalesce dec decimal exists extract float greatest grouping inout int integer
        interval least national nchar none normalize nullif numeric out overlay position precision real row setof smallint substring time
        timestamp treat trim values varchar".Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>Functions, operators and sys views that make PostgreSQL answer T-SQL; run once per database.</summary>
    public static string Setup()
    {
        var sb = new StringBuilder(@"
select pg_advisory_xact_lock(14330);
create schema if not exists sys;
create or replace function public.ss_textplus(a text, b text) returns text language sql immutable as 'select a || b';
create or replace function public.ss_trunc(x numeric) returns numeric language sql immutable as 'select trunc(x)';
create or replace function public.ss_trunc(x double precision) returns double precision language sql immutable as 'select trunc(x)';
create or replace function public.ss_trunc(x text) returns text language sql immutable as 'select x';
create or replace function public.ss_trunc(x timestamp) returns integer language sql immutable as 'select (x::date - date ''1900-01-01'')';
create or replace function public.ss_todate(x timestamp, st int) returns timestamp language sql immutable as 'select x';
create or replace function public.ss_todate(x text, st int) returns timestamp language sql stable as $$
  select case when st in (3,103,4,104,5,105,13,113) then regexp_replace(btrim(x), '^(\d{1,2})[/.-](\d{1,2})[/.-](\d{2,4})', '\3-\2-\1')::timestamp
              when st in (1,101,10,110,22) then regexp_replace(btrim(x), '^(\d{1,2})[/.-](\d{1,2})[/.-](\d{2,4})', '\3-\1-\2')::timestamp
              else x::timestamp end $$;
create or replace function public.getdate() returns timestamp language sql stable as 'select localtimestamp';
create or replace function public.newid() returns uuid language sql volatile as 'select gen_random_uuid()';
create or replace function public.len(s text) returns integer language sql immutable as 'select length(rtrim(s))';
create or replace function public.datalength(s text) returns integer language sql immutable as 'select octet_length(s)';
create or replace function public.datalength(s bytea) returns integer language sql immutable as 'select length(s)';
create or replace function public.charindex(sub text, s text) returns integer language sql immutable as 'select strpos(s, sub)';
create or replace function public.charindex(sub text, s text, st integer) returns integer language sql immutable as
  'select case when st <= 1 then strpos(s, sub) when strpos(substr(s, st), sub) = 0 then 0 else strpos(substr(s, st), sub) + st - 1 end';
create or replace function public.replicate(s text, n integer) returns text language sql immutable as 'select repeat(s, n)';
create or replace function public.space(n integer) returns text language sql immutable as 'select repeat('' '', n)';
create or replace function public.stuff(s text, st integer, n integer, r text) returns text language sql immutable as 'select overlay(s placing r from st for n)';
create or replace function public.square(x double precision) returns double precision language sql immutable as 'select x * x';
create or replace function public.isnumeric(s text) returns integer language sql immutable as
  $$ select case when s ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' then 1 else 0 end $$;
create or replace function public.isnumeric(s numeric) returns integer language sql immutable as 'select 1';
create or replace function public.isdate(s text) returns integer language plpgsql stable as
  'begin perform s::timestamp; return 1; exception when others then return 0; end';
create or replace function public.round(x double precision, n integer) returns double precision language sql immutable as 'select round(x::numeric, n)::double precision';
create or replace function public.round(x numeric, n integer, f integer) returns numeric language sql immutable as 'select case when f <> 0 then trunc(x, n) else round(x, n) end';
create or replace function public.datediff(u text, a timestamp, b timestamp) returns integer language sql immutable as $$
  select case u when 'year' then extract(year from b) - extract(year from a)
    when 'quarter' then (extract(year from b) * 4 + extract(quarter from b)) - (extract(year from a) * 4 + extract(quarter from a))
    when 'month' then (extract(year from b) * 12 + extract(month from b)) - (extract(year from a) * 12 + extract(month from a))
    when 'week' then (date_trunc('week', b + interval '1 day')::date - date_trunc('week', a + interval '1 day')::date) / 7
    when 'hour' then extract(epoch from date_trunc('hour', b) - date_trunc('hour', a)) / 3600
    when 'minute' then extract(epoch from date_trunc('minute', b) - date_trunc('minute', a)) / 60
    when 'second' then extract(epoch from date_trunc('second', b) - date_trunc('second', a))
    when 'millisecond' then extract(epoch from b - a) * 1000
    else b::date - a::date end::integer $$;
create or replace function public.dateadd(u text, n double precision, d timestamp) returns timestamp language sql immutable as $$
  select d + trunc(n) * case u when 'quarter' then interval '3 month' when 'doy' then interval '1 day' when 'dow' then interval '1 day'
    else ('1 ' || u)::interval end $$;
create or replace function public.datepart(u text, d timestamp) returns integer language sql immutable as $$
  select case u when 'dow' then extract(dow from d)::integer + 1 when 'millisecond' then floor(extract(milliseconds from d))::integer % 1000
    else floor(date_part(u, d))::integer end $$;
create or replace function public.datename(u text, d timestamp) returns text language sql immutable as $$
  select case u when 'month' then trim(to_char(d, 'Month')) when 'dow' then trim(to_char(d, 'Day')) else datepart(u, d)::text end $$;
create or replace function public.year(d timestamp) returns integer language sql immutable as 'select extract(year from d)::integer';
create or replace function public.month(d timestamp) returns integer language sql immutable as 'select extract(month from d)::integer';
create or replace function public.day(d timestamp) returns integer language sql immutable as 'select extract(day from d)::integer';
create or replace function public.eomonth(d timestamp) returns date language sql immutable as $$ select (date_trunc('month', d) + interval '1 month - 1 day')::date $$;
create or replace function public.db_name() returns text language sql stable as 'select current_schema()::text';
create or replace function public.db_id(n text) returns integer language sql stable as 'select oid::integer from pg_namespace where nspname = lower(n)';
create or replace function public.object_id(n text, t text default null) returns integer language plpgsql stable as $$
  declare p text[] := string_to_array(lower(replace(replace(n, '[', ''), ']', '')), '.'); b text := p[array_length(p, 1)];
          d text := case when array_length(p, 1) >= 3 then p[1] end;
  begin
    if d is null or d in ('tempdb', 'master') or b like '#%' then return to_regclass(quote_ident(b))::oid::integer; end if;
    return to_regclass(quote_ident(d) || '.' || quote_ident(b))::oid::integer;
  end $$;
create or replace view sys.objects as select c.oid::integer as object_id, c.relname::text as name,
  (case c.relkind when 'v' then 'V' else 'U' end)::char(2) as type, n.nspname::text as schema_name
  from pg_class c join pg_namespace n on n.oid = c.relnamespace
  where c.relkind in ('r', 'v', 'p') and (n.nspname = current_schema() or n.oid = pg_my_temp_schema());
create or replace view sys.tables as select * from sys.objects where type = 'U';
create or replace view sys.views as select * from sys.objects where type = 'V';
create or replace view sys.columns as select a.attrelid::integer as object_id, a.attname::text as name, a.attnum::integer as column_id
  from pg_attribute a join pg_class c on c.oid = a.attrelid where a.attnum > 0 and not a.attisdropped and c.relkind in ('r', 'v', 'p');
create or replace view sys.databases as select nspname::text as name, oid::integer as database_id from pg_namespace
  where nspname not like 'pg\_%' and nspname not in ('information_schema', 'sys', 'public');
");
        void Op(string op, string l, string r, string fn, string body, string ret)
        {
            sb.Append($"create or replace function public.{fn}(a {l}, b {r}) returns {ret} language sql immutable as '{body}';\n");
            sb.Append($"do $$ begin if not exists (select 1 from pg_operator where oprname = '{op}' and oprleft = '{l}'::regtype and oprright = '{r}'::regtype) " +
                      $"then create operator public.{op} (leftarg = {l}, rightarg = {r}, function = public.{fn}); end if; end $$;\n");
        }
        Op("+", "text", "text", "ss_textplus", "select a || b", "text");
        Op("+", "timestamp", "double precision", "ss_tsplus", "select a + b * interval ''1 day''", "timestamp");
        Op("-", "timestamp", "double precision", "ss_tsminus", "select a - b * interval ''1 day''", "timestamp");
        int k = 0;
        foreach (var op in new[] { "=", "<>", "<", ">", "<=", ">=" })
        {
            Op(op, "text", "numeric", "ss_cmp_tn" + k, $"select a::numeric {op} b", "boolean");
            Op(op, "numeric", "text", "ss_cmp_nt" + k++, $"select a {op} b::numeric", "boolean");
        }
        return sb.ToString();
    }
}
