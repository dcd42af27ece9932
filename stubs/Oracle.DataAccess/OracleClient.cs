// Stand-in for Oracle's ODP.NET (Oracle.DataAccess.Client), which NuGet does not serve and no
// Oracle server can be reached here: only the members that Zenlanix.Data's FIOracleConnection and
// FIOracleTransaction call. Opening a connection fails, so every command fails as it would with
// the real client and no reachable server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        ConnectionState _State = ConnectionState.Closed;

        public OracleConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return string.Empty; } }
        public override string ServerVersion { get { return string.Empty; } }
        public override ConnectionState State { get { return _State; } }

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
            throw new NotSupportedException();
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
        public override void Commit() { }
        public override void Rollback() { }
    }

    public sealed class OracleParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OracleParameterCollection : List<OracleParameter>
    {
    }

    public sealed class OracleCommand
    {
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        internal void CheckConnection()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
        }

        public int ExecuteNonQuery()
        {
            CheckConnection();
            throw new NotSupportedException();
        }

        public object ExecuteScalar()
        {
            CheckConnection();
            throw new NotSupportedException();
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            CheckConnection();
            throw new NotSupportedException();
        }
    }

    public sealed class OracleDataAdapter
    {
        readonly OracleCommand _Command;

        public OracleDataAdapter(OracleCommand command)
        {
            _Command = command;
        }

        public int Fill(DataTable table)
        {
            return Fill(0, -1, table);
        }

        public int Fill(int startRecord, int maxRecords, DataTable table)
        {
            _Command.CheckConnection();
            throw new NotSupportedException();
        }
    }
}
