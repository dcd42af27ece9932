/*
 * Runs every FIDbAccess operation, including bulk copies, inside one SQL Server transaction, on a
 * connection the constructor opens and keeps until Dispose. Commands get their parameters from
 * FISqlConnection.GetParamedCommand and are bound to the shared connection and transaction, so
 * nothing persists until Commit. Dispose rolls back whatever was not committed.
 */
using System.Data;
using System.Data.SqlClient;

namespace Zenlanix.Data
{
    /// <summary>
    /// SQL connection  with transaction support
    /// </summary>
    public sealed class FISqlTransaction : FIDbTransaction
    {
        public FISqlTransaction(string dbstr)
            : base(dbstr)
        {
            Connection = new SqlConnection(dbstr);
            Connection.Open();
            // Begun immediately, so every command below runs in this transaction from the first
            // call.
            Transaction = Connection.BeginTransaction();
        }

        private SqlCommand GetCommand(string sql, params object[] values)
        {
            SqlCommand cmd = FISqlConnection.GetParamedCommand(sql, values);
            cmd.CommandTimeout = CommandTimeout;
            cmd.Connection = (SqlConnection)Connection;
            // SqlClient refuses to run a command on a connection with a pending local transaction
            // unless the command carries that transaction.
            cmd.Transaction = (SqlTransaction)Transaction;
            return cmd;
        }

        public override DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values)
        {
            SqlDataAdapter sqldatatable = new SqlDataAdapter(GetCommand(sql, values));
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
            // No CloseConnection: the shared connection must outlive the reader. While the reader
            // is open, another command on this connection fails unless the connection string
            // enables multiple active result sets.
            return GetCommand(sql, values).ExecuteReader(CommandBehavior.SingleResult);
        }

        /// <summary>
        /// Nothing to do; the constructor already opened the connection.
        /// </summary>
        public override void TestConnection()
        {
        }


        public override void BulkCopy(IDataReader reader, string desttablename)
        {
            // Uses the shared connection and transaction, so bulk-copied rows commit or roll back
            // with the rest of the work.
            SqlBulkCopy bulkcopy = new SqlBulkCopy((SqlConnection)Connection, SqlBulkCopyOptions.Default, (SqlTransaction)Transaction);            
            bulkcopy.BatchSize = 1000; //one thousand rows of batch
            bulkcopy.BulkCopyTimeout = CommandTimeout;
            bulkcopy.DestinationTableName = desttablename;
            // Columns are mapped by identical name, as in FISqlConnection.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string columnname = reader.GetName(i);
                bulkcopy.ColumnMappings.Add(columnname, columnname);
            }

            bulkcopy.WriteToServer(reader);
        }

        public override void BulkCopy(DataTable srctable, string desttablename)
        {
            SqlBulkCopy bulkcopy = new SqlBulkCopy((SqlConnection)Connection, SqlBulkCopyOptions.Default, (SqlTransaction)Transaction);            
            bulkcopy.BatchSize = 1000; //one thousand rows of batch
            bulkcopy.BulkCopyTimeout = CommandTimeout;
            bulkcopy.DestinationTableName = desttablename;

            for (int i = 0; i < srctable.Columns.Count; i++)
            {
                bulkcopy.ColumnMappings.Add(srctable.Columns[i].ColumnName, srctable.Columns[i].ColumnName);
            }

            bulkcopy.WriteToServer(srctable);
        }

    }
}
