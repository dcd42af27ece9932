/*
 * Runs alert creation on a schedule for each active message type read from the database, on
 * background threads. Start loads the active types into a dictionary and a shared work queue. It
 * then launches producer threads, one per type but capped at the processor count and never fewer
 * than one. Each producer repeatedly dequeues a type, creates an alert once the type's refresh
 * interval has passed, and requeues it. Other threads reload the type list every two minutes and
 * purge expired messages every thirty seconds. Stop clears the running flag, aborts every thread
 * and empties the shared collections.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Data.OracleClient;
using Zenlanix;
using Zenlanix.Data;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using System.Linq;

namespace FI.FIC.DataProviders.Alert
{
    public class AlertManagerEx
    {
        /// <summary>
        /// Scheduling state for one message type; the same instance sits in both the dictionary and
        /// the queue, so a RefreshTimeSpan update from a reload reaches the producer that holds it.
        /// </summary>
        private class msgtype
        {
            public int ErrorCount = 0;
            public string IID = string.Empty;
            /// <summary>
            /// Sixty seconds, also used when the REFRESHTIMESPAN column is null.
            /// </summary>
            public int RefreshTimeSpan = 60;
            public DateTime LastRefreshTime = DateTime.MinValue;
        }
        ConcurrentQueue<msgtype> _MessageQueue = new ConcurrentQueue<msgtype>();
        /// <summary>
        /// Keys compare case-insensitively, matching the upper-cased IIDs stored on load.
        /// </summary>
        ConcurrentDictionary<string, msgtype> _MessageTypes = new ConcurrentDictionary<string, msgtype>(StringComparer.OrdinalIgnoreCase);
        List<System.Threading.Thread> _AlertProducerThreads = new List<System.Threading.Thread>();
        /// <summary>
        /// Plain flag polled by every loop; a loop only notices a change at its next check.
        /// </summary>
        private bool IsRunning;
        private Thread _DelMsgThread;
        private Thread _RefreshMsgTypeThread;

        private void DeleteExpiredMessage()
        {
            FISqlConnection DC = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
            while (this.IsRunning)
            {
                try
                {

                    DC.CommandTimeout = 1800;
                    DC.ExecSQL("exec DelExpiredMessage");
                }
                catch (Exception exp)
                {
                    WriteLog("Error", this.GetType().FullName + ".DeleteExpiredMessage()", exp.Message, exp.ToString());


                }
                finally
                {

                    // Sleeping in finally means a failing call still waits 30 seconds before
                    // retrying, so errors never spin the loop.
                    Thread.Sleep(1000 * 30);
                }
            }

        }



        protected static void WriteLog(string logtype, string source, string message, string detail)
        {
            FICHostEnvironment.WriteLogAsyc(logtype, "FICAlert", source, message, detail);

        }

        /// <summary>
        /// For a type already known, only its interval is updated, keeping its LastRefreshTime and
        /// ErrorCount. A new type is enqueued only when TryAdd succeeds, which keeps duplicates out
        /// of the queue. Errors are logged rather than thrown.
        /// </summary>
        private void RefreshMsgTypes()
        {
            try
            {
                FISqlConnection DC = new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
                List<msgtype> ls = new List<msgtype>();
                DC.GetDataObjectsBySQL(delegate (IDataReader r)
                {
                    while (r.Read())
                    {
                        var n = new msgtype();
                        n.IID = r.GetValue(0).ToString().ToUpper();
                        n.RefreshTimeSpan = r.IsDBNull(1) ? 60 : r.GetInt32(1);
                        n.LastRefreshTime = r.IsDBNull(2) ? DateTime.MinValue : r.GetDateTime(2);
                        ls.Add(n);
                        msgtype mt = null;
                        if (_MessageTypes.TryGetValue(n.IID, out mt))
                        {
                            mt.RefreshTimeSpan = n.RefreshTimeSpan;
                        }
                        else
                        {

                            if (_MessageTypes.TryAdd(n.IID, n))
                            {
                                _MessageQueue.Enqueue(n);
                            }
                        }

                    }
                }, "select IID,REFRESHTIMESPAN,LASTREFRESHTIME from MESSAGETYPE with(nolock) where ISACTIVE=1");


                // Keys are copied to an array so entries can be removed during the loop.
                foreach (var mt in _MessageTypes.Keys.ToArray())
                {
                    if (!IsExists(ls, mt))
                    {
                        AlertManagerEx.msgtype obj = null;
                        // A removed type stays in the queue until a producer next runs it and then
                        // declines to requeue it.
                        _MessageTypes.TryRemove(mt, out obj);
                    }
                }
            }
            catch (Exception exp)
            {
                WriteLog("Error", this.GetType().FullName + ".RefreshMsgTypes()", exp.Message, exp.ToString());

            }
        }

        static bool IsExists(List<msgtype> items, string s)
        {
            foreach (var mt in items)
            {
                if (String.Compare(s, mt.IID, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        void CreateMessageEntry(msgtype mt)
        {
            try
            {

                // An IID that is not a valid Guid throws here and is counted as a failure below.
                AlertProductor ap = new AlertProductor(new Guid(mt.IID), string.Empty);
                ap.CreateAlert(null);


                mt.ErrorCount = 0;
            }
            catch (Exception exp)
            {
                // Consecutive failures are counted; only every thousandth one is logged, and then
                // the counter restarts. A success also resets it.
                mt.ErrorCount++;
                if (mt.ErrorCount >= 1000)
                {
                    mt.ErrorCount = 0;
                    WriteLog("Error", this.GetType().FullName + ".CreateMessageEntry", ("Create alert failed:" + mt.IID), exp.ToString());
                }
            }

        }
        private void CreateMessageEntry()
        {
            while (IsRunning)
            {
                msgtype mt;
                if (_MessageQueue.TryDequeue(out mt))
                {
                    // With RefreshTimeSpan 60 and LastRefreshTime 10:00:00, a dequeue at 10:00:45
                    // sees 45 < 60 and requeues unchanged, while one at 10:01:00 runs. A type
                    // loaded with null LASTREFRESHTIME holds MinValue and is due at once.
                    if ((DateTime.Now - mt.LastRefreshTime).TotalSeconds >= mt.RefreshTimeSpan)
                    {
                        // Stamped before the attempt, so the interval counts from each attempt's
                        // start and a failed attempt also waits a full interval.
                        mt.LastRefreshTime = DateTime.Now;
                        CreateMessageEntry(mt);
                        if (_MessageTypes.ContainsKey(mt.IID))
                        {
                            _MessageQueue.Enqueue(mt);
                        }
                    }
                    else
                    {
                        _MessageQueue.Enqueue(mt);
                    }
                }
                // Runs on every pass, including when the queue is empty, so each thread polls at
                // most about 20 times a second.
                Thread.Sleep(50);
            }
        }
        /// <summary>
        /// Example: 3 types on 8 processors gives 3 threads; 20 types gives 8.
        /// </summary>
        static int GetAvailableThreadCount(int msgtypecount)
        {
            int n = Environment.ProcessorCount;
            if(msgtypecount>n)
            {
                return n;
            } else
            {
                return msgtypecount;
            }
        }
        public void Start()
        {
            if (this.IsRunning)
            {
                return;
            }
            IsRunning = true;
   
            this.RefreshMsgTypes();
            // The thread count is fixed here; types added by later reloads share these threads.
            int taskcount = Math.Max(1, GetAvailableThreadCount(_MessageTypes.Count));
            for (int i = 0; i < taskcount; i++)
            {
                Thread t = new Thread(this.CreateMessageEntry);
                _AlertProducerThreads.Add(t);
                t.Start();
                Thread.Sleep(50);
            }
            _RefreshMsgTypeThread = new Thread(() =>
            {
                while (IsRunning)
                {
                    // The sleep comes first because the initial load already happened in Start.
                    Thread.Sleep(120000);
                    RefreshMsgTypes();
                }
            });
            _RefreshMsgTypeThread.Start();
            _DelMsgThread = new Thread(DeleteExpiredMessage);
            _DelMsgThread.Start();
        }
        public void Stop()
        {
            IsRunning = false;
            this.FreeThread(ref _DelMsgThread);
            this.FreeThread(ref _RefreshMsgTypeThread);
            _MessageTypes.Clear();

            for(var i=0;i<_AlertProducerThreads.Count;i++)
            {
                var thd = _AlertProducerThreads[i];
                this.FreeThread(ref thd);
            }
            _AlertProducerThreads.Clear();
            // Start never recreates the queue, so a fresh one here lets a later Start begin empty.
            _MessageQueue = new ConcurrentQueue<msgtype>();
        }

        /// <summary>
        /// Taking the thread by ref lets the caller's field be set to null; for list items only the
        /// local copy is nulled before the list is cleared.
        /// </summary>
        private void FreeThread(ref System.Threading.Thread thd)
        {
            if (thd != null)
            {
                if (thd.IsAlive)
                {
                    try
                    {
                        thd.Abort();
                    }
                    catch
                    { }
                }
                thd = null;
            }
        }
    }
}
