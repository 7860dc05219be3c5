// SQL Server stand-in (not SQL Server): turns one parsed T-SQL statement into PostgreSQL text.
// It walks the ScriptDom tree once, notes the nodes that need rewriting by their first token,
// and renders the token stream, replacing those nodes (TOP -> LIMIT, CONVERT, isnull, names, types...).
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
namespace SqlServerStandIn;

sealed class Translator
{
    readonly IList<TSqlParserToken> tokens;
    readonly Dictionary<int, List<TSqlFragment>> startingAt = new();
    readonly HashSet<TSqlFragment> active = new(), paren = new(), unqualify = new();
    readonly Func<string, string> vars;        // @v / @@x -> SQL literal
    public QueryExpression LimitQuery;          // the statement's own query: SET ROWCOUNT applies to it
    public long Limit;

    public Translator(TSqlFragment root, Func<string, string> vars)
    {
        tokens = root.ScriptTokenStream;
        this.vars = vars;
        root.Accept(new Walker(n =>
        {
            if (n.FirstTokenIndex < 0) return;
            if (n is BinaryQueryExpression b)
                foreach (var q in new[] { b.FirstQueryExpression, b.SecondQueryExpression })
                    if (q is QuerySpecification { TopRowFilter: not null }) paren.Add(q);
            if (n is BinaryQueryExpression { OrderByClause: not null } u) // PostgreSQL orders a UNION by output names only
                u.OrderByClause.Accept(new Walker(c => { if (c is ColumnReferenceExpression) unqualify.Add(c); }));
            if (!startingAt.TryGetValue(n.FirstTokenIndex, out var l)) startingAt[n.FirstTokenIndex] = l = new();
            l.Add(n);
        }));
        foreach (var l in startingAt.Values) l.Sort((a, b) => b.LastTokenIndex.CompareTo(a.LastTokenIndex));
    }

    sealed class Walker : TSqlFragmentVisitor
    {
        readonly Action<TSqlFragment> visit;
        public Walker(Action<TSqlFragment> visit) { this.visit = visit; }
        public override void Visit(TSqlFragment node) => visit(node);
    }

    public string Render(TSqlFragment fragment)
    {
        if (fragment == null) return "";
        int a = fragment.FirstTokenIndex; // ScriptDom starts an EXISTS predicate at its "(": take the keyword too
        if (fragment is ExistsPredicate) while (a > 0 && (tokens[a - 1].TokenType == TSqlTokenType.WhiteSpace || tokens[a - 1].TokenType == TSqlTokenType.Exists)) if (tokens[--a].TokenType == TSqlTokenType.Exists) break;
        return Render(a, fragment.LastTokenIndex);
    }

    /// <summary>Renders tokens first..last, rewriting the widest rewritable node that starts at each token.</summary>
    public string Render(int first, int last)
    {
        var sb = new StringBuilder();
        for (int i = first; i <= last;)
        {
            string s = null; TSqlFragment hit = null;
            if (startingAt.TryGetValue(i, out var l))
                foreach (var n in l)
                {
                    if (n.LastTokenIndex > last || active.Contains(n)) continue;
                    active.Add(n);
                    try { s = Rewrite(n); } finally { active.Remove(n); }
                    if (s != null) { hit = n; break; }
                }
            if (hit != null) { sb.Append(' ').Append(s).Append(' '); i = hit.LastTokenIndex + 1; continue; }
            sb.Append(Token(tokens[i])); i++;
        }
        return sb.ToString();
    }

    string Token(TSqlParserToken token) => token.TokenType switch
    {
        TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment or TSqlTokenType.Semicolon or TSqlTokenType.EndOfFile => " ",
        TSqlTokenType.Identifier => token.Text.ToLowerInvariant(),
        TSqlTokenType.QuotedIdentifier => Quote(Unquote(token.Text)),
        TSqlTokenType.UnicodeStringLiteral => token.Text.Substring(1),
        TSqlTokenType.HexLiteral => token.Text.Length <= 2 ? "''::bytea" : "'\\x" + token.Text.Substring(2) + "'::bytea",
        TSqlTokenType.Variable => vars(token.Text),
        _ => token.Text,
    };

    static string Unquote(string name) => name[0] == '[' ? name[1..^1].Replace("]]", "]") : name[0] == '"' ? name[1..^1].Replace("\"\"", "\"") : name;
    public static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    public static string Name(Identifier identifier) => identifier.QuoteType != QuoteType.NotQuoted || PgReserved.Contains(identifier.Value.ToLowerInvariant()) ? Quote(identifier.Value) : identifier.Value.ToLowerInvariant();

    /// <summary>A table name: db.dbo.t -> "db"."t"; dbo.t -> "t"; sys.columns stays.</summary>
    public static string Table(SchemaObjectName name)
    {
        var schema = name.SchemaIdentifier?.Value?.ToLowerInvariant();
        if (schema is "sys") return schema + "." + name.BaseIdentifier.Value.ToLowerInvariant();
        var database = name.DatabaseIdentifier?.Value;
        var table = Name(name.BaseIdentifier);
        return string.IsNullOrEmpty(database) || Session.SchemaOf(database) == "public" ? table : Quote(database) + "." + table;
    }

    string Rewrite(TSqlFragment fragment)
    {
        switch (fragment)
        {
            case Identifier id: return Name(id);
            case SchemaObjectName so: return Table(so);
            case DataTypeReference d: return PgType(d);
            case QuerySpecification q: return Query(q);
            case SelectScalarExpression s when s.ColumnName != null:
                return Render(s.Expression) + " as " + Quote(s.ColumnName.Value);
            case FunctionCall f: return Function(f);
            case ConvertCall c: return Convert(c.DataType, Render(c.Parameter));
            case CastCall c: return Convert(c.DataType, Render(c.Parameter));
            case ColumnReferenceExpression c when c.MultiPartIdentifier?.Count >= 2 && unqualify.Contains(c):
                return Name(c.MultiPartIdentifier.Identifiers.Last());
        }
        return null;
    }

    string Query(QuerySpecification query)
    {
        // Only the TOP count is used, so TOP ... PERCENT and WITH TIES act as a plain row count
        // here, while SQL Server honors them.
        string limit = query.TopRowFilter != null ? Render(query.TopRowFilter.Expression) : null;
        if (query == LimitQuery && Limit > 0) limit = limit == null ? Limit.ToString() : $"least({limit}, {Limit})";
        if (limit == null) return null;
        string s = query.TopRowFilter == null ? Render(query.FirstTokenIndex, query.LastTokenIndex)
            : Render(query.FirstTokenIndex, query.TopRowFilter.FirstTokenIndex - 1) + Render(query.TopRowFilter.LastTokenIndex + 1, query.LastTokenIndex);
        s += " limit " + limit;
        return paren.Contains(query) ? "(" + s + ")" : s;
    }

    // ---- functions ----
    string Function(FunctionCall call)
    {
        string name = call.FunctionName.Value.ToLowerInvariant();
        var ps = call.Parameters;
        string Argument(int index) => Render(ps[index]);
        string Call(string function, IEnumerable<string> args) =>
            function + "(" + (call.UniqueRowFilter == UniqueRowFilter.Distinct ? "distinct " : "") + string.Join(", ", args) + ")";
        switch (name)
        {
            case "isnull" when ps.Count == 2:
                // With an empty-string fallback the result becomes text, so isnull(intColumn, '')
                // yields '' here, where SQL Server converts '' to the first argument's type and
                // yields 0.
                if (ps[1] is StringLiteral { Value: "" }) return $"coalesce(cast({Argument(0)} as text), '')";
                if (ps[1] is IntegerLiteral il && int.TryParse(il.Value, out int iv) && iv is >= -32768 and <= 32767)
                    return $"coalesce({Argument(0)}, cast({iv} as smallint))";
                return $"coalesce({Argument(0)}, {Argument(1)})";
            case "count": return "cast(" + Call("count", ps.Select(Render)) + " as integer)";
            // PostgreSQL's localtimestamp holds the start time of the transaction, so every
            // statement in one transaction gets the same instant, while SQL Server evaluates
            // getdate afresh for each statement.
            case "getdate": return "localtimestamp";
            case "dateadd" when Render(ps[0]).Trim().ToLowerInvariant() == "day": return $"dateadd('day', {Argument(1)}, {Argument(2)})";
            // Only the day datepart is translated; every other datepart, which SQL Server accepts,
            // fails here with error 155.
            case "dateadd": throw new SqlServerException(155, $"'{Render(ps[0]).Trim()}' is not a datepart option the stand-in knows.");
        }
        return Call(name, ps.Select(Render));
    }

    /// <summary>CONVERT and CAST: to an integer type truncates as SQL Server does; the app's only styled CONVERT reads
    /// a datetime as a date, where the style does not matter.</summary>
    static string Convert(DataTypeReference type, string value)
    {
        string t = PgType(type);
        if ((type as SqlDataTypeReference)?.SqlDataTypeOption is SqlDataTypeOption.Int)
            return $"cast(ss_trunc({value}) as {t})";
        return $"cast({value} as {t})";
    }

    /// <summary>The PostgreSQL type for a T-SQL type; bit is smallint (and smallint is kept for bit alone).</summary>
    public static string PgType(DataTypeReference type)
    {
        var s = (SqlDataTypeReference)type;
        var p = s.Parameters.Select(x => x is MaxLiteral ? "max" : x.Value).ToList();
        string len = p.Count == 0 || p[0] == "max" ? "" : "(" + p[0] + ")";
        // float always becomes double precision, even float(n) with n up to 24, which SQL Server
        // stores as real, and any type not listed becomes text.
        return s.SqlDataTypeOption switch
        {
            SqlDataTypeOption.Int => "integer",
            SqlDataTypeOption.Bit => "smallint",
            SqlDataTypeOption.Decimal => p.Count == 0 ? "numeric(18,0)" : "numeric(" + string.Join(",", p) + ")",
            SqlDataTypeOption.Float => "double precision",
            SqlDataTypeOption.DateTime => "timestamp",
            SqlDataTypeOption.Date => "date",
            SqlDataTypeOption.Char => "char" + (len == "" ? "(1)" : len),
            SqlDataTypeOption.VarChar or SqlDataTypeOption.NVarChar => "varchar" + len,
            SqlDataTypeOption.VarBinary or SqlDataTypeOption.Image => "bytea",
            _ => "text",
        };
    }

    // ---- DDL pieces ----
    public string ColumnDef(ColumnDefinition column)
    {
        var sb = new StringBuilder(Name(column.ColumnIdentifier));
        sb.Append(' ').Append(PgType(column.DataType));
        if (column.IdentityOptions is { } io)
            sb.Append(" generated by default as identity").Append(io.IdentitySeed == null ? "" : $" (start with {Render(io.IdentitySeed)} increment by {Render(io.IdentityIncrement)})");
        if (column.DefaultConstraint != null) sb.Append(" default ").Append(Render(column.DefaultConstraint.Expression));
        foreach (var k in column.Constraints)
            if (k is NullableConstraintDefinition nc) sb.Append(nc.Nullable ? " null" : " not null");
            else if (k is UniqueConstraintDefinition u) sb.Append(u.IsPrimaryKey ? " primary key" : " unique");
        return sb.ToString();
    }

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
        // object_id here looks up the lowercased name as one quoted identifier, so a
        // schema-qualified name such as 'dbo.t' finds nothing, unlike SQL Server. sys.columns
        // exposes only object_id and name, and only for ordinary tables, where SQL Server's view
        // has many more columns and covers views as well.
        var sb = new StringBuilder(@"
select pg_advisory_xact_lock(14330);
create schema if not exists sys;
create or replace function public.ss_trunc(x numeric) returns numeric language sql immutable as 'select trunc(x)';
create or replace function public.dateadd(u text, n double precision, d timestamp) returns timestamp language sql immutable as
  $$ select d + trunc(n) * ('1 ' || u)::interval $$;
create or replace function public.object_id(n text) returns integer language sql stable as 'select to_regclass(quote_ident(lower(n)))::oid::integer';
create or replace view sys.columns as select a.attrelid::integer as object_id, a.attname::text as name
  from pg_attribute a join pg_class c on c.oid = a.attrelid where a.attnum > 0 and not a.attisdropped and c.relkind = 'r';
");
        void Operator(string symbol, string left, string right, string function, string body, string ret)
        {
            sb.Append($"create or replace function public.{function}(a {left}, b {right}) returns {ret} language sql immutable as '{body}';\n");
            sb.Append($"do $$ begin if not exists (select 1 from pg_operator where oprname = '{symbol}' and oprleft = '{left}'::regtype and oprright = '{right}'::regtype) " +
                      $"then create operator public.{symbol} (leftarg = {left}, rightarg = {right}, function = public.{function}); end if; end $$;\n");
        }
        Operator("+", "text", "text", "ss_textplus", "select a || b", "text");
        return sb.ToString();
    }
}
