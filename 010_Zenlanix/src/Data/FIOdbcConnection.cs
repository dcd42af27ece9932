/*
 * Implements FIDbAccess over ODBC with a new connection per call: each method opens a connection,
 * runs one command and disposes the connection before returning. The exception is GetReaderBySQL,
 * whose connection closes together with its reader. SQL text carries {0}, {1} ... slots, which
 * GetParamedSQL fills with ODBC "?" markers, and GetParamedCommand adds one parameter per value in
 * the same order. The transaction class reuses GetParamedCommand.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace Zenlanix.Data
{
    /// <summary>
    /// An ODBC Connection class
    /// </summary>
    public sealed class FIOdbcConnection : FIDbAccess
    {
        /// <summary>
        /// ODBC binds parameters by position, so every slot gets the same marker.
        /// </summary>
        private const string PARAM_PLACE_HOLDER = "?";

        public FIOdbcConnection(string dbstr) : base(dbstr)
        {
        }

        private static string GetParamedSQL(string s, int paramscount)
        {
            string[] paramstring = new string[paramscount];
            for (int i = 0; i < paramscount; i++)
            {
                paramstring[i] = PARAM_PLACE_HOLDER;
            }
            // "SELECT * FROM t WHERE a={0} AND b={1}" with two values gives "... a=? AND b=?"; any
            // slot index at or above paramscount makes String.Format throw.
            return String.Format(s, paramstring);
        }

        internal static OdbcCommand GetParamedCommand(string s, object[] objects)
        {
            OdbcCommand cmd = new OdbcCommand();
            // Placeholder timeout; GetCommand and the transaction class overwrite it with
            // CommandTimeout.
            cmd.CommandTimeout = 120;
            // With no values, the text is used unformatted, so braces need no escaping; with
            // values, literal braces must be written as {{ and }}.
            if (objects == null || objects.Length == 0)
            {
                cmd.CommandText = s;
            }
            else
            {
                cmd.CommandText = GetParamedSQL(s, objects.Length);
                for (int i = 0; i < objects.Length; i++)
                {
                    OdbcParameter pm = new OdbcParameter();
                    // Names like ?0 are only labels; the order in Parameters decides which ? each
                    // value binds to.
                    pm.ParameterName = PARAM_PLACE_HOLDER + i.ToString();
                    // A null value is sent as DBNull.Value, giving SQL NULL.
                    pm.Value = objects[i] ?? DBNull.Value;
                    cmd.Parameters.Add(pm);
                }
            }
            return cmd;
        }

        private OdbcCommand GetCommand(OdbcConnection db, string sql, params object[] values)
        {
            OdbcCommand cmd = GetParamedCommand(sql, values);
            cmd.CommandTimeout = CommandTimeout;
            cmd.Connection = db;
            return cmd;
        }

        public override DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values)
        {
            using (OdbcConnection db = new OdbcConnection(ConnectionString))
            {
                db.Open();
                OdbcDataAdapter sqldatatable = new OdbcDataAdapter(GetCommand(db, sql, values));
                DataTable result = new DataTable();
                // A negative value fills all rows; 0 or more is passed as maxRecords, where 0 also
                // means all rows.
                if (maxrows < 0)
                    sqldatatable.Fill(result);
                else
                    sqldatatable.Fill(0, maxrows, result);
                return result;
            }
        }

        public override void ExecSQL(string sql, params object[] values)
        {
            using (OdbcConnection db = new OdbcConnection(ConnectionString))
            {
                db.Open();
                OdbcCommand result = GetCommand(db, sql, values);
                result.ExecuteNonQuery();
            }
        }

        public override object GetRC1BySQL(string sql, params object[] values)
        {
            using (OdbcConnection db = new OdbcConnection(ConnectionString))
            {
                db.Open();
                return GetCommand(db, sql, values).ExecuteScalar();
            }
        }

        protected override IDataReader GetReaderBySQL(string sql, params object[] values)
        {

            // On success the connection is not disposed here; CloseConnection ties it to the reader, which
            // the caller must close.
            OdbcConnection db = new OdbcConnection(ConnectionString);
            try
            {
                db.Open();
                // SingleResult limits the reader to the first result set.
                return GetCommand(db, sql, values).ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.CloseConnection);
            }
            catch
            {
                // If Open or execution fails, no reader owns the connection, so it is disposed
                // here before rethrowing.
                db.Dispose();
                throw;
            }

        }

        public override void TestConnection()
        {
            using (OdbcConnection db = new OdbcConnection(ConnectionString))
            {
                // Throws from Open if the connection cannot be made; on success nothing is left
                // open.
                db.Open();
            }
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
