/*
 * Runs every FIDbAccess operation inside one ODBC transaction, on a connection the constructor
 * opens and keeps until Dispose. Commands use FIOdbcConnection's parameter handling and are bound
 * to that connection and transaction. Nothing here closes the connection, so the caller must
 * Commit or Rollback and then Dispose.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace Zenlanix.Data
{
    /// <summary>
    /// ODBC dbaccess with transaction support
    /// </summary>
    public sealed class FIOdbcTransaction : FIDbTransaction
    {
        public FIOdbcTransaction(string dbstr)
            : base(dbstr)
        {
            // Opening the connection and beginning the transaction here means a connection failure
            // throws from the constructor.
            Connection = new OdbcConnection(dbstr);
            Connection.Open();
            Transaction = Connection.BeginTransaction();
        }

        private OdbcCommand GetCommand(string sql, params object[] values)
        {
            OdbcCommand cmd = FIOdbcConnection.GetParamedCommand(sql, values);
            cmd.Connection = (OdbcConnection)Connection;
            // Binds each command to the shared connection and transaction, so all the work commits
            // or rolls back together.
            cmd.Transaction = (OdbcTransaction)Transaction;
            cmd.CommandTimeout = CommandTimeout;
            return cmd;
        }

        public override DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values)
        {
            OdbcDataAdapter sqldatatable = new OdbcDataAdapter(GetCommand(sql, values));
            DataTable result = new DataTable();
            if (maxrows < 0)
                sqldatatable.Fill(result);
            else
                sqldatatable.Fill(0, maxrows, result);
            return result;
        }

        public override void ExecSQL(string sql, params object[] values)
        {
            GetCommand(sql, values).ExecuteNonQuery();
        }

        public override object GetRC1BySQL(string sql, params object[] values)
        {
            return GetCommand(sql, values).ExecuteScalar();
        }

        protected override IDataReader GetReaderBySQL(string sql, params object[] values)
        {
            // No CloseConnection here: closing the reader must leave the shared connection open
            // for later commands.
            return GetCommand(sql, values).ExecuteReader(CommandBehavior.SingleResult);
        }

        /// <summary>
        /// Nothing to test; the constructor already opened the connection.
        /// </summary>
        public override void TestConnection()
        {
        }

        public override void BulkCopy(IDataReader reader, string desttablename)
        {
            throw new NotSupportedException();
        }

        public override void BulkCopy(DataTable srctable, string desttablename)
        {
            throw new NotSupportedException();
        }
    }
}
