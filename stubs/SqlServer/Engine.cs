// SQL Server stand-in (not SQL Server): runs T-SQL batches on PostgreSQL 15, one schema per SQL Server database.
// ScriptDom parses the batch; a small interpreter runs DECLARE/SET/IF/BEGIN..END and keeps
// variables, @@IDENTITY, @@ROWCOUNT and SET ROWCOUNT here; each other statement is translated to
// PostgreSQL (Translate.cs) and run on its own; results come back typed as SQL Server would type them.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
namespace SqlServerStandIn;

public sealed class Session : IDisposable
{
    static readonly HashSet<string> setUp = new();
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    readonly NpgsqlConnection conn;
    NpgsqlTransaction tran;
    public string Database { get; private set; }

    sealed class Var { public string Type; public object Value; }
    sealed class TableInfo { public string Identity; }

    readonly Dictionary<string, Var> vars = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, TableInfo> tables = new();
    List<Result> results = new();
    object identity;           // @@IDENTITY
    long rowcount;             // @@ROWCOUNT
    long rowLimit;             // SET ROWCOUNT

    public Session(string pgConnectionString, string database)
    {
        conn = new NpgsqlConnection(pgConnectionString);
        conn.Open();
        try
        {
            lock (setUp)
                if (!setUp.Contains(pgConnectionString))
                {
                    using var tx = conn.BeginTransaction();
                    using (var c = new NpgsqlCommand(Translator.Setup(), conn, tx)) c.ExecuteNonQuery();
                    tx.Commit();
                    setUp.Add(pgConnectionString);
                }
            var tz = TimeZoneInfo.Local.HasIanaId ? TimeZoneInfo.Local.Id : "UTC";
            Raw($"set datestyle to 'ISO, MDY'; set timezone to '{tz.Replace("'", "")}'");
            Use(database, 4060);
        }
        catch { conn.Dispose(); throw; }
    }

    /// <summary>The PostgreSQL schema that stands for a SQL Server database.</summary>
    public static string SchemaOf(string database) => database.ToLowerInvariant() is "master" or "tempdb" or "model" or "msdb" or "" ? "public" : database.ToLowerInvariant();

    void Use(string database, int errorNumber)
    {
        var schema = SchemaOf(database);
        if (schema != "public" && Scalar($"select 1 from pg_namespace where nspname = '{schema.Replace("'", "''")}'") == null)
            throw new SqlServerException(errorNumber, errorNumber == 4060
                ? $"Cannot open database \"{database}\" requested by the login. The login failed."
                : $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
        Raw($"set search_path to {Translator.Quote(schema)}, public");
        Database = database;
        tables.Clear();
    }

    public void Begin() { tran = conn.BeginTransaction(); }
    public void Commit() { tran?.Commit(); tran = null; }
    public void Rollback() { tran?.Rollback(); tran = null; }
    public void ResetOptions() { rowLimit = 0; } // a pooled connection's reset puts SET ROWCOUNT back to its default
    public void Dispose() { tran?.Dispose(); conn.Dispose(); }

    /// <summary>Runs one batch; answers every statement's result in order; throws SqlServerException.</summary>
    public List<Result> ExecuteBatch(string sql)
    {
        results = new();
        vars.Clear();
        // Any error ends the whole batch here, and the results of statements already run are not
        // returned. In SQL Server, many errors, such as a duplicate key, end only the failing
        // statement and the batch goes on.
        try { RunScript(sql); }
        catch (SqlServerException) { throw; }
        catch (PostgresException e) { throw Map(e); }
        catch (Exception e) { throw new SqlServerException(50000, e.Message); }
        return results;
    }

    void RunScript(string sql)
    {
        var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0) throw new SqlServerException(102, errors[0].Message);
        foreach (var b in script.Batches)
            foreach (var statement in b.Statements) Exec(statement);
    }

    // ---- the interpreter ----
    void Exec(TSqlStatement statement)
    {
        switch (statement)
        {
            case SelectStatement sel: Select(sel); break;
            case InsertStatement ins: Insert(ins.InsertSpecification, ins); break;
            case UpdateStatement up: Update(up.UpdateSpecification, up); break;
            case DeclareVariableStatement d:
                foreach (var e in d.Declarations)
                {
                    vars[e.VariableName.Value] = new Var { Type = Translator.PgType(e.DataType) };
                    if (e.Value != null) Assign(e.VariableName.Value, e.Value);
                }
                break;
            case SetVariableStatement sv:
                if (sv.Expression == null || sv.AssignmentKind != AssignmentKind.Equals) throw Unsupported(statement);
                Assign(sv.Variable.Name, sv.Expression);
                rowcount = 1;
                break;
            case IfStatement i:
                if (Cond(i.Predicate)) Exec(i.ThenStatement);
                else if (i.ElseStatement != null) Exec(i.ElseStatement);
                break;
            case BeginEndBlockStatement b: foreach (var x in b.StatementList.Statements) Exec(x); break;
            case SetRowCountStatement rc: rowLimit = System.Convert.ToInt64(Scalar("select " + new Translator(rc, VariableLiteral).Render(rc.NumberRows)) ?? 0L); break;
            case UseStatement u: Use(u.DatabaseName.Value, 911); break;
            case CreateDatabaseStatement cd: Raw("create schema if not exists " + Translator.Quote(SchemaOf(cd.DatabaseName.Value))); break;
            case CreateTableStatement or AlterTableAddTableElementStatement: Ddl(statement); break;
            // Any other statement, such as DELETE, EXEC or BEGIN TRANSACTION, fails here with
            // error 50000, where SQL Server would run it.
            default: throw Unsupported(statement);
        }
    }

    static SqlServerException Unsupported(TSqlStatement statement) =>
        new(50000, "The SQL Server stand-in does not support this statement: " + statement.GetType().Name.Replace("Statement", ""));

    void Assign(string name, ScalarExpression expression)
    {
        if (!vars.TryGetValue(name, out var v)) throw new SqlServerException(137, $"Must declare the scalar variable \"{name}\".");
        v.Value = Scalar($"select cast(({new Translator(expression, VariableLiteral).Render(expression)}) as {v.Type})");
    }

    bool Cond(BooleanExpression predicate) => Scalar($"select case when {new Translator(predicate, VariableLiteral).Render(predicate)} then 1 else 0 end") is 1;

    /// <summary>A variable, @@IDENTITY or @@ROWCOUNT as a typed SQL literal.</summary>
    string VariableLiteral(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "@@identity": return Lit(identity, "numeric");
            case "@@rowcount": return rowcount.ToString(Invariant);
        }
        // A variable holding text fails here: Lit casts the value to IFormattable, which string
        // does not implement, so the batch ends with error 50000. SQL Server accepts character
        // variables.
        if (vars.TryGetValue(name, out var v)) return Lit(v.Value, v.Type);
        throw new SqlServerException(137, $"Must declare the scalar variable \"{name}\".");
    }

    /// <summary>A number (the variables are int; @@IDENTITY is an identity value) or null, cast to the type.</summary>
    static string Lit(object value, string type) =>
        $"cast({(value == null || value is DBNull ? "null" : ((IFormattable)value).ToString(null, Invariant))} as {type})";

    // ---- statements ----
    void Select(SelectStatement sel)
    {
        var tr = new Translator(sel, VariableLiteral) { LimitQuery = sel.QueryExpression, Limit = rowLimit };
        var res = Query(tr.Render(sel), Names(sel.QueryExpression));
        rowcount = res.Rows.Count;
        res.RowCount = res.Rows.Count;
        results.Add(res);
    }

    /// <summary>Result column names as SQL Server gives them: the alias, the column as written, or "" (null for a *).</summary>
    static List<string> Names(QueryExpression query)
    {
        while (true)
            if (query is BinaryQueryExpression b) query = b.FirstQueryExpression;
            else if (query is QueryParenthesisExpression p) query = p.QueryExpression;
            else break;
        return (query as QuerySpecification)?.SelectElements.Select(e => e is SelectScalarExpression s
            ? s.ColumnName?.Value ?? (s.Expression is ColumnReferenceExpression { MultiPartIdentifier: not null } c ? c.MultiPartIdentifier.Identifiers.Last().Value : "")
            : null).ToList();
    }

    void Insert(InsertSpecification ins, TSqlStatement stmt)
    {
        if (ins.Target is not NamedTableReference target) throw Unsupported(stmt);
        var tr = new Translator(stmt, VariableLiteral);
        string table = Translator.Table(target.SchemaObject);
        var info = Info(table);
        var cols = ins.Columns.Select(c => Translator.Name(c.MultiPartIdentifier.Identifiers.Last())).ToList();
        string list = cols.Count > 0 ? "(" + string.Join(", ", cols) + ")" : "";
        string src = ins.InsertSource switch
        {
            ValuesInsertSource v => tr.Render(v),
            SelectInsertSource s => tr.Render(s.Select),
            _ => throw Unsupported(stmt),
        };
        var sql = $"insert into {table} {list} {src}" + (info.Identity != null ? " returning " + Translator.Quote(info.Identity) : "");
        var r = Query(sql, null);
        if (info.Identity == null) identity = null;
        else if (r.Rows.Count > 0) identity = r.Rows[^1][^1];
        Count(r.RowCount);
    }

    TableInfo Info(string table)
    {
        if (tables.TryGetValue(table, out var ti)) return ti;
        ti = new TableInfo();
        using (var cmd = Cmd("select a.attname::text from pg_attribute a where a.attrelid = to_regclass(@t) " +
                             "and a.attnum > 0 and not a.attisdropped and a.attidentity <> ''"))
        {
            cmd.Parameters.AddWithValue("t", table);
            ti.Identity = cmd.ExecuteScalar() as string;
        }
        return tables[table] = ti;
    }

    /// <summary>UPDATE t SET c = v, ... WHERE ...</summary>
    void Update(UpdateSpecification upd, TSqlStatement stmt)
    {
        var tr = new Translator(stmt, VariableLiteral);
        // UPDATE with a FROM clause is refused here, although SQL Server supports it.
        if (upd.Target is not NamedTableReference target || upd.FromClause != null) throw Unsupported(stmt);
        string sets = string.Join(", ", upd.SetClauses.Select(sc =>
        {
            if (sc is not AssignmentSetClause { Column: not null, AssignmentKind: AssignmentKind.Equals } a) throw Unsupported(stmt);
            return Translator.Name(a.Column.MultiPartIdentifier.Identifiers.Last()) + " = " + tr.Render(a.NewValue);
        }));
        string sql = $"update {Translator.Table(target.SchemaObject)} set {sets}";
        if (upd.WhereClause?.SearchCondition != null) sql += " where (" + tr.Render(upd.WhereClause.SearchCondition) + ")";
        Count(NonQuery(sql));
    }

    void Ddl(TSqlStatement statement)
    {
        var tr = new Translator(statement, VariableLiteral);
        tables.Clear();
        if (statement is CreateTableStatement ct)
            Raw($"create table {Translator.Table(ct.SchemaObjectName)} ({string.Join(", ", ct.Definition.ColumnDefinitions.Select(tr.ColumnDef))})");
        else if (statement is AlterTableAddTableElementStatement a && a.Definition.ColumnDefinitions.Count > 0)
            Raw($"alter table {Translator.Table(a.SchemaObjectName)} {string.Join(", ", a.Definition.ColumnDefinitions.Select(c => "add column " + tr.ColumnDef(c)))}");
    }

    // ---- PostgreSQL ----
    void Count(long rows)
    {
        rowcount = Math.Max(rows, 0);
        results.Add(new Result { RowCount = rowcount });
    }

    static readonly bool trace = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1";
    NpgsqlCommand Cmd(string sql)
    {
        if (trace) Console.Error.WriteLine("pg> " + sql);
        return new(sql, conn, tran);
    }

    /// <summary>Runs one statement; inside a transaction a savepoint keeps a failed statement from aborting it.</summary>
    TResult Guard<TResult>(Func<TResult> run)
    {
        bool sp = tran != null;
        if (sp) Plain("savepoint ss_stmt");
        try
        {
            var r = run();
            if (sp) Plain("release savepoint ss_stmt");
            return r;
        }
        catch (PostgresException error)
        {
            if (sp) Plain("rollback to savepoint ss_stmt");
            throw Map(error);
        }
    }

    void Plain(string sql) { using var c = Cmd(sql); c.ExecuteNonQuery(); }
    void Raw(string sql) => Guard(() => { Plain(sql); return 0; });
    long NonQuery(string sql) => Guard(() => { using var c = Cmd(sql); return c.ExecuteNonQuery(); });
    object Scalar(string sql) => Guard(() => { using var c = Cmd(sql); var v = c.ExecuteScalar(); return v is DBNull ? null : v; });

    Result Query(string sql, List<string> names) => Guard(() =>
    {
        using var c = Cmd(sql);
        using var r = c.ExecuteReader();
        var res = new Result { Columns = new() };
        int n = r.FieldCount;
        var conv = new Func<object, object>[n];
        int star = names?.IndexOf(null) ?? -1, lastStar = names?.LastIndexOf(null) ?? -1;
        for (int i = 0; i < n; i++)
        {
            string name = r.GetName(i);
            if (names != null && star < 0 && names.Count == n) name = names[i];
            else if (names != null && star >= 0 && i < star) name = names[i];
            else if (names != null && star >= 0 && n - i <= names.Count - 1 - lastStar) name = names[names.Count - (n - i)];
            var (type, f) = Clr(r.GetFieldType(i));
            res.Columns.Add(new Column { Name = name, Type = type });
            conv[i] = f;
        }
        while (r.Read())
        {
            var row = new object[n];
            r.GetValues(row);
            for (int i = 0; i < n; i++) if (conv[i] != null && row[i] is not DBNull) row[i] = conv[i](row[i]);
            res.Rows.Add(row);
        }
        r.Close();
        res.RowCount = r.RecordsAffected >= 0 ? r.RecordsAffected : res.Rows.Count;
        return res;
    });

    /// <summary>The CLR type SQL Server would answer for a PostgreSQL column: smallint is BIT, date is datetime.</summary>
    static (Type, Func<object, object>) Clr(Type type)
    {
        if (type == typeof(short)) return (typeof(bool), v => System.Convert.ToInt16(v) != 0);
        if (type == typeof(int) || type == typeof(decimal) || type == typeof(double) || type == typeof(string)
            || type == typeof(DateTime) || type == typeof(byte[])) return (type, null);
        if (type == typeof(DateOnly)) return (typeof(DateTime), v => ((DateOnly)v).ToDateTime(TimeOnly.MinValue));
        // Other types, such as bigint, come back as invariant text, where SQL Server would answer
        // a long for bigint.
        return (typeof(string), v => System.Convert.ToString(v, Invariant));
    }

    static SqlServerException Map(PostgresException error)
    {
        string Quoted() => System.Text.RegularExpressions.Regex.Match(error.MessageText, "\"([^\"]*)\"").Groups[1].Value;
        return error.SqlState switch
        {
            "42P01" => new(208, $"Invalid object name '{Quoted()}'."),
            "42703" => new(207, $"Invalid column name '{Quoted()}'."),
            "23505" => new(2627, $"Violation of {(error.ConstraintName?.EndsWith("_pkey") == true ? "PRIMARY KEY" : "UNIQUE KEY")} constraint '{error.ConstraintName}'. Cannot insert duplicate key in object '{error.TableName}'."),
            "23502" => new(515, $"Cannot insert the value NULL into column '{error.ColumnName}', table '{error.TableName}'; column does not allow nulls."),
            "22012" => new(8134, "Divide by zero error encountered."),
            _ => new(error.SqlState switch
            {
                "22P02" or "22007" or "22008" => 245, "22001" => 8152, "42883" => 195, "42P07" or "42P06" => 2714, "42701" => 2705,
                "21000" => 512, "23503" => 547, "42601" => 102, "42702" => 209, "3F000" => 911, _ => 50000,
            }, error.MessageText),
        };
    }
}
