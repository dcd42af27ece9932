// Stand-in for Oracle's ODP.NET (Oracle.DataAccess.Client), which NuGet does not serve and no
// Oracle server can be reached here: only the members that Zenlanix.Data's FIOracleConnection and
// FIOracleTransaction and 001_FI's Oracle data table provider call. Opening a connection fails, so
// every command fails as it would with the real client and no reachable server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        ConnectionState _State = ConnectionState.Closed;

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return string.Empty; } }
        public override string ServerVersion { get { return string.Empty; } }
        public override ConnectionState State { get { return _State; } }

        /// <summary>
        /// Open always throws InvalidOperationException and leaves the state Closed. ODP.NET
        /// instead connects to the server named in ConnectionString and reports a failure as an
        /// OracleException.
        /// </summary>
        public override void Open()
        {
            throw new InvalidOperationException("ODP.NET is not available on this machine: no Oracle connection can be opened.");
        }

        public override void Close()
        {
            _State = ConnectionState.Closed;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new OracleTransaction BeginTransaction()
        {
            return (OracleTransaction)base.BeginTransaction();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (_State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            return new OracleTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand { Connection = this };
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        readonly OracleConnection _Connection;
        readonly IsolationLevel _IsolationLevel;

        internal OracleTransaction(OracleConnection connection, IsolationLevel isolationLevel)
        {
            _Connection = connection;
            _IsolationLevel = isolationLevel;
        }

        public override IsolationLevel IsolationLevel { get { return _IsolationLevel; } }
        protected override DbConnection DbConnection { get { return _Connection; } }
        /// <summary>
        /// Commit and Rollback do nothing in this stub, while ODP.NET sends them to the server.
        /// </summary>
        public override void Commit() { }
        public override void Rollback() { }
    }

    /// <summary>Types of Oracle parameters (the ones callers name).</summary>
    public enum OracleDbType
    {
        Int16,
        Int32,
        Int64,
        Decimal,
        Date,
        TimeStamp,
        Raw,
        Varchar2,
        NVarchar2,
        Char,
        Clob,
        Blob
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter()
        {
        }

        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleDbType OracleDbType { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class OracleParameterCollection : DbParameterCollection, IEnumerable<OracleParameter>
    {
        readonly List<OracleParameter> _Items = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter parameter)
        {
            _Items.Add(parameter);
            return parameter;
        }

        public OracleParameter Add(string parameterName, OracleDbType type)
        {
            return Add(new OracleParameter(parameterName, type));
        }

        public new OracleParameter this[int index] { get { return _Items[index]; } set { _Items[index] = value; } }

        public override int Count { get { return _Items.Count; } }
        public override object SyncRoot { get { return ((System.Collections.ICollection)_Items).SyncRoot; } }
        public override int Add(object value) { _Items.Add((OracleParameter)value); return _Items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { _Items.Clear(); }
        public override bool Contains(object value) { return _Items.Contains(value as OracleParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((System.Collections.ICollection)_Items).CopyTo(array, index); }
        public override System.Collections.IEnumerator GetEnumerator() { return _Items.GetEnumerator(); }
        IEnumerator<OracleParameter> IEnumerable<OracleParameter>.GetEnumerator() { return _Items.GetEnumerator(); }
        protected override DbParameter GetParameter(int index) { return _Items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _Items[IndexOf(parameterName)]; }
        public override int IndexOf(object value) { return _Items.IndexOf(value as OracleParameter); }
        public override int IndexOf(string parameterName) { return _Items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)); }
        public override void Insert(int index, object value) { _Items.Insert(index, (OracleParameter)value); }
        public override void Remove(object value) { _Items.Remove(value as OracleParameter); }
        public override void RemoveAt(int index) { _Items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _Items.RemoveAt(IndexOf(parameterName)); }
        protected override void SetParameter(int index, DbParameter value) { _Items[index] = (OracleParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _Items[IndexOf(parameterName)] = (OracleParameter)value; }
    }

    public sealed class OracleCommand : DbCommand
    {
        readonly OracleParameterCollection _Parameters = new OracleParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleTransaction Transaction { get; set; }
        public new OracleParameterCollection Parameters { get { return _Parameters; } }

        protected override DbConnection DbConnection { get { return Connection; } set { Connection = (OracleConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _Parameters; } }
        protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (OracleTransaction)value; } }

        internal void CheckConnection()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
        }

        /// <summary>
        /// Cancel does nothing here, while ODP.NET asks the server to stop the running command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }

        /// <summary>
        /// Each Execute method first requires an open connection and then throws
        /// NotSupportedException even when it has one, where ODP.NET would run CommandText on the
        /// server. Since Open never succeeds, callers get the InvalidOperationException from
        /// CheckConnection.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            CheckConnection();
            throw new NotSupportedException();
        }

        public override object ExecuteScalar()
        {
            CheckConnection();
            throw new NotSupportedException();
        }

        public new OracleDataReader ExecuteReader(CommandBehavior behavior)
        {
            CheckConnection();
            throw new NotSupportedException();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }
    }

    /// <summary>A reader is never made: no command can run without a server.</summary>
    public abstract class OracleDataReader : DbDataReader
    {
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter()
        {
        }

        public OracleDataAdapter(OracleCommand command)
        {
            SelectCommand = command;
        }

        public new OracleCommand SelectCommand
        {
            get { return (OracleCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        /// <summary>
        /// Check demands a connection that is already open and throws otherwise. ODP.NET's adapter,
        /// like any DbDataAdapter, opens a closed connection for the fill and closes it afterwards.
        /// </summary>
        public override int Fill(DataSet dataSet)
        {
            Check();
            return base.Fill(dataSet);
        }

        public new int Fill(DataTable table)
        {
            return Fill(0, -1, table);
        }

        /// <summary>
        /// This stub never reads rows into the table: after the check it throws
        /// NotSupportedException and ignores startRecord and maxRecords.
        /// </summary>
        public int Fill(int startRecord, int maxRecords, DataTable table)
        {
            Check();
            throw new NotSupportedException();
        }

        void Check()
        {
            OracleCommand command = base.SelectCommand as OracleCommand;
            if (command == null)
                throw new InvalidOperationException("The adapter has no select command.");
            command.CheckConnection();
        }
    }

    public sealed class OracleException : DbException
    {
        public OracleException(int number, string message)
            : base(message)
        {
            Number = number;
        }

        /// <summary>The ORA- error number.</summary>
        public int Number { get; private set; }
    }
}
