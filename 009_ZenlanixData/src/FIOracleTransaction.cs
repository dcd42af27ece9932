/*
 * Runs the same operations inside one Oracle transaction. The constructor opens a connection and
 * begins a transaction on it. Every command built by GetCommand reuses FIOracleConnection's
 * parameter rewriting and is bound to that shared connection and transaction. No method here opens
 * or closes the connection per call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Oracle.DataAccess.Client;

namespace Zenlanix.Data
{
    public sealed class FIOracleTransaction : FIDbTransaction
    {
        public FIOracleTransaction(string dbstr)
            : base(dbstr)
        {
            // If opening or beginning throws, the constructor fails and no object is returned.
            this.Connection = new OracleConnection(dbstr);
            this.Connection.Open();
            this.Transaction = this.Connection.BeginTransaction();
        }

        OracleCommand GetCommand(string sql, params object[] values)
        {
            OracleCommand command = FIOracleConnection.GetParamedCommand(sql, values);
            command.CommandTimeout = this.CommandTimeout;
            // Both casts rely on the base-class properties holding the Oracle objects created in
            // the constructor.
            command.Connection = (OracleConnection)this.Connection;
            command.Transaction = (OracleTransaction)this.Transaction;
            return command;
        }

        /// <summary>
        /// Left empty since the constructor has already opened the connection.
        /// </summary>
        public override void TestConnection()
        {
        }

        public override DataTable GetDataTableBySQL(int maxrows, String sql, params Object[] values)
        {
            OracleDataAdapter adt = new OracleDataAdapter(GetCommand(sql, values));
            DataTable table = new DataTable();
            // A negative maxrows loads all rows. Otherwise up to maxrows rows are read from record
            // 0.
            if (maxrows < 0)
            {
                adt.Fill(table);
            }
            else
            {
                adt.Fill(0, maxrows, table);
            }
            return table;
        }

        public override void ExecSQL(String sql, params Object[] values)
        {
            GetCommand(sql, values).ExecuteNonQuery();
        }

        public override object GetRC1BySQL(string sql, params object[] values)
        {
            return GetCommand(sql, values).ExecuteScalar();
        }

        protected override IDataReader GetReaderBySQL(string sql, params object[] values)
        {
            // There is no CloseConnection flag here, so closing the reader leaves open the
            // connection the transaction still uses.
            return GetCommand(sql, values).ExecuteReader(CommandBehavior.SingleResult);
        }

        public override void BulkCopy(IDataReader reader, string desttablename)
        {
            throw new NotImplementedException();
        }

        public override void BulkCopy(DataTable srctable, string desttablename)
        {
            throw new NotImplementedException();
        }
    }
}
