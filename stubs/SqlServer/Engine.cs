// SQL Server stand-in (not SQL Server): runs T-SQL batches on PostgreSQL 15, one schema per SQL Server database.
// ScriptDom parses the batch; a small interpreter runs DECLARE/SET/IF/WHILE/BEGIN..END/TRY..CATCH and keeps
// variables, @@IDENTITY, @@ROWCOUNT and SET ROWCOUNT/NOCOUNT here; each other statement is translated to
// PostgreSQL (Translate.cs) and run on its own; results come back typed as SQL Server would type them.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
namespace SqlServerStandIn;

public sealed class Session : IDisposable
{
    static readonly HashSet<string> setUp = new();
    static readonly CultureInfo CI = CultureInfo.InvariantCulture;
    readonly NpgsqlConnection conn;
    NpgsqlTransaction tran;
    int depth;
    public string Database { get; private set; }

    sealed class Var { public string Type; public object Value; }
    sealed class TableInfo { public List<string> Columns = new(); public string Identity; }
    sealed class Signal : Exception { public readonly string Kind; public Signal(string k) { Kind = k; } }

    readonly Dictionary<string, Var> vars = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, TableInfo> tables = new();
    List<Result> results = new();
    object identity;           // @@IDENTITY
    long rowcount;             // @@ROWCOUNT
    long rowLimit;             // SET ROWCOUNT
    bool nocount;              // SET NOCOUNT
    SqlServerException lastError;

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
    public static string SchemaOf(string db) => db.ToLowerInvariant() is "master" or "tempdb" or "model" or "msdb" or "" ? "public" : db.ToLowerInvariant();

    void Use(string db, int errorNumber)
    {
        var schema = SchemaOf(db);
        if (schema != "public" && Scalar($"select 1 from pg_namespace where nspname = '{schema.Replace("'", "''")}'") == null)
            throw new SqlServerException(errorNumber, errorNumber == 4060
                ? $"Cannot open database \"{db}\" requested by the login. The login failed."
                : $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
        Raw($"set search_path to {Translator.Q(schema)}, public");
        Database = db;
    }

    public void Begin() { if (depth++ == 0) tran = conn.BeginTransaction(); }
    public void Commit() { if (depth > 0 && --depth == 0) { tran.Commit(); tran = null; } }
    public void Rollback() { depth = 0; tran?.Rollback(); tran = null; }
    public void Dispose() { tran?.Dispose(); conn.Dispose(); }

    /// <summary>Runs one batch; answers every statement's result in order; throws SqlServerException.</summary>
    public List<Result> ExecuteBatch(string sql)
    {
        results = new();
        vars.Clear();
        try { RunScript(sql); }
        catch (Signal) { }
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
            foreach (var s in b.Statements) Exec(s);
    }

    // ---- the interpreter ----
    void Exec(TSqlStatement s)
    {
        switch (s)
        {
            case SelectStatement sel: Select(sel); break;
            case InsertStatement ins: Insert(ins.InsertSpecification, ins); break;
            case UpdateStatement up: UpdateDelete(up.UpdateSpecification, up); break;
            case DeleteStatement del: UpdateDelete(del.DeleteSpecification, del); break;
            case DeclareVariableStatement d:
                foreach (var e in d.Declarations)
                {
                    vars[e.VariableName.Value] = new Var { Type = Translator.PgType(e.DataType, true) };
                    if (e.Value != null) Assign(e.VariableName.Value, e.Value, AssignmentKind.Equals);
                }
                break;
            case SetVariableStatement sv:
                if (sv.Expression == null) throw Unsupported(s);
                Assign(sv.Variable.Name, sv.Expression, sv.AssignmentKind);
                rowcount = 1;
                break;
            case IfStatement i:
                if (Cond(i.Predicate)) Exec(i.ThenStatement);
                else if (i.ElseStatement != null) Exec(i.ElseStatement);
                break;
            case WhileStatement w:
                for (int n = 0; Cond(w.Predicate); n++)
                {
                    if (n > 1_000_000) throw new SqlServerException(50000, "WHILE loop ran too long");
                    try { Exec(w.Statement); }
                    catch (Signal g) when (g.Kind == "break") { break; }
                    catch (Signal g) when (g.Kind == "continue") { }
                }
                break;
            case BeginEndBlockStatement b: foreach (var x in b.StatementList.Statements) Exec(x); break;
            case TryCatchStatement tc:
                try { foreach (var x in tc.TryStatements.Statements) Exec(x); }
                catch (Exception e) when (e is SqlServerException or PostgresException)
                {
                    lastError = e as SqlServerException ?? Map((PostgresException)e);
                    foreach (var x in tc.CatchStatements.Statements) Exec(x);
                }
                break;
            case BreakStatement: throw new Signal("break");
            case ContinueStatement: throw new Signal("continue");
            case ReturnStatement: throw new Signal("return");
            case PredicateSetStatement p: if (p.Options.HasFlag(SetOptions.NoCount)) nocount = p.IsOn; break;
            case SetRowCountStatement rc: rowLimit = System.Convert.ToInt64(Scalar("select " + new Translator(rc, V).R(rc.NumberRows)) ?? 0L); break;
            case SetCommandStatement sc:
                foreach (var c in sc.Commands.OfType<GeneralSetCommand>().Where(c => c.CommandType == GeneralSetCommandType.DateFormat))
                    Raw("set datestyle to 'ISO, " + (new Translator(sc, V).R(c.Parameter).Trim().Trim('\'').ToLowerInvariant().StartsWith("d") ? "DMY'" : "MDY'"));
                break;
            case SetOnOffStatement or SetTransactionIsolationLevelStatement or PrintStatement or DropIndexStatement
                or AlterTableConstraintModificationStatement or SaveTransactionStatement or AlterDatabaseStatement: break;
            case UseStatement u: Use(u.DatabaseName.Value, 911); break;
            case CreateDatabaseStatement cd: Raw("create schema if not exists " + Translator.Q(SchemaOf(cd.DatabaseName.Value))); break;
            case DropDatabaseStatement dd:
                foreach (var d in dd.Databases) Raw("drop schema if exists " + Translator.Q(SchemaOf(d.Value)) + " cascade");
                break;
            case BeginTransactionStatement: Begin(); break;
            case CommitTransactionStatement: Commit(); break;
            case RollbackTransactionStatement: Rollback(); break;
            case RaiseErrorStatement re:
                {
                    var tr = new Translator(re, V);
                    var sev = System.Convert.ToInt32(Scalar("select " + tr.R(re.SecondParameter)) ?? 16);
                    var msg = System.Convert.ToString(Scalar("select cast(" + tr.R(re.FirstParameter) + " as text)"), CI);
                    foreach (var a in re.OptionalParameters) // printf-style %s / %d arguments
                    {
                        var m = System.Text.RegularExpressions.Regex.Match(msg, @"%[-+ 0#]*\d*[sdiu]");
                        if (m.Success) msg = msg[..m.Index] + System.Convert.ToString(Scalar("select cast(" + tr.R(a) + " as text)"), CI) + msg[(m.Index + m.Length)..];
                    }
                    if (sev >= 11) throw new SqlServerException(50000, msg);
                    break;
                }
            case ThrowStatement th:
                {
                    if (th.ErrorNumber == null) throw lastError ?? new SqlServerException(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                    var tr = new Translator(th, V);
                    throw new SqlServerException(System.Convert.ToInt32(Scalar("select " + tr.R(th.ErrorNumber))),
                        System.Convert.ToString(Scalar("select cast(" + tr.R(th.Message) + " as text)"), CI));
                }
            case ExecuteStatement ex: Execute(ex); break;
            case CreateTableStatement or AlterTableAddTableElementStatement or AlterTableAlterColumnStatement
                or AlterTableDropTableElementStatement or CreateIndexStatement or CreateViewStatement or AlterViewStatement:
                Ddl(s); break;
            default:
                {
                    var sql = new Translator(s, V).R(s);
                    if (s is DropTableStatement or TruncateTableStatement or DropViewStatement) tables.Clear();
                    Count(NonQuery(sql), s is TruncateTableStatement or DropTableStatement or DropViewStatement);
                    break;
                }
        }
    }

    static SqlServerException Unsupported(TSqlStatement s) =>
        new(50000, "The SQL Server stand-in does not support this statement: " + s.GetType().Name.Replace("Statement", ""));

    void Assign(string name, ScalarExpression e, AssignmentKind kind)
    {
        if (!vars.TryGetValue(name, out var v)) throw new SqlServerException(137, $"Must declare the scalar variable \"{name}\".");
        string x = new Translator(e, V).R(e);
        if (kind != AssignmentKind.Equals)
            x = V(name) + (kind switch
            {
                AssignmentKind.AddEquals => " + ", AssignmentKind.SubtractEquals => " - ", AssignmentKind.MultiplyEquals => " * ",
                AssignmentKind.DivideEquals => " / ", AssignmentKind.ModEquals => " % ", AssignmentKind.BitwiseAndEquals => " & ",
                AssignmentKind.BitwiseOrEquals => " | ", _ => " # ",
            }) + "(" + x + ")";
        v.Value = Scalar($"select cast(({x}) as {v.Type})");
    }

    bool Cond(BooleanExpression p) => Scalar($"select case when {new Translator(p, V).R(p)} then 1 else 0 end") is 1;

    /// <summary>A variable or @@global as a typed SQL literal.</summary>
    string V(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "@@identity": return Lit(identity, "numeric");
            case "@@rowcount": return rowcount.ToString(CI);
            case "@@error" or "@@fetch_status": return "0";
            case "@@trancount": return depth.ToString(CI);
            case "@@spid": return conn.ProcessID.ToString(CI);
            case "@@version": return "'Microsoft SQL Server stand-in over PostgreSQL'";
            case "@@servername": return "'localhost'";
            case "@@language": return "'us_english'";
            case "@@datefirst": return "7";
            case "error_message()": return Lit(lastError?.Message, "text");
            case "error_number()": return Lit(lastError?.Number, "integer");
            case "error_severity()": return "16";
            case "error_state()": return "1";
            case "error_line()": return "1";
            case "error_procedure()": return "cast(null as text)";
        }
        if (vars.TryGetValue(name, out var v)) return Lit(v.Value, v.Type);
        throw new SqlServerException(137, $"Must declare the scalar variable \"{name}\".");
    }

    static string Lit(object v, string type)
    {
        if (v == null || v is DBNull) return $"cast(null as {type})";
        string s = v switch
        {
            string x => "'" + x.Replace("'", "''") + "'",
            DateTime d => "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CI) + "'",
            bool b => b ? "1" : "0",
            byte[] b => "'\\x" + System.Convert.ToHexString(b) + "'",
            DateOnly d => "'" + d.ToString("yyyy-MM-dd", CI) + "'",
            TimeOnly t => "'" + t.ToString("HH:mm:ss.ffffff", CI) + "'",
            TimeSpan t => "'" + t.ToString("c", CI) + "'",
            int or long or short or decimal or double or float or byte or uint => ((IFormattable)v).ToString(null, CI),
            _ => "'" + v.ToString().Replace("'", "''") + "'",
        };
        return $"cast({s} as {type})";
    }

    // ---- statements ----
    void Select(SelectStatement sel)
    {
        var tr = new Translator(sel, V) { LimitQuery = sel.QueryExpression, Limit = rowLimit, Into = sel.Into };
        var qs = sel.QueryExpression as QuerySpecification;
        if (qs != null && qs.SelectElements.Any(e => e is SelectSetVariable))
        {
            tr.Limit = 0;
            var sets = qs.SelectElements.Select(e => (e as SelectSetVariable)?.Variable.Name).ToList();
            foreach (var n in sets) if (n != null && !vars.ContainsKey(n)) throw new SqlServerException(137, $"Must declare the scalar variable \"{n}\".");
            var r = Query(tr.R(sel), null);
            foreach (var row in r.Rows)
                for (int i = 0; i < sets.Count && i < row.Length; i++)
                    if (sets[i] != null) vars[sets[i]].Value = row[i];
            rowcount = r.Rows.Count;
            return;
        }
        var sql = tr.R(sel);
        if (rowLimit > 0 && qs == null) sql += " limit " + rowLimit;
        if (sel.Into != null)
        {
            tables.Clear();
            NonQuery(sql);
            Count(System.Convert.ToInt64(Scalar("select count(*) from " + Translator.Table(sel.Into))));
            return;
        }
        var res = Query(sql, Names(sel.QueryExpression));
        rowcount = res.Rows.Count;
        res.RowCount = nocount ? -1 : res.Rows.Count;
        results.Add(res);
    }

    /// <summary>Result column names as SQL Server gives them: the alias, the column as written, or "" (null for a *).</summary>
    static List<string> Names(QueryExpression q)
    {
        while (true)
            if (q is BinaryQueryExpression b) q = b.FirstQueryExpression;
            else if (q is QueryParenthesisExpression p) q = p.QueryExpression;
            else break;
        return (q as QuerySpecification)?.SelectElements.Select(e => e is SelectScalarExpression s
            ? s.ColumnName?.Value ?? (s.Expression is ColumnReferenceExpression { MultiPartIdentifier: not null } c ? c.MultiPartIdentifier.Identifiers.Last().Value : "")
            : null).ToList();
    }

    void Insert(InsertSpecification ins, TSqlStatement stmt)
    {
        if (ins.Target is not NamedTableReference target) throw Unsupported(stmt);
        var tr = new Translator(stmt, V);
        string table = Translator.Table(target.SchemaObject);
        var info = Info(table);
        var cols = ins.Columns.Select(c => Translator.Name(c.MultiPartIdentifier.Identifiers.Last())).ToList();
        string list = cols.Count > 0 ? "(" + string.Join(", ", cols) + ")"
            : info.Identity != null ? "(" + string.Join(", ", info.Columns.Where(c => c != info.Identity).Select(Translator.Q)) + ")" : "";
        string src = ins.InsertSource switch
        {
            ValuesInsertSource { IsDefaultValues: true } => "default values",
            ValuesInsertSource v => tr.R(v),
            SelectInsertSource s => tr.R(s.Select),
            _ => throw Unsupported(stmt),
        };
        var ret = ins.OutputClause?.SelectColumns.Select(tr.R).ToList() ?? new List<string>();
        int outCols = ret.Count;
        if (info.Identity != null) ret.Add(Translator.Q(info.Identity));
        var sql = $"insert into {table} {list} {src}" + (ret.Count > 0 ? " returning " + string.Join(", ", ret) : "");
        var r = Query(sql, ins.OutputClause == null ? null : ins.OutputClause.SelectColumns.Select(e => e is SelectScalarExpression s
            ? s.ColumnName?.Value ?? (s.Expression is ColumnReferenceExpression { MultiPartIdentifier: not null } c ? c.MultiPartIdentifier.Identifiers.Last().Value : "") : null).ToList());
        if (info.Identity == null) identity = null;
        else if (r.Rows.Count > 0)
        {
            identity = r.Rows[^1][^1];
            if (cols.Any(c => c.Trim('"') == info.Identity))
                Raw($"select setval(pg_get_serial_sequence('{table.Replace("'", "''")}', '{info.Identity}'), (select max({Translator.Q(info.Identity)}) from {table}))");
        }
        if (outCols > 0)
        {
            r.Columns.RemoveRange(outCols, r.Columns.Count - outCols);
            foreach (var row in r.Rows.ToList()) r.Rows[r.Rows.IndexOf(row)] = row[..outCols];
            r.RowCount = nocount ? -1 : r.Rows.Count;
            results.Add(r);
            rowcount = r.Rows.Count;
        }
        else Count(r.RowCount);
    }

    TableInfo Info(string table)
    {
        if (tables.TryGetValue(table, out var ti)) return ti;
        ti = new TableInfo();
        using (var cmd = Cmd("select a.attname::text, a.attidentity <> '' from pg_attribute a where a.attrelid = to_regclass(@t) " +
                             "and a.attnum > 0 and not a.attisdropped and a.attgenerated = '' order by a.attnum"))
        {
            cmd.Parameters.AddWithValue("t", table);
            using var r = cmd.ExecuteReader();
            while (r.Read()) { ti.Columns.Add(r.GetString(0)); if (r.GetBoolean(1)) ti.Identity = r.GetString(0); }
        }
        return tables[table] = ti;
    }

    /// <summary>UPDATE/DELETE, including SQL Server's "UPDATE a SET ... FROM t a JOIN u ..." form.</summary>
    void UpdateDelete(UpdateDeleteSpecificationBase spec, TSqlStatement stmt)
    {
        var tr = new Translator(stmt, V);
        var upd = spec as UpdateSpecification;
        var (targetRef, from, where) = upd != null ? (upd.Target, upd.FromClause, upd.WhereClause)
            : (((DeleteSpecification)spec).Target, ((DeleteSpecification)spec).FromClause, ((DeleteSpecification)spec).WhereClause);
        if (targetRef is not NamedTableReference target) throw Unsupported(stmt);
        string sets = upd == null ? null : string.Join(", ", upd.SetClauses.Select(sc =>
        {
            if (sc is not AssignmentSetClause { Column: not null } a) throw Unsupported(stmt);
            var col = Translator.Name(a.Column.MultiPartIdentifier.Identifiers.Last());
            var val = tr.R(a.NewValue);
            return col + " = " + (a.AssignmentKind switch
            {
                AssignmentKind.AddEquals => col + " + (" + val + ")", AssignmentKind.SubtractEquals => col + " - (" + val + ")",
                AssignmentKind.MultiplyEquals => col + " * (" + val + ")", AssignmentKind.DivideEquals => col + " / (" + val + ")",
                _ => val,
            });
        }));
        string cond = where?.SearchCondition != null ? tr.R(where.SearchCondition) : null;
        string table = Translator.Table(target.SchemaObject), alias = "", rest = null;
        var conds = new List<string>();
        if (from != null)
        {
            var refs = new List<NamedTableReference>();
            foreach (var t in from.TableReferences) Collect(t, refs);
            var name = target.SchemaObject.BaseIdentifier.Value;
            var m = (target.SchemaObject.Count == 1 ? refs.FirstOrDefault(x => string.Equals(x.Alias?.Value, name, StringComparison.OrdinalIgnoreCase)) : null)
                    ?? refs.FirstOrDefault(x => string.Equals(x.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase));
            if (m == null) rest = string.Join(", ", from.TableReferences.Select(tr.R));
            else
            {
                table = Translator.Table(m.SchemaObject);
                var a = Translator.Name(m.Alias ?? m.SchemaObject.BaseIdentifier);
                var others = new List<string>();
                bool ok = true;
                foreach (var t in from.TableReferences)
                {
                    var s = Strip(t, m, conds, tr, ref ok);
                    if (s != null) others.Add(s);
                }
                if (ok) { alias = " as " + a; rest = others.Count > 0 ? string.Join(", ", others) : null; }
                else
                {   // the target is inside an outer join: join it to itself by ctid
                    conds.Clear();
                    alias = " as ss_t";
                    rest = string.Join(", ", from.TableReferences.Select(tr.R));
                    conds.Add("ss_t.ctid = " + a + ".ctid");
                }
            }
        }
        if (cond != null) conds.Add("(" + cond + ")");
        string sql = upd != null
            ? $"update {table}{alias} set {sets}" + (rest != null ? " from " + rest : "")
            : $"delete from {table}{alias}" + (rest != null ? " using " + rest : "");
        if (conds.Count > 0) sql += " where " + string.Join(" and ", conds);
        Count(NonQuery(sql));
    }

    static void Collect(TableReference t, List<NamedTableReference> refs)
    {
        if (t is NamedTableReference n) refs.Add(n);
        else if (t is JoinTableReference j) { Collect(j.FirstTableReference, refs); Collect(j.SecondTableReference, refs); }
        else if (t is JoinParenthesisTableReference p) Collect(p.Join, refs);
    }

    /// <summary>Renders a FROM item without the target table m; its inner-join condition moves to conds.</summary>
    static string Strip(TableReference t, NamedTableReference m, List<string> conds, Translator tr, ref bool ok)
    {
        if (t == m) return null;
        var refs = new List<NamedTableReference>();
        Collect(t, refs);
        if (!refs.Contains(m)) return tr.R(t);
        if (t is QualifiedJoin j)
        {
            bool inner = j.QualifiedJoinType == QualifiedJoinType.Inner;
            if (j.SecondTableReference == m && inner) { conds.Add("(" + tr.R(j.SearchCondition) + ")"); return tr.R(j.FirstTableReference); }
            var refs1 = new List<NamedTableReference>();
            Collect(j.FirstTableReference, refs1);
            if (refs1.Contains(m) && (inner || j.QualifiedJoinType == QualifiedJoinType.LeftOuter))
            {
                var left = Strip(j.FirstTableReference, m, conds, tr, ref ok);
                if (left == null)
                {
                    if (!inner) { ok = false; return null; }
                    conds.Add("(" + tr.R(j.SearchCondition) + ")");
                    return tr.R(j.SecondTableReference);
                }
                return left + (inner ? " join " : " left join ") + tr.R(j.SecondTableReference) + " on " + tr.R(j.SearchCondition);
            }
        }
        ok = false;
        return null;
    }

    void Ddl(TSqlStatement s)
    {
        var tr = new Translator(s, V);
        var items = new List<string>();
        tables.Clear();
        switch (s)
        {
            case CreateTableStatement ct:
                items.AddRange(ct.Definition.ColumnDefinitions.Select(tr.ColumnDef).Where(x => x != null));
                items.AddRange(ct.Definition.TableConstraints.Select(tr.Constraint).Where(x => x != null));
                Raw($"create {(ct.SchemaObjectName.BaseIdentifier.Value.StartsWith('#') ? "temp " : "")}table {Translator.Table(ct.SchemaObjectName)} ({string.Join(", ", items)})");
                return;
            case AlterTableAddTableElementStatement a:
                foreach (var c in a.Definition.ColumnDefinitions)
                    if (tr.ColumnDef(c) is string cd) items.Add("add column " + cd);
                foreach (var k in a.Definition.TableConstraints)
                    if (k is DefaultConstraintDefinition { Column: not null } dc) items.Add($"alter column {Translator.Name(dc.Column)} set default {tr.R(dc.Expression)}");
                    else if (tr.Constraint(k) is string cs) items.Add("add " + cs);
                break;
            case AlterTableAlterColumnStatement ac:
                {
                    var c = Translator.Name(ac.ColumnIdentifier);
                    if (ac.DataType != null)
                    {
                        var t = Translator.PgType(ac.DataType, true);
                        items.Add($"alter column {c} type {t} using {c}::{t}");
                    }
                    if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NotNull) items.Add($"alter column {c} set not null");
                    if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.Null) items.Add($"alter column {c} drop not null");
                    break;
                }
            case AlterTableDropTableElementStatement ad:
                foreach (var e in ad.AlterTableDropTableElements.Where(e => e.TableElementType == TableElementType.Column))
                    items.Add("drop column " + (e.IsIfExists ? "if exists " : "") + Translator.Name(e.Name));
                break;
            case CreateIndexStatement ci:
                Raw($"create {(ci.Unique ? "unique " : "")}index on {Translator.Table(ci.OnName)} (" +
                    string.Join(", ", ci.Columns.Select(c => Translator.Name(c.Column.MultiPartIdentifier.Identifiers.Last()) + (c.SortOrder == SortOrder.Descending ? " desc" : ""))) + ")");
                return;
            case ViewStatementBody v:
                Raw($"create or replace view {Translator.Table(v.SchemaObjectName)}" +
                    (v.Columns.Count > 0 ? " (" + string.Join(", ", v.Columns.Select(Translator.Name)) + ")" : "") + " as " + tr.R(v.SelectStatement));
                return;
        }
        if (items.Count > 0) Raw($"alter table {Translator.Table(((AlterTableStatement)s).SchemaObjectName)} {string.Join(", ", items)}");
    }

    void Execute(ExecuteStatement ex)
    {
        var tr = new Translator(ex, V);
        string sql;
        if (ex.ExecuteSpecification.ExecutableEntity is ExecutableStringList sl)
            sql = string.Concat(sl.Strings.Select(x => System.Convert.ToString(Scalar("select cast(" + tr.R(x) + " as text)"), CI)));
        else if (ex.ExecuteSpecification.ExecutableEntity is ExecutableProcedureReference p
                 && p.ProcedureReference?.ProcedureReference?.Name.BaseIdentifier.Value.ToLowerInvariant() == "sp_executesql" && p.Parameters.Count == 1)
            sql = System.Convert.ToString(Scalar("select cast(" + tr.R(p.Parameters[0].ParameterValue) + " as text)"), CI);
        else
        {
            var name = (ex.ExecuteSpecification.ExecutableEntity as ExecutableProcedureReference)?.ProcedureReference?.ProcedureReference?.Name.BaseIdentifier.Value;
            throw new SqlServerException(2812, $"Could not find stored procedure '{name}'.");
        }
        var saved = new Dictionary<string, Var>(vars, StringComparer.OrdinalIgnoreCase);
        vars.Clear();
        try { RunScript(sql); }
        finally { vars.Clear(); foreach (var kv in saved) vars[kv.Key] = kv.Value; }
    }

    // ---- PostgreSQL ----
    void Count(long n, bool silent = false)
    {
        rowcount = Math.Max(n, 0);
        if (!nocount && !silent) results.Add(new Result { RowCount = Math.Max(n, 0) });
    }

    static readonly bool trace = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1";
    NpgsqlCommand Cmd(string sql)
    {
        if (trace) Console.Error.WriteLine("pg> " + sql);
        return new(sql, conn, tran);
    }

    /// <summary>Runs one statement; inside a transaction a savepoint keeps a failed statement from aborting it.</summary>
    T Guard<T>(Func<T> f)
    {
        bool sp = tran != null;
        if (sp) Plain("savepoint ss_stmt");
        try
        {
            var r = f();
            if (sp) Plain("release savepoint ss_stmt");
            return r;
        }
        catch (PostgresException e)
        {
            if (sp) Plain("rollback to savepoint ss_stmt");
            throw Map(e);
        }
    }

    void Plain(string sql) { using var c = Cmd(sql); c.ExecuteNonQuery(); }
    void Raw(string sql) => Guard(() => { Plain(sql); return 0; });
    long NonQuery(string sql) => Guard(() => { using var c = Cmd(sql); return (long)c.ExecuteNonQuery(); });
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

    /// <summary>The CLR type SQL Server would answer for a PostgreSQL column: smallint is BIT, count() is int.</summary>
    static (Type, Func<object, object>) Clr(Type t)
    {
        if (t == typeof(short)) return (typeof(bool), v => System.Convert.ToInt16(v) != 0);
        if (t == typeof(int) || t == typeof(long) || t == typeof(decimal) || t == typeof(double) || t == typeof(float) || t == typeof(string)
            || t == typeof(DateTime) || t == typeof(byte[]) || t == typeof(Guid) || t == typeof(bool)) return (t, null);
        if (t == typeof(DateOnly)) return (typeof(DateTime), v => ((DateOnly)v).ToDateTime(TimeOnly.MinValue));
        if (t == typeof(DateTimeOffset)) return (typeof(DateTime), v => ((DateTimeOffset)v).LocalDateTime);
        if (t == typeof(uint) || t == typeof(byte) || t == typeof(sbyte)) return (typeof(long), v => System.Convert.ToInt64(v));
        return (typeof(string), v => v switch
        {
            TimeSpan ts => ts.ToString(@"hh\:mm\:ss", CI),
            TimeOnly to => to.ToString("HH:mm:ss", CI),
            _ => System.Convert.ToString(v, CI),
        });
    }

    static SqlServerException Map(PostgresException e) => new(e.SqlState switch
    {
        "23505" => 2627, "42P01" => 208, "42703" => 207, "22P02" or "22007" or "22008" => 245, "23502" => 515,
        "22001" => 8152, "22012" => 8134, "42883" => 195, "42P07" or "42P06" => 2714, "42701" => 2705,
        "21000" => 512, "23503" => 547, "42601" => 102, "42702" => 209, "3F000" => 911, _ => 50000,
    }, e.MessageText);
}
