/*
 * Front end for snapshot and job-schedule operations, passing most calls to an InformationManager.
 * Most of those methods share one error rule. An exception whose exact type is
 * Zenlanix.FIException is thrown again to the caller; any other is logged and replaced by an empty
 * list, null or false. ExecuteSnapshot and ExecuteJobSchedule run the work on a background
 * delegate and record its state under a fresh GUID in a static dictionary shared by all instances.
 * They wait up to 10 s and then report through GetResult, which callers can poll later with that
 * GUID.
 */
using Zenlanix.Data;
using FI.FIC.ChartCalc.Snapshot;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models;
using FI.FIC.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;


namespace FI.FIC.Models
{
    #region 快照管理类
    /// <summary>
    /// 快照管理类
    /// </summary>
    public class SnapshotManager : ManagerBase
    {
        /// <summary>
        /// 信息管理类
        /// </summary>
        private InformationManager _InfoManager;

        /// <summary>
        /// 执行队列
        /// </summary>
        private static Dictionary<string, ExecuteQueueInfo> _executeQueue = new Dictionary<string, ExecuteQueueInfo>();

        /// <summary>
        /// 执行队列信息
        /// </summary>
        public class ExecuteQueueInfo
        {
            /// <summary>
            /// Set true in the worker's finally, whether or not the run failed.
            /// </summary>
            public bool IsOver { get; set; }

            /// <summary>
            /// Stays at its default until the work ends; ClearExecQueue measures its 30 s from this
            /// value.
            /// </summary>
            public DateTime OverTime { get; set; }

            /// <summary>
            /// The exception the worker threw, or null; GetResult wraps it and throws.
            /// </summary>
            public Exception Error { get; set; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SnapshotManager()
        {
            // Each instance has its own InformationManager, while the execute queue is static and
            // shared.
            _InfoManager = new InformationManager();
        }
        #region 写日志
        /// <summary>
        /// 写异常日志
        /// </summary>
        /// <param name="ex">异常类</param>
        private void WriteLog(Exception ex)
        {
            FICHostEnvironment.WriteLog("Error", "FIC", "Snapshot", ex.Message, ex.ToString());
        }
        #endregion


        #region 快照相关操作

        /// <summary>
        /// 获取快照简略信息
        /// </summary>
        /// <returns></returns>
        public List<SnapshotDetails> GetAllSnapshotBriefInfo()
        {
            try
            {
                List<SnapshotDetails> details = _InfoManager.GetAllSnapshotBriefInfo();
                
                // 查询厂商组件对象
                DataTable constructorInfo = FICDbAccess.GetDataTableBySQL("select NewObjectIID from constructorObject");

                // Each item is checked against the constructorObject IIDs loaded once above, so
                // the cost grows with the number of entries times the number of rows.
                foreach (var item in details)
                {
                    // 是否为厂商对象
                    item.IsPackaged = IsTheObjectThirdParty(constructorInfo,item.ID.ToString());
                }

                return details;
            }
            catch (Exception e)
            {
                // The check is on the exact type, so a subclass of FIException is logged and
                // swallowed like any other exception. The same rule recurs in the wrappers below.
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    // On any other error the caller gets an empty list, not null.
                    return new List<SnapshotDetails>();
                }
            }
        }

        /// <summary>
        /// 是否为第三方对象
        /// </summary>
        /// <param name="constructorObject"></param>
        /// <param name="objIID"></param>
        /// <returns></returns>
        private bool IsTheObjectThirdParty(DataTable constructorObject,string objIID)
        {
            bool isThirdParty = false;

            // Without the table, no object counts as third party.
            if (null == constructorObject)
            {
                return isThirdParty;
            }

            foreach (DataRow row in constructorObject.Rows)
            {
                // IIDs match ignoring case, and the first hit ends the scan.
                if (string.Equals(objIID, row["NewObjectIID"].ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    isThirdParty = true;
                    break;
                }
            }
            return isThirdParty;
        }

        /// <summary>
        /// 获取调度简略信息
        /// </summary>
        /// <returns></returns>
        public List<SnapshotJobSchedule> GetAllJobScheduleBriefInfo()
        {
            try
            {
                return _InfoManager.GetAllJobScheduleBriefInfo();
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return new List<SnapshotJobSchedule>();
                }
            }
        }



        /// <summary>
        /// 获取快照详细信息
        /// </summary>
        /// <param name="snapshotID">快照ID</param>
        /// <returns></returns>
        public SnapshotDetails GetSnapshotDetailedInfo(string snapshotID)
        {
            try
            {
                return _InfoManager.GetSnapshotDetailedInfo(snapshotID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// 获取调度详细信息
        /// </summary>
        /// <param name="scheduleID">调度ID</param>
        /// <returns></returns>
        public SnapshotJobSchedule GetJobScheduleDetailedInfo(string scheduleID)
        {
            try
            {
                return _InfoManager.GetJobScheduleDetailedInfo(scheduleID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// 修改快照信息
        /// </summary>
        /// <param name="snapshotDetails">快照详细信息</param>
        /// <returns></returns>
        public bool ModifySnapshot(SnapshotDetails snapshotDetails)
        {
            try
            {
                return _InfoManager.ModifySnapshot(snapshotDetails);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    // false can come either from the InformationManager or from a failure logged
                    // here.
                    return false;
                }
            }
        }

        /// <summary>
        /// 修改调度信息
        /// </summary>
        /// <param name="jobSchedule">调度详细信息</param>
        /// <returns></returns>
        public bool ModifyJobSchedule(SnapshotJobSchedule jobSchedule)
        {
            try
            {
                return _InfoManager.ModifyJobSchedule(jobSchedule);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// 新增快照信息
        /// </summary>
        /// <param name="snapshotDetails">快照详细信息</param>
        /// <param name="currentUserIID">当前用户ID</param>
        /// <returns></returns>
        public bool AddSnapshot(SnapshotDetails snapshotDetails, string currentUserIID)
        {
            try
            {
                return _InfoManager.AddSnapshot(snapshotDetails, currentUserIID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// 新增调度信息
        /// </summary>
        /// <param name="jobSchedule">调度详细信息</param>
        /// <returns></returns>
        public bool AddJobSchedule(SnapshotJobSchedule jobSchedule)
        {
            try
            {
                return _InfoManager.AddJobSchedule(jobSchedule);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除快照
        /// </summary>
        /// <param name="snapshotID">快照ID</param>
        /// <returns></returns>
        public bool DeleteSnapshot(string snapshotID)
        {
            try
            {
                return _InfoManager.DeleteSnapshot(snapshotID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// 删除调度
        /// </summary>
        /// <param name="scheduleID">调度ID</param>
        /// <returns></returns>
        public bool DeleteSchedule(string scheduleID)
        {
            try
            {
                return _InfoManager.DeleteSchedule(scheduleID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取所有调度记录信息
        /// </summary>
        /// <returns></returns>
        public List<JobLog> GetAllJobLog(string userIID)
        {
            try
            {
                return _InfoManager.GetAllJobLog(userIID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return new List<JobLog>();
                }
            }
        }

        /// <summary>
        /// 获取调度记录详细信息
        /// </summary>
        /// <param name="jobLogID">调度记录</param>
        /// <returns></returns>
        public JobLog GetJobLogDetail(int jobLogID)
        {
            try
            {
                return _InfoManager.GetJobLogDetail(jobLogID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// 删除调度记录信息
        /// </summary>
        /// <param name="jobLogID">调度记录ID</param>
        /// <returns></returns>
        public bool DeleteJobLogDetail(int jobLogID)
        {
            try
            {
                return _InfoManager.DeleteJobLog(jobLogID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return false;
                }
            }
        }
        #endregion


        /// <summary>
        /// 执行快照
        /// </summary>
        /// <param name="snapshotID">快照ID</param>
        /// <returns>执行具体操作方法</returns>
        public ExecuteResult ExecuteSnapshot(string snapshotID)
        {
            // The GUID is the key in _executeQueue and, when the work outlasts the wait, the
            // WaitingSign that callers pass back to GetResult.
            var iid = System.Guid.NewGuid().ToString();
            ManualResetEvent mre = new ManualResetEvent(false);

            // BeginInvoke runs the lambda on a thread-pool thread with iid as r. No callback is
            // given, so completion is seen only through the queue entry and mre.
            new Action<string>(r =>
            {
                var pair = new ExecuteQueueInfo
                {
                    Error = null,
                    IsOver = false
                };

                // Added under the same lock that ClearExecQueue and GetResult use on the
                // dictionary.
                lock (_executeQueue)
                {
                    // Add throws on a duplicate key; a fresh GUID per call keeps keys distinct.
                    _executeQueue.Add(r, pair);
                }
                try
                {
                    // The details are fetched inside the background work, so a lookup failure is
                    // also recorded as the run's error.
                    var worker = new SnapshotWorker(_InfoManager.GetSnapshotDetailedInfo(snapshotID), null, 0);
                    worker.DoWork();
                }
                catch (Exception ex)
                {
                    pair.Error = ex;
                }
                finally
                {
                    // The finally block marks the entry done and releases the wait whether the run
                    // succeeded or threw.
                    pair.IsOver = true;
                    pair.OverTime = DateTime.Now;
                    mre.Set();
                }
            }).BeginInvoke(iid, null, null);


            // Waits at most 10 s. A quicker run yields its final result here; a slower one yields
            // NeedWaiting with the GUID.
            mre.WaitOne(10000);
            return GetResult(iid);
        }

        /// <summary>
        /// 清除已转存的执行队列记录
        /// </summary>
        private void ClearExecQueue()
        {

            // Drops finished entries older than 30 s. Unfinished ones still have OverTime at its
            // default and are kept by the IsOver test. Keys are collected first because a
            // Dictionary cannot be changed while it is enumerated.
            lock (_executeQueue)
            {
                List<string> lstKey=new List<string>();
                foreach (var it in _executeQueue)
                {
                    if ((DateTime.Now.Subtract(it.Value.OverTime).TotalSeconds>30)&&it.Value.IsOver)
                    {
                        lstKey.Add(it.Key);
                    }
                }

                foreach (var it in lstKey)
                {
                    _executeQueue.Remove(it);
                }
            }
           
        }

        /// <summary>
        /// Reports one run's state. A run finished without error gives IsSucceed true and removes
        /// the entry, so asking again gives IsSucceed false. An unfinished run gives NeedWaiting
        /// with the same key. An unknown or already collected key gives neither success nor
        /// waiting.
        /// </summary>
        public ExecuteResult GetResult(string iid)
        {

            // Stale entries go first, so a run finished more than 30 s ago reads as unknown.
            ClearExecQueue();

            ExecuteResult result = new ExecuteResult();
            lock (_executeQueue)
            {
                if (_executeQueue.ContainsKey(iid))
                {
                    var pair = _executeQueue[iid];
                    if (pair.IsOver)
                    {

                        if (pair.Error == null)
                        {
                            result.IsSucceed = true;
                            result.NeedWaiting = false;
                        }
                        else
                        {
                            // The entry is not removed before this throw, so later calls keep
                            // throwing until ClearExecQueue drops it 30 s after completion.
                            throw new Exception("Get Snapshot Execute Result Successfully -- ",pair.Error);
                        }
                        _executeQueue.Remove(iid);
                    }
                    else
                    {
                        result.NeedWaiting = true;
                        result.WaitingSign = iid;
                    }
                }
                else
                {
                    result.IsSucceed = false;
                    result.NeedWaiting = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 执行调度
        /// </summary>
        /// <param name="scheduleID">调度ID</param>
        /// <returns>执行具体操作方法</returns>
        public ExecuteResult ExecuteJobSchedule(string scheduleID)
        {
            var iid = System.Guid.NewGuid().ToString();
            ManualResetEvent mre = new ManualResetEvent(false);

            // Same pattern as ExecuteSnapshot, but the work is a JobScheduleWorker built with 0.
            new Action<string>(r =>
            {
                var pair = new ExecuteQueueInfo
                {
                    Error = null,
                    IsOver = false
                };
                lock (_executeQueue)
                {
                    _executeQueue.Add(r, pair);
                }
                try
                {
                    var worker = new JobScheduleWorker(_InfoManager.GetJobScheduleDetailedInfo(scheduleID),0);
                    worker.DoWork();
                }
                catch (Exception ex)
                {
                    pair.Error = ex;
                }
                finally
                {
                    pair.IsOver = true;
                    pair.OverTime = DateTime.Now;
                    mre.Set();
                }
            }).BeginInvoke(iid, null, null);


            // Same 10 s wait and GetResult hand-off as ExecuteSnapshot.
            mre.WaitOne(10000);
            return GetResult(iid);
        }

        #region 数据源相关操作

        /// <summary>
        /// 获取数据源Schema
        /// </summary>
        /// <param name="tableID">表ID</param>
        /// <returns></returns>
        public Zenlanix.Data.FIDataTable GetSourceDTSchema(string tableID)
        {
            try
            {
                return _InfoManager.GetSourceDTSchema(tableID);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(Zenlanix.FIException))
                {
                    throw (Zenlanix.FIException)e;
                }
                else
                {
                    this.WriteLog(e);
                    return null;
                }
            }
        }


        /// <summary>
        /// Unlike the wrappers above, this has no try/catch, so any exception reaches the caller.
        /// </summary>
        public DataTableStructure GetSourceDTInfo(string tableID)
        {
            return _InfoManager.GetSourceDTStructure(tableID);
        }

        /// <summary>
        /// 获取可视化数据源
        /// </summary>
        /// <returns></returns>
        public Zenlanix.Data.FIDataTable GetFRSDataSource()
        {
            // Also passes straight through, exceptions included.
            return _InfoManager.GetFRSDataSource();
        }
        #endregion

    }
    #endregion
}
