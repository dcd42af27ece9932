// SQL Server stand-in: what its TDS front end (src/Tds) and its SQLite engine (src/Engine) exchange.
using System;
using System.Collections.Generic;

namespace SqlServerStub
{
    /// <summary>The SQL Server types that travel: of result columns, parameters and bulk-loaded columns.</summary>
    public enum SqlTypeCode
    {
        Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Money, Float, Real,
        DateTime, Date, Time, DateTime2,
        NVarChar, VarChar, NChar, Char, NText, Text,
        VarBinary, Binary, Image, UniqueIdentifier
    }

    /// <summary>A result column, a parameter's or a bulk-loaded column's type.</summary>
    public class ColumnInfo
    {
        public string Name;
        public SqlTypeCode Type;
        /// <summary>Characters or bytes for the text and binary types; -1 for (max).</summary>
        public int Length = -1;
        public byte Precision = 18, Scale;
        public bool Nullable = true;

        public override string ToString() { return Name + " " + Type; }
    }

    /// <summary>
    /// A parameter of a parameterised command or procedure call. Value holds the CLR value that fits
    /// Type (string, int, long, short, byte, bool, decimal, double, float, DateTime, TimeSpan, Guid, byte[])
    /// or DBNull.Value.
    /// </summary>
    public sealed class ParameterValue : ColumnInfo
    {
        public object Value = DBNull.Value;
        public bool IsOutput;
    }

    /// <summary>Where a batch's outcomes go, in the order the statements produce them.</summary>
    public interface IResultSink
    {
        /// <summary>A result set: its rows hold CLR values that fit the columns' types, or DBNull.Value.</summary>
        void ResultSet(IList<ColumnInfo> columns, IEnumerable<object[]> rows);
        /// <summary>The rows an insert, update or delete touched.</summary>
        void RowCount(int count);
        /// <summary>Text of a PRINT.</summary>
        void Message(string text);
    }

    /// <summary>An error that reaches the client as SqlException with this number and message.</summary>
    public sealed class SqlServerError : Exception
    {
        public int Number { get; private set; }
        public byte Severity { get; private set; }

        public SqlServerError(int number, string message, byte severity = 16) : base(message)
        {
            Number = number;
            Severity = severity;
        }
    }

    /// <summary>The store: one SQLite database file per database name.</summary>
    public interface ISqlEngine
    {
        /// <summary>A session on the named database (null or empty: master); an unknown name is an error 4060.</summary>
        ISqlSession Open(string database);
    }

    /// <summary>One client connection's state: its current database, variables of a batch, transactions.</summary>
    public interface ISqlSession : IDisposable
    {
        /// <summary>The current database (changed by USE).</summary>
        string Database { get; }

        /// <summary>Runs a batch of T-SQL (with the parameters of sp_executesql, if any).</summary>
        void Execute(string sql, IList<ParameterValue> parameters, IResultSink sink);

        /// <summary>Runs a stored procedure; output parameters get their values in place; returns its return value.</summary>
        int ExecuteProcedure(string name, IList<ParameterValue> parameters, IResultSink sink);

        /// <summary>@@trancount.</summary>
        int TransactionCount { get; }
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();

        /// <summary>The columns of a table, in order, with their declared types (for bulk copy's metadata query).</summary>
        IList<ColumnInfo> GetTableColumns(string table);

        /// <summary>Inserts rows into a table (bulk load); the columns name the table's columns that the rows fill.</summary>
        void BulkInsert(string table, IList<ColumnInfo> columns, IEnumerable<object[]> rows);

        /// <summary>sp_reset_connection: rolls back, drops temporary tables and returns to the login's database.</summary>
        void Reset();
    }
}
