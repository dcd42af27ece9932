/*
 * Adds one shared connection and transaction to FIDbAccess; derived constructors open and begin
 * them, and every command is routed through them. Commit and Rollback act on that transaction,
 * while Dispose releases both the transaction and the connection.
 */
using System;
using System.Data.Common;

namespace Zenlanix.Data
{
    public abstract class FIDbTransaction : FIDbAccess, IDisposable
    {
        public DbTransaction Transaction { get; protected set; }
        public DbConnection Connection { get; protected set; }

        public FIDbTransaction(string dbstr)
            : base(dbstr)
        { }

        public void Commit()
        {
            Transaction.Commit();
        }

        public void Rollback()
        {
            Transaction.Rollback();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Rollback runs on every Dispose. After a Commit it fails, and that error is
            // swallowed, as is each later cleanup error, so every step still runs.
            try { Rollback(); }
            catch { }
            try { Transaction.Dispose(); }
            catch { }
            try { Connection.Close(); }
            catch { }
            Transaction = null;
            Connection = null;            
        }

        #endregion



    }
}
