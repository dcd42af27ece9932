/*
 * Base class that keeps a connection string and opens a new FISqlConnection for each command,
 * table query or single-value query, or a new FISqlTransaction on request. It also offers static
 * helpers: an ExecSQL that retries on failure, upper-case GUID IDs, and NegativeToNull, which
 * turns negative sentinels into null.
 */
using Zenlanix.Data;
using Zenlanix.ServiceModel;
using System;
using System.Data;


namespace WeltaVex.Contractor
{
    public class BusinessBase
    {
        public string DbConnectionString { get; private set; }
        public BusinessBase(string dbstr)
        {
            DbConnectionString = dbstr;
        }

        /// <summary>
        /// Makes up to retrytimes attempts with a 100 ms pause after each failure. With retrytimes
        /// = 3, the first two failures sleep and the third rethrows the exception; a value of 0 or
        /// 1 allows one attempt.
        /// </summary>
        public static void ExecSQL(FIDbAccess db, int retrytimes, string sql, params object[] values)
        {
            var idx = 0;
            while (true)
            {
                idx++;
                try
                {
                    db.ExecSQL(sql, values);
                    return;
                }
                catch
                {
                    if (idx >= retrytimes)
                        throw;
                    else
                        System.Threading.Thread.Sleep(100);
                }
            }
        }

        protected void ExecSQL(string sql, params object[] values)
        {
            var fic = new FISqlConnection(DbConnectionString);
            fic.ExecSQL(sql, values);
        }

        protected DataTable GetDataTableBySQL(string sql, params object[] values)
        {
            var fic = new FISqlConnection(DbConnectionString);
            // The 120-second timeout applies only to table queries; the other helpers keep the
            // connection's default.
            fic.CommandTimeout = 120;
            return fic.GetDataTableBySQL(sql, values);
        }

        protected object GetRC1BySQL(string sql, params object[] values)
        {
            var fic = new FISqlConnection(DbConnectionString);
            return fic.GetRC1BySQL(sql, values);
        }

        protected FISqlTransaction BeginTransaction()
        {
            return new FISqlTransaction(DbConnectionString);
        }

        public static string NewID()
        {
            return Guid.NewGuid().ToString().ToUpper();
        }

        /// <summary>
        /// Only values below zero become null; zero is kept.
        /// </summary>
        public static decimal? NegativeToNull(decimal v)
        {
            return v < 0 ? (decimal?)null : v;
        }
        public static double? NegativeToNull(double v)
        {
            return v < 0 ? (double?)null : v;
        }
        public static int? NegativeToNull(int v)
        {
            return v < 0 ? (int?)null : v;
        }
    }
}
