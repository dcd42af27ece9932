using System;
using System.Collections.Generic;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Provides multi-threaded execution of SQL statements for the FIC cache data.
    /// </summary>
    internal sealed class FICCacheDBThread
    {
        #region Public Properties
        public List<string> SQLList = new List<string>();
        public string LastError = string.Empty;
        #endregion

        #region Private Fields
        /// <summary>
        /// This semaphore caps concurrent statements at PoolSize. Threads are still created one per
        /// statement, and only execution is throttled.
        /// </summary>
        System.Threading.Semaphore ThreadPool;
        private const int PoolSize = 4;
        int ThreadCount;
        #endregion

        #region Public Methods
        public void Execute()
        {
            // Threads left running by an earlier call still use the current semaphore and count.
            while (ThreadCount > 0)
            {
                System.Threading.Thread.Sleep(10);
            }
            ThreadPool = new System.Threading.Semaphore(PoolSize, PoolSize);
            ThreadCount = 0;
            LastError = string.Empty;

            // Attempt to start a thread for each SQL statement.
            // Once all threads are started, wait until ThreadCount
            //  counts down to zero or an error is reported.
            foreach (string sql in SQLList)
            {
                System.Threading.Interlocked.Increment(ref this.ThreadCount);
                System.Threading.Thread thread = new System.Threading.Thread(this.ExecSQL);
                thread.Start(sql);
                // This check only stops launching more threads. Threads already started keep
                // running after Execute returns.
                if (!string.IsNullOrEmpty(LastError))
                    return;
            }
            // Waits until every started thread has decremented the count. The first error reported
            // returns early without waiting for the others.
            while (ThreadCount > 0 && string.IsNullOrEmpty(LastError))
            {
                System.Threading.Thread.Sleep(10);
            }

        }
        #endregion

        
        #region Private Methods
        private void ExecSQL(object obj)
        {
            string sql = Convert.ToString(obj);
            // limit the number of concurrent executions, so that other
            // processes are still able to get a connection.
            
            ThreadPool.WaitOne();
            try
            {
                FRPTService.ExecSQL(sql, 1000);
            }
            catch (Exception ex)
            {
                // When several statements fail, only the last reported error survives.
                this.LastError = ex.ToString();
            }
            // The release follows the try/catch so the slot is always freed after a failure.
            ThreadPool.Release();

            System.Threading.Interlocked.Decrement(ref this.ThreadCount);
        }
        #endregion
    }
}
