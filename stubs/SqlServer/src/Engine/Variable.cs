// SQL Server stand-in: a T-SQL variable (or parameter) with its declared type and CLR value.
namespace SqlServerStub.Engine
{
    public sealed class Variable
    {
        public string Name;
        /// <summary>The declared type; null when unknown.</summary>
        public ColumnInfo Type;
        public object Value = System.DBNull.Value;
        /// <summary>For a table variable: the temporary table that holds it.</summary>
        public string Table;
    }
}
