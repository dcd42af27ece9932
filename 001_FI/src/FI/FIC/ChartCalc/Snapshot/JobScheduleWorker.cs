/*
 * Runs each enabled snapshot of one schedule on thread-pool threads, waits for all of them, then
 * records the run's outcome as a job log. The constructor fixes the start time. DoWork fetches the
 * snapshots, registers each ID as pending in a shared dictionary, queues the work and blocks on an
 * event. Each work item marks its ID done under a lock, and the one that finishes last sets the
 * event. For manual runs, a captured error is rethrown after logging.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Threading;

namespace FI.FIC.ChartCalc.Snapshot
{
    /// <summary>
    /// 定时调度器
    /// </summary>
    public class JobScheduleWorker
    {
        /// <summary>
        /// 调度进度
        /// </summary>
        private readonly SnapshotJobSchedule _scheduleDetails;
        /// <summary>
        /// 0 marks a manual run; the checks below compare only against 0, so any other value acts
        /// as automatic.
        /// </summary>
        private readonly int _isAutoExecute;
        /// <summary>
        /// 1执行成功,0执行失败
        /// </summary>
        private int _isSucced = 0;
        /// <summary>
        /// 任务调度开始的时间
        /// </summary>
        private readonly DateTime _actualTime;
        /// <summary>
        /// 异常
        /// </summary>
        private Exception _exception;
        /// <summary>
        /// 阻塞主线程event
        /// </summary>
        private ManualResetEvent _evt;
        /// <summary>
        /// 调度超时时间
        /// </summary>
        private const int ExecTimeOut = 3600000;

        /// <summary>
        /// Maps each snapshot ID to whether its work item has finished; pool threads update it only
        /// under the lock in DoNow.
        /// </summary>
        private Dictionary<string, bool> _threedQueue;


        public JobScheduleWorker(SnapshotJobSchedule schedule, int isAutoExecute)
        {
            _scheduleDetails = schedule;
            _isAutoExecute = isAutoExecute;
            _actualTime = DateTime.Now;
            // A manual run takes the current moment as its job time, so the log records when it
            // was triggered.
            if (_isAutoExecute == 0)
            {
                _scheduleDetails.JobTime = _actualTime;
            }
        }

        /// <summary>
        /// 快照处理
        /// </summary>
        public void DoWork()
        {
            try
            {
                List<SnapshotDetails> snapshotList = GetMySnapshot();

                _evt = new ManualResetEvent(false);
                _threedQueue = new Dictionary<string, bool>();

                foreach (var t in snapshotList)
                {
                    // Every ID must be pending before any work starts, or an early finisher could
                    // find no false value and set the event too soon; a duplicate ID makes Add
                    // throw, and the run ends as a failure.
                    _threedQueue.Add(t.ID, false);
                }

                foreach (var t in snapshotList)
                {
                    DoEachSnapshot(t);
                }

                // With no snapshots, no work item will ever signal, so the event is set here to
                // avoid waiting out the timeout.
                if (_threedQueue.Count == 0)
                {
                    _evt.Set();
                }

                // Waits up to 3600000 ms. Success only means every item finished, because
                // per-snapshot errors are caught in DoNow and do not fail the job.
                if (_evt.WaitOne(ExecTimeOut, false))
                {
                    _isSucced = 1;
                }
                else
                {
                    throw new Exception("Time out");
                }
            }
            catch (Exception exception)
            {
                _exception = exception;
                _isSucced = 0;
            }

            // The log is written on success and on failure, before any rethrow.
            GenerateLog();

            if (_isAutoExecute == 0 && _exception != null)
            {
                throw _exception;
            }
        }

        /// <summary>
        /// 为某个调度生成执行的快照
        /// </summary>
        /// <returns></returns>
        private List<SnapshotDetails> GetMySnapshot()
        {
            var infoManager = new InformationManager();

            return _scheduleDetails.SnapshotList
                .Where(t => _scheduleDetails.ID == t.JobID && t.Enabled)
                .Select(t => infoManager.GetSnapshotDetailedInfo(t.ID))
                .ToList();
        }

        private void DoEachSnapshot(SnapshotDetails snapshotdetails)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoNow), snapshotdetails);
        }

        private void DoNow(object snapshotdetails)
        {
            SnapshotDetails snapshot = snapshotdetails as SnapshotDetails;
            try
            {
                SnapshotWorker snapshotWorker = new SnapshotWorker(snapshot, _scheduleDetails, _isAutoExecute);
                snapshotWorker.DoWork();
                return;
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLog("Error", "FIC", "SnapShot", ex.Message, ex.ToString());
                return;
            }
            finally
            {

                // Marking runs in finally, so a failing snapshot still counts as finished and
                // cannot hold DoWork until the timeout; the thread that clears the last pending
                // entry sets the event.
                lock (_threedQueue)
                {
                    if (snapshot != null)
                    {
                        _threedQueue[snapshot.ID] = true;
                    }
                    if (!_threedQueue.ContainsValue(false))
                    {
                        _evt.Set();
                    }
                }
            }
        }

        /// <summary>
        /// 生成并写入日志
        /// </summary>
        private void GenerateLog()
        {
            try
            {
                // Fills a missing job time with now, because it is formatted below.
                _scheduleDetails.JobTime = _scheduleDetails.JobTime ?? DateTime.Now;

                JobLog log = new JobLog()
                {
                    SnapshotID = null,
                    SnapshotName = null,

                    JobID = _scheduleDetails.ID,
                    JobName = _scheduleDetails.Name,
                    JobTime = DateTime.Parse(_scheduleDetails.JobTime.Value.ToString("yyyy-MM-dd HH:mm")),
                    ActualTime = _actualTime,
                    IsAutoExecute = _isAutoExecute,
                    Succed = _isSucced,
                };

                if (_exception != null)
                {
                    log.ErrorMsg = "0X65027FF0";
                }
                else
                {
                    log.ErrorMsg = null;
                }

                DBLogWorker.WriteLogToDB(log);
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLog("Error", "FIC", "SnapShot", ex.Message, ex.ToString());
            }
        }


    }
}
