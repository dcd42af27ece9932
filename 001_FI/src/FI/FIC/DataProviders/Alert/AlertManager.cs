/*
 * Runs alert generation in the background as a single shared instance. Two polling loops read
 * overdue message types from the messagetype table: one for types refreshed every 30 seconds or
 * more, one for real-time types. Each loop hands every alert IID it finds to CreateMessage on the
 * thread pool. A semaphore caps how many alerts run at once, and the WorkingMessages dictionary,
 * guarded by _Sycroot, keeps one IID from being processed twice at the same time. A dedicated
 * thread runs the expired-message cleanup procedure every 30 seconds. Call Start once to launch
 * all three; Stop clears IsRunning, so each loop ends at its next check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using FI.FIC.Models;
using Zenlanix;

namespace FI.FIC.DataProviders.Alert
{
    public sealed class Alertmanager : ManagerBase
    {
        /// <summary>
        /// Guards only the creation of the single instance; per-alert bookkeeping locks _Sycroot
        /// instead.
        /// </summary>
        private static readonly object _Sycobj = new object();
        private static Alertmanager Instance_;

        public static Alertmanager Instance
        {
            get
            {
				// Double checked lock
                if (Instance_ == null)
                {
                    lock (_Sycobj)
                    {
                        if (Instance_ == null)
                        {
                            Instance_ = new Alertmanager();
                        }
                    }
                }

                return Instance_;
            }
        }

        #region Fields

        /// <summary>
        /// Selects active types whose refresh span is at least 30 seconds and whose last refresh is
        /// older than that span, putting the most overdue first so they take free slots first.
        /// </summary>
        private const string SQL_MSG_TYPE = @"select IID,MessageTypeName from messagetype  
                                            where IsActive=1 and RefreshTimeSpan>=30 and datediff(second,LastRefreshTime,getdate())>RefreshTimeSpan 
                                            order by datediff(second,LastRefreshTime,getdate()) desc";

        /// <summary>
        /// Real-time types have a refresh span of 0, so any active type whose last refresh is more
        /// than a second old qualifies on every pass.
        /// </summary>
        private const string SQL_REALTIME_MSG_TYPE = @"select IID,MessageTypeName from messagetype  
                                            where IsActive=1 and RefreshTimeSpan=0 and datediff(second,LastRefreshTime,getdate())>RefreshTimeSpan 
                                            order by datediff(second,LastRefreshTime,getdate()) desc";

        private int THREAD_SLEEP_TIME = 30 * 1000;

        private int THREAD_SLEEP_REAL_TIME = 2 * 1000;

        private readonly int THREAD_POOL_SIZE = 4;

        /// <summary>
        /// Holds the upper-cased IIDs of alerts queued or running; only whether a key is present
        /// matters, not its value. Both loops and CreateMessage must lock _Sycroot before touching
        /// it.
        /// </summary>
        private readonly Dictionary<string, int> WorkingMessages = new Dictionary<string, int>();

        /// <summary>
        /// Shared by both polling loops; every queued CreateMessage holds one slot until it
        /// finishes.
        /// </summary>
        private Semaphore Pool;

        private const int RES_LOCK_TIMEOUT = 3600;

        private bool IsRunning;

        private readonly object _Sycroot = new object();

        private string _adminIID;

        private Thread _DelMsgThread;

        #endregion

        #region Properties

        private string AdminIID
        {
            get
            {
                return _adminIID;
            }
        }

        #endregion

        private Alertmanager()
        {
            // Pool sizes outside 1 to 19 fall back to 4. For example, 0 or 25 gives 4, while 8 is
            // kept.
            THREAD_POOL_SIZE = FICParams.MessageProcessThreadPoolSize;
            if (THREAD_POOL_SIZE <= 0 || THREAD_POOL_SIZE >= 20)
                THREAD_POOL_SIZE = 4;
        }

        #region methods

        public void Start()
        {
            if (IsRunning)
                return;

            IsRunning = true;
            // Must be created before the loops are queued, because both call WaitOne on it. It
            // starts with every slot free.
            Pool = new Semaphore(THREAD_POOL_SIZE, THREAD_POOL_SIZE);

            ThreadPool.QueueUserWorkItem(objState =>
            {
                CreateMessageEntry();
            });

            ThreadPool.QueueUserWorkItem(objState =>
            {
                CreateMessageEntryRealtime();
            });

            _DelMsgThread = new Thread(DeleteExpiredMessage);
            _DelMsgThread.Start();
        }

        public void Start(int timeSpan, int realTimeSpan)
        {
            // Real-time intervals are at least 1 second and regular ones at least 30. For example,
            // Start(10, 0) sleeps 30 000 ms and 1 000 ms. The loops reread these fields on each
            // sleep, so a call while running changes the pace too.
            var rtSpan = realTimeSpan <= 0 ? 1 : realTimeSpan;
            THREAD_SLEEP_REAL_TIME = rtSpan * 1000;

            var tSpan = timeSpan <= 30 ? 30 : timeSpan;
            THREAD_SLEEP_TIME = tSpan * 1000;

            Start();
        }

        public void Stop()
        {
            // The polling loops are not interrupted; each exits when it next sees IsRunning false
            // after its sleep, and alerts already running finish. Only the cleanup thread is
            // aborted, and any error from the abort is ignored.
            IsRunning = false;
            if (_DelMsgThread != null)
            {
                if (_DelMsgThread.IsAlive)
                {
                    try
                    {
                        _DelMsgThread.Abort();
                    }
                    catch
                    {

                    }
                }
                _DelMsgThread = null;
            }
        }

        #endregion

        #region thread methods

        private void CreateMessageEntry()
        {
            while (IsRunning)
            {
                try
                {
                    var dt = FICDbAccess.GetDataTableBySQL(SQL_MSG_TYPE);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The key is upper-cased so it matches the key CreateMessage removes,
                        // whatever case the database returns.
                        var alertIID = dr["IID"].ToString().ToUpper();

                        // check if it's in progress - accuracy is not important
                        lock (_Sycroot)
                        {
                            if (WorkingMessages.ContainsKey(alertIID))
                                continue;
                        }

                        // wait for there is idle thread - accuracy matters
                        Pool.WaitOne();
                        // The IID is checked again under the lock after waiting for a slot,
                        // because the other loop may have queued the same IID during the wait.
                        lock (_Sycroot)
                        {
                            if (!WorkingMessages.ContainsKey(alertIID))
                            {
                                WorkingMessages.Add(alertIID, 1);
                                ThreadPool.QueueUserWorkItem(CreateMessage, alertIID);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed query or dispatch is logged, and the loop still sleeps and tries
                    // again.
                    WriteLog("Error", GetType().FullName +
                        ".CreateMessageEntry()", ex.Message, ex.ToString());
                }
                Thread.Sleep(THREAD_SLEEP_TIME);
            }
        }

        /// <summary>
        /// Works the same way as CreateMessageEntry, but on real-time types and with the shorter
        /// THREAD_SLEEP_REAL_TIME interval.
        /// </summary>
        private void CreateMessageEntryRealtime()
        {
            while (IsRunning)
            {
                try
                {
                    var dt = FICDbAccess.GetDataTableBySQL(SQL_REALTIME_MSG_TYPE);
                    foreach (DataRow dr in dt.Rows)
                    {
                        var alertIID = dr["IID"].ToString().ToUpper();

                        // check if it's in progress - accuracy is not important
                        lock (_Sycroot)
                        {
                            if (WorkingMessages.ContainsKey(alertIID))
                                continue;
                        }

                        // wait for there is idle thread - accuracy matters
                        Pool.WaitOne();
                        lock (_Sycroot)
                        {
                            if (!WorkingMessages.ContainsKey(alertIID))
                            {
                                WorkingMessages.Add(alertIID, 1);
                                ThreadPool.QueueUserWorkItem(CreateMessage, alertIID);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Error", GetType().FullName +
                        ".CreateMessageEntry()", ex.Message, ex.ToString());
                }
                Thread.Sleep(THREAD_SLEEP_REAL_TIME);
            }
        }

        private void DeleteExpiredMessage()
        {
            while (IsRunning)
            {
                try
                {
                    var db = FICDbAccess;
                    // Gives the cleanup procedure a 1800-second command timeout on the object
                    // returned by FICDbAccess.
                    db.CommandTimeout = 30 * 60;    //30 minutes
                    db.ExecSQL("exec DelExpiredMessage");
                }
                catch (Exception ex)
                {
                    WriteLog("Error", GetType().FullName +
                        ".DeleteExpiredMessage()", ex.Message, ex.ToString());
                }
                Thread.Sleep(30000);
            }
        }

        private void CreateMessage(object obj)
        {
            // Converts the upper-cased IID string back into a Guid for the producer and the lock
            // name.
            var alertIID = new Guid(obj.ToString());

            // The resource lock is released in finally, so it is freed even when alert creation
            // throws.
            var ret = FICHostEnvironment.GetResourceLock("ALERT_" + alertIID.ToString().ToUpper(), RES_LOCK_TIMEOUT);
            try
            {
                var productor = new AlertProductor(alertIID, AdminIID);
                productor.CreateAlert();
            }
            catch (Exception ex)
            {
                WriteLog("Error", GetType().FullName +
                    ".CreateMessage(object obj)", ex.Message, ex.ToString());
            }
            finally
            {
                FICHostEnvironment.ReleaseResourceLock(ret);
            }

            // The IID is removed before the slot is released, so a poll can queue it again as soon
            // as a slot frees up.
            lock (_Sycroot)
            {
                WorkingMessages.Remove(obj.ToString().ToUpper());
            }
            Pool.Release();
        }

        #endregion
    }
}
