/*
 * Runs snapshot job schedules on a timer through one shared instance. Start creates a timer that
 * first fires after 1 s and then every 5 s. Each tick checks the snapshot license, loads every
 * schedule's details and asks JobSelector whether it is due. Each due schedule gets its own
 * thread, which runs the job only after taking a resource lock keyed by the schedule ID. Stop
 * disposes the timer; ticks and job threads already started are not cancelled by it.
 */
using FI.FIC.ChartCalc.Snapshot;
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BLObject;
using System;
using System.Linq;
using System.Threading;


namespace FI.FIC.Models
{
    public class ScheduleService
    {
        private const int INTERVAL = 5000;

        #region "单例模式"
        private static object _SycInstanceObj = new object();
        private static ScheduleService _Instance = null;
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner one keeps two first callers from each building an instance.
        /// </summary>
        public static ScheduleService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_SycInstanceObj)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new ScheduleService();
                        }
                    }
                }
                return _Instance;
            }
        }
        #endregion

        private Timer _Timer;
        public bool IsRunning
        {
            // Running simply means a timer exists; Start and Stop change it only under SycObj.
            get { return (_Timer != null); }
        }

        private object SycObj = new object();


        private ScheduleService()
        {
        }

        public void Start()
        {
            lock (SycObj)
            {
                // Calling Start again while running keeps the first timer.
                if (!this.IsRunning)
                {
                    _Timer = new Timer(DoWork, null, 1000, INTERVAL);
                }
            }
        }

        public void Stop()
        {
            lock (SycObj)
            {
                if (this.IsRunning)
                {
                    _Timer.Dispose();
                    _Timer = null;
                }
            }
        }

        /// <summary>
        /// Timer callbacks run on thread-pool threads, and a tick can begin before the previous one
        /// ends. Any error is logged and ends the tick. Details are re-read per schedule with a
        /// fresh InformationManager.
        /// </summary>
        public void DoWork(object state)
        {
            try
            {
                if (FICLicense.HasValidSnapshotLicense())
                {
                    SnapshotJobSchedule jobSchedule;
                    SnapshotJobSchedule[] jobSchedules = new InformationManager().GetAllJobScheduleBriefInfo().ToArray();
                    for (int i = 0; i < jobSchedules.Length; i++)
                    {
                        jobSchedule = new InformationManager().GetJobScheduleDetailedInfo(jobSchedules[i].ID);
                        JobSelector selector = new JobSelector(jobSchedule);
                        if (selector.CanDoWork)
                        {
                            Thread _JobThread = new Thread(ScheduleThread);
                            _JobThread.Start(jobSchedule);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLog("Error", "FIC", "SnapshotService", ex.Message, ex.ToString());
            }
        }


        private void ScheduleThread(object arg)
        {
            SnapshotJobSchedule jobSchedule = arg as SnapshotJobSchedule;
            string lockID = Guid.NewGuid().ToString();
            // lockID is a fresh GUID per run and is passed again to ReleaseLock. The last argument
            // is 60*60, i.e. 3600. When GetLock returns false, the job is skipped on this run.
            if (DataProviders.ResourceMutex.GetLock(jobSchedule.ID.ToString(), lockID,60*60))
            {
                try
                {
                    JobScheduleWorker worker = new JobScheduleWorker(jobSchedule,1);
                    worker.DoWork();
                }
                catch (Exception ex)
                {
                    FICHostEnvironment.WriteLog("Error", "FIC", "SnapshotService", ex.Message, ex.ToString());
                }
                finally
                {
                    // Released in finally so a failed job still frees the lock.
                    DataProviders.ResourceMutex.ReleaseLock(jobSchedule.ID.ToString(), lockID);
                }
            }
            

        }
    }
}
