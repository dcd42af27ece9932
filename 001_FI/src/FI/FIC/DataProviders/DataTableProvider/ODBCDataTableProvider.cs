/*
 * Plugs ODBC classes into the shared SQLDataProvider, and runs its own query so that the timeout
 * is enforced. LoadDataTableFromDataAdapter opens the connection and hands an OdbcDataQuery to a
 * thread-pool worker. The calling thread then polls it every 100 ms. The worker runs the reader,
 * copies rows into a DataTable, and reports back through the query's Executed, Stop, Table and
 * Exception members, which both threads share. The caller either returns the table, rethrows the
 * worker's exception, or throws a timeout once the limit passes.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Threading;
using System.Diagnostics;

namespace FI.FIC.DataProviders.DataTableProvider
{
    internal sealed class ODBCDataTableProvider : SQLDataProvider
    {
        internal ODBCDataTableProvider(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dt, Guid userid)
            : base(dt, userid)
        {

        }

        protected override DbConnection GetDbConnection()
        {
            return new OdbcConnection(this.DTStructure.DataConnection.ConnectionString);
        }

        protected override DbCommand GetDbCommand()
        {
            DbCommand dbc = new OdbcCommand();
            dbc.CommandTimeout = ((FDataTable)DTStructure).QueryTimeout;
            return dbc;

        }

        protected override void AssignParameterValue(DbCommand dbcmd, bool schemaTable)
        {
            OdbcCommand cmd = (OdbcCommand)dbcmd;
            foreach (FParameter p in Parameters)
            {
                if (!cmd.Parameters.Contains(p.Name))
                    switch (p.DataType)
                    {
                        case DBDataType.Bit:
                            cmd.Parameters.Add(p.Name, OdbcType.Bit).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.DateTime:
                            cmd.Parameters.Add(p.Name, OdbcType.DateTime).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.Numeric:
                            cmd.Parameters.Add(p.Name, OdbcType.Decimal).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.UniqueIdentifier:
                            // UniqueIdentifier values are bound as NVarChar text, not as a Guid
                            // type.
                            cmd.Parameters.Add(p.Name, OdbcType.NVarChar).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.Int:
                            cmd.Parameters.Add(p.Name, OdbcType.Int).Value = GetParamValue(schemaTable, p);
                            break;
                        case DBDataType.NVarchar:
                            cmd.Parameters.Add(p.Name, OdbcType.NVarChar).Value = GetParamValue(schemaTable, p);
                            break;
                        default:
                            break;
                    }
            }
        }

        protected override DbDataAdapter GetDbDataAdapter()
        {
            return new OdbcDataAdapter();
        }

        protected override DataTable LoadDataTableFromDataAdapter(DbConnection db, bool forceRefresh=true)
        {
            DbCommand cmd = this.GetDbCommand(db, false, true);
            cmd.Connection = db;
            db.Open();

            // Despite its name, tSeconds holds milliseconds: a CommandTimeout of 30 gives 30000.
            int tSeconds = cmd.CommandTimeout*1000;
            OdbcDataQuery q=new OdbcDataQuery();
            q.Command=cmd;
            ThreadPool.QueueUserWorkItem(DoLoadDataTableFromDataAdapter, q);
            Stopwatch w = new Stopwatch();
            w.Start();
            // Waits until the worker sets Stop, whether it finished or failed.
            while (!q.Stop)
            {
                Thread.Sleep(100);
                // The limit applies only until ExecuteReader returns. Once Executed is true,
                // reading the rows can take any time. A timeout of 0 or less means no limit. With
                // 30, the check fails after about 30000 ms and throws "@TimeOut@".
                if (!q.Executed&&tSeconds>0&&w.ElapsedMilliseconds>tSeconds)
                {
                    // Setting Stop tells the worker, once ExecuteReader returns, to leave without
                    // building a table.
                    q.Stop = true;
                    throw new Exception("@TimeOut@");
                }
            }
            
            w.Stop();
            // Rethrows the worker's failure on the calling thread, since an exception on a pool
            // thread would not reach the caller.
            if (q.Exception != null) throw q.Exception;
            else return q.Table;
        }

        /// <summary>
        /// Runs on a thread-pool thread. All results go through the shared OdbcDataQuery instead of
        /// a return value.
        /// </summary>
        private void DoLoadDataTableFromDataAdapter(object o)
        {
            OdbcDataQuery q=(OdbcDataQuery)o;
            try
            {
                DataTable dt = new DataTable();
                DbDataReader r = q.Command.ExecuteReader();
                // Set as soon as the reader exists, which stops the caller's timeout check.
                q.Executed = true;
                if (q.Stop) return;//time out
                for (int i = 0; i < r.FieldCount; i++)
                {
                    // When the reader returns duplicate column names, only the first is kept as a
                    // column.
                    if (dt.Columns.Contains(r.GetName(i))) continue;
                    DataColumn col = new DataColumn(r.GetName(i), r.GetFieldType(i));
                    dt.Columns.Add(col);
                }
                while (r.Read())
                {
                    DataRow row = dt.NewRow();
                    foreach (DataColumn col in dt.Columns)
                    {
                        // Copies by column name, so each kept column gets the reader's value for
                        // that name.
                        row[col.ColumnName] = r[col.ColumnName];
                    }
                    dt.Rows.Add(row);
                }
                // Table is set before Stop, so the polling loop finds the table when it sees Stop.
                q.Table=dt;
                q.Stop=true;
            }
            catch (Exception ex)
            {
                // Any failure, including in ExecuteReader, ends the caller's wait.
                q.Stop=true;
                q.Exception = ex;
            }
        }

        /// <summary>
        /// State shared between the caller's polling loop and the worker thread for one query.
        /// </summary>
        class OdbcDataQuery
        {
            public DbCommand Command { get; set; }
            public DataTable Table { get; set; }
            public bool Executed { get; set; }
            public bool Stop { get; set; }
            public Exception Exception { get; set; }
        }
    }
}
