using FI.FIC.Cache;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// The data table caches: each DataTableCacheSchedule row names a query on a data connection
    /// whose result is copied into a local table (see FI.FIC.Cache.DataImportor). Keeps the rows,
    /// runs one on request and logs every run.
    /// </summary>
    public class DataTableCacheManager : ManagerBase
    {
        private const string COLUMNS = "IID,ScheduleName,ConnectionIID,CacheDataTableName,TwoPhaseExecute,RefreshTimeSpan,DataTableSql,BeforeDataTableSql,AfterDataTableSql,Enabled";

        /// <summary>
        /// Runs started by ExecuteDataTableCache, by run key, until their result is read.
        /// </summary>
        private static readonly Dictionary<string, SnapshotManager.ExecuteQueueInfo> _ExecuteQueue = new Dictionary<string, SnapshotManager.ExecuteQueueInfo>();

        private static DataTableCacheSchedule ReadSchedule(DataRow row, bool brief)
        {
            DataTableCacheSchedule s = new DataTableCacheSchedule();
            s.IID = FIDbAccess.GetFieldString(row["IID"], string.Empty);
            s.ScheduleName = FIDbAccess.GetFieldString(row["ScheduleName"], string.Empty);
            s.ConnectionIID = FIDbAccess.GetFieldString(row["ConnectionIID"], string.Empty);
            s.CacheDataTableName = FIDbAccess.GetFieldString(row["CacheDataTableName"], string.Empty);
            s.Enabled = !Convert.IsDBNull(row["Enabled"]) && Convert.ToBoolean(row["Enabled"]);
            if (!brief)
            {
                s.TwoPhaseExecute = !Convert.IsDBNull(row["TwoPhaseExecute"]) && Convert.ToBoolean(row["TwoPhaseExecute"]);
                s.RefreshTimeSpan = FIDbAccess.GetFieldInt(row["RefreshTimeSpan"], 30);
                s.DataTableSql = FIDbAccess.GetFieldString(row["DataTableSql"], string.Empty);
                s.BeforeDataTableSql = FIDbAccess.GetFieldString(row["BeforeDataTableSql"], string.Empty);
                s.AfterDataTableSql = FIDbAccess.GetFieldString(row["AfterDataTableSql"], string.Empty);
            }
            return s;
        }

        /// <summary>
        /// The caches whose name contains the given text (all of them for an empty text), by name.
        /// </summary>
        public DataTableCacheSchedule[] GetList(string name, string useriid)
        {
            DataTable tb = FICDbAccess.GetDataTableBySQL("select " + COLUMNS + " from DataTableCacheSchedule where isnull(ScheduleName,'') like {0} order by ScheduleName", "%" + EscapeLike(name) + "%");
            return tb.Rows.Cast<DataRow>().Select(r => ReadSchedule(r, false)).ToArray();
        }

        /// <summary>
        /// IID, name, connection, table and enabled flag of every cache, or of the enabled ones
        /// only.
        /// </summary>
        public List<DataTableCacheSchedule> GetDataTableCacheScheduleListBriefInfo(bool enabledOnly)
        {
            DataTable tb = FICDbAccess.GetDataTableBySQL("select " + COLUMNS + " from DataTableCacheSchedule" + (enabledOnly ? " where Enabled=1" : "") + " order by ScheduleName");
            return tb.Rows.Cast<DataRow>().Select(r => ReadSchedule(r, true)).ToList();
        }

        public DataTableCacheSchedule GetDataTableCacheSchedule(string iid)
        {
            DataTable tb = FICDbAccess.GetDataTableBySQL("select " + COLUMNS + " from DataTableCacheSchedule where IID={0}", iid);
            return tb.Rows.Count == 0 ? null : ReadSchedule(tb.Rows[0], false);
        }

        /// <summary>
        /// Adds the cache when its IID is empty or unknown (a new IID is given to it), otherwise
        /// updates it. The name and the local table name are required.
        /// </summary>
        public void SaveDataTableCacheSchedule(DataTableCacheSchedule d, string languageid)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }
            if (string.IsNullOrWhiteSpace(d.ScheduleName) || string.IsNullOrWhiteSpace(d.CacheDataTableName))
            {
                throw new ArgumentException("The cache name and the cache table name are required.");
            }
            if (string.IsNullOrEmpty(d.IID))
            {
                d.IID = Guid.NewGuid().ToString();
            }
            FICDbAccess.ExecSQL("if exists(select 1 from DataTableCacheSchedule where IID={0}) "
                + "update DataTableCacheSchedule set ScheduleName={1},ConnectionIID={2},CacheDataTableName={3},TwoPhaseExecute={4},RefreshTimeSpan={5},DataTableSql={6},BeforeDataTableSql={7},AfterDataTableSql={8},Enabled={9} where IID={0} "
                + "else insert into DataTableCacheSchedule(" + COLUMNS + ") values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9})",
                d.IID, d.ScheduleName, d.ConnectionIID ?? string.Empty, d.CacheDataTableName, d.TwoPhaseExecute, d.RefreshTimeSpan, d.DataTableSql ?? string.Empty, d.BeforeDataTableSql ?? string.Empty, d.AfterDataTableSql ?? string.Empty, d.Enabled);
        }

        public void DeleteDataTableCacheSchedule(string iid)
        {
            FICDbAccess.ExecSQL("delete from DataTableCacheSchedule where IID={0}", iid);
        }

        /// <summary>
        /// Records one run of a cache; an empty error means it succeeded.
        /// </summary>
        public void WriteLog(string cacheiid, string cachename, string error, bool auto)
        {
            FICDbAccess.ExecSQL("insert into DataTableCacheLog(IID,CacheIID,CacheName,IsAutoExecute,Succeed,ErrorMsg,LogTime) values({0},{1},{2},{3},{4},{5},{6})",
                Guid.NewGuid().ToString(), cacheiid, cachename ?? string.Empty, auto, string.IsNullOrEmpty(error), error ?? string.Empty, DateTime.UtcNow);
        }

        /// <summary>
        /// Runs the cache now on another thread and waits up to 10 seconds; after that the result
        /// says NeedWaiting with the key to poll GetCacheResult with.
        /// </summary>
        public ExecuteResult ExecuteDataTableCache(string iid)
        {
            SQLQueryInfo query = TableCache.GetSQLQueryInfo(iid);
            if (query == null)
            {
                throw new ArgumentException("The cache does not exist or is not enabled: " + iid);
            }
            string key = Guid.NewGuid().ToString();
            var info = new SnapshotManager.ExecuteQueueInfo { IsOver = false };
            lock (_ExecuteQueue)
            {
                _ExecuteQueue.Add(key, info);
            }
            ManualResetEvent done = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    new DataImportor(query).Import(false);
                }
                catch (Exception ex)
                {
                    info.Error = ex;
                }
                finally
                {
                    info.OverTime = DateTime.Now;
                    info.IsOver = true;
                    done.Set();
                }
            });
            done.WaitOne(10000);
            return GetCacheResult(key);
        }

        /// <summary>
        /// Succeeded once the run is over without error; NeedWaiting while it runs; a failed run
        /// throws with its error. An unknown key gives a result that neither succeeded nor waits.
        /// </summary>
        public ExecuteResult GetCacheResult(string key)
        {
            ExecuteResult result = new ExecuteResult();
            lock (_ExecuteQueue)
            {
                SnapshotManager.ExecuteQueueInfo info;
                if (key == null || !_ExecuteQueue.TryGetValue(key, out info))
                {
                    return result;
                }
                if (!info.IsOver)
                {
                    result.NeedWaiting = true;
                    result.WaitingSign = key;
                    return result;
                }
                _ExecuteQueue.Remove(key);
                if (info.Error != null)
                {
                    throw new Exception("Execute data table cache failed -- ", info.Error);
                }
                result.IsSucceed = true;
            }
            return result;
        }

        private static string EscapeLike(string text)
        {
            return (text ?? string.Empty).Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
        }
    }
}
