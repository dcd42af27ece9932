/*
 * Schedules cache imports in the background. Start launches one refresh thread and one worker loop
 * per processor on the thread pool, and all of them run while isworking is true. Every 30 seconds
 * the refresh thread reads all cache schedules and, for each enabled one that can run now, queues
 * each of its cache IDs through LoadQueries. Workers poll the shared queue once a second and run a
 * DataImportor for each item. _Queries tracks IDs that are queued or running, so a slow import is
 * not queued twice until a worker removes its ID.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.Manager;
using FI.FIC.Models;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace FI.FIC.Cache
{
    public static class TableCache
    {
        /// <summary>
        /// IDs that are queued or in progress, compared ignoring case; each key is the stored ID
        /// and each value is the requested ID.
        /// </summary>
        private static ConcurrentDictionary<string, string> _Queries = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static ConcurrentQueue<SQLQueryInfo> _Queues = new ConcurrentQueue<SQLQueryInfo>();

        /// <summary>
        /// Queues a cache job unless its ID is already tracked, it is missing or disabled, or it
        /// lacks a connection, destination table or query body.
        /// </summary>
        private static void LoadQueries(string iid)
        {
            if (_Queries.ContainsKey(iid))
            {
                return;
            }
            var item = GetSQLQueryInfo(iid);
            if (item == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(item.ConnectionId) ||
                    string.IsNullOrWhiteSpace(item.DestinationTableName) ||
                    string.IsNullOrWhiteSpace(item.SQlBody))
            {
                return;
            }
            // The entry is added before the item becomes visible to workers, so a worker's removal
            // always comes after it.
            _Queries[item.ID] = iid;
            _Queues.Enqueue(item);
        }

        /// <summary>
        /// Reads one enabled schedule entry by IID and returns null when none matches. NULL columns
        /// become empty strings, false, or 30 minutes, and a null iid is sent as an empty string.
        /// If several rows match, the last one read wins.
        /// </summary>
        public static SQLQueryInfo GetSQLQueryInfo(string iid)
        {
            SQLQueryInfo item = null;
            string sql = "select IID,ConnectionIID,CacheDataTableName,TwoPhaseExecute,RefreshTimeSpan,DataTableSql,BeforeDataTableSql,AfterDataTableSql,ScheduleName from DataTableCacheSchedule where Enabled=1 and IID=@iid";
            using (SqlConnection connection = new SqlConnection(FICHostEnvironment.FICDbConnectionString))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand(sql, connection);
                cmd.Parameters.Add("@iid", SqlDbType.NVarChar).Value = (object)iid ?? string.Empty;
                // CloseConnection closes the connection when the reader is disposed.
                using (var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        if (item == null)
                        {
                            item = new SQLQueryInfo();
                        }
                        string id = reader.GetString(0);
                        item.ID = id;
                        item.ConnectionId = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                        item.DestinationTableName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                        item.IsTwoPhase = !reader.IsDBNull(3) && reader.GetBoolean(3);
                        item.ExpireMinutes = reader.IsDBNull(4) ? 30 : reader.GetInt32(4);
                        item.SQlBody = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);
                        item.SQLBefore = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
                        item.SQLAfter = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
                        item.Name = reader.IsDBNull(8) ? string.Empty : reader.GetString(8);
                    }
                }
            }
            return item;
        }

        #region
        private static bool isworking = false;
        /// <summary>
        /// Worker loop. Import has already logged any failure, so the error is dropped here and the
        /// ID is still removed. The one-second sleep runs after every pass, busy or idle, so each
        /// worker takes at most one item per second.
        /// </summary>
        private static void DoWork()
        {
            while (isworking)
            {
                SQLQueryInfo item = null;
                if (_Queues.TryDequeue(out item))
                {
                    try
                    {
                        var importor = new DataImportor(item);
                        importor.Import(true);
                    }
                    catch
                    {
                    }
                    string v = null;
                    _Queries.TryRemove(item.ID, out v);
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Returns at once if already running. Workers are thread-pool items that exit once Stop
        /// clears the flag; the refresh thread is a separate foreground thread.
        /// </summary>
        public static void Start()
        {
            if (isworking)
            {
                return;
            }
            isworking = true;
            Thread thr = new Thread(RefreshThread);
            thr.Start();
            int cpunum = Environment.ProcessorCount;
            for (int i = 0; i < cpunum; i++)
            {
                ThreadPool.QueueUserWorkItem((o) => { DoWork(); });
            }
        }

        /// <summary>
        /// Only clears the flag. Loops finish their current import and sleep before exiting, which
        /// takes up to 30 seconds for the refresh thread.
        /// </summary>
        public static void Stop()
        {
            isworking = false;
        }

        private static void RefreshThread()
        {
            FICHostEnvironment.WriteLogAsyc("Info", "TableCache", "RefreshThread", DateTime.Now.ToString(), "");
            while (isworking)
            {
                try
                {
                    var csManager = new CacheScheduleManager();
                    var allCache = csManager.GetAllCacheScheduleBriefInfo();
                    for (int i = 0; i < allCache.Count; i++)
                    {
                        if (allCache[i].Enabled)
                        {
                            var cacheSchedule = csManager.GetCacheScheduleInfo(allCache[i].IID);
                            var schedule = new CacheScheduleSelector(cacheSchedule, csManager);
                            if (schedule.CanDoWork)
                            {
                                // Records the schedule run at its job time before its tables are
                                // queued.
                                csManager.WriteLog(cacheSchedule, schedule.JobTime);
                                if (cacheSchedule.DataTableCacheList != null && cacheSchedule.DataTableCacheList.Length > 0)
                                {
                                    foreach (var id in cacheSchedule.DataTableCacheList)
                                    {
                                        LoadQueries(id);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error ends only the current pass; the next pass starts after the
                    // 30-second sleep.
                    FICHostEnvironment.WriteLogAsyc("Error", "TableCache", "RefreshThread", ex.Message, ex.ToString());
                }
                System.Threading.Thread.Sleep(30000);
            }
        }
        #endregion
    }
}
