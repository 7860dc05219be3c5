// SQL Server stand-in: the shapes that pass between the TDS front (Tds.cs) and the T-SQL engine (Engine.cs).
namespace SqlServerStandIn;

/// <summary>One result column; Type is the CLR type of its values: int, bool (BIT), decimal,
/// double, string, DateTime or byte[].</summary>
public sealed class Column
{
    public string Name;
    public Type Type;
}

/// <summary>What one statement answers: rows (Columns set) or only a count of rows affected (Columns null).</summary>
public sealed class Result
{
    public List<Column> Columns;
    public List<object[]> Rows = new();
    public long RowCount = -1; // -1: no count to report
}

/// <summary>An error as SQL Server reports it (number, message); the front answers it with an ERROR token.</summary>
public sealed class SqlServerException : Exception
{
    public int Number { get; }
    public SqlServerException(int number, string message) : base(message) { Number = number; }
}
