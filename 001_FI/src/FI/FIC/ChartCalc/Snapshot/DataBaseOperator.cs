using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zenlanix.Data;

namespace FI.FIC.ChartCalc.Snapshot
{
    /// <summary>
    /// Database side of the snapshots: the snapshot, schedule and job log rows in the FIC store,
    /// and the backup tables that snapshots copy data into on another connection (the FI external
    /// database). The parameter arrays built by InformationManager are bound by position, in the
    /// column order of the statements below.
    /// </summary>
    public class DataBaseOperator
    {
        private const string SNAPSHOT_COLUMNS = "s.[ID],s.[Name],s.[Enabled],s.[JobID],s.[Notes],s.[SourceDT],s.[DestDC],s.[DestTBName],s.[RetryCount],s.[MailWhenFailed],s.[FailedReceiver],s.[MailWhenSucced],s.[SuccedReceiver],s.[MaxAge],s.[AgeUnit],s.[ExecuteCount],s.[SendToFRS]";
        private const string SNAPSHOT_FRS_COLUMNS = "f.[LedgerID],f.[Year],f.[Month],f.[Department],f.[Location],f.[Account],f.[SubAcct],f.[OriDepartment],f.[OriLocation],f.[OriAccount],f.[OriSubAcct],f.[YTD],f.[MTD],f.[AutoCalcYTD],f.[AutoCalcMTD]";
        private const string SCHEDULE_COLUMNS = "[ID],[Name],[Enabled],[Notes],[Offset],[OccursType],[DailyOccursType],[DFrq_StartTime],[DFrq_EndTime],[DFrq_OccursTime],[DFrq_OccursNum],[DFrq_OccursNumUnit],[WFrq_1],[WFrq_2],[WFrq_3],[WFrq_4],[WFrq_5],[WFrq_6],[WFrq_0],[MonthlyOccursType],[MonthlyOccursDayNum]";
        private const string JOBLOG_COLUMNS = "[ID],[SnapshotID],[SnapshotName],[JobID],[JobName],[JobTime],[ActualTime],[IsAutoExecute],[Succed],[ErrorMsg]";

        private static FIDbAccess FICDb
        {
            get { return ManagerBase.FICDbAccess; }
        }

        #region snapshots

        public DataTable GetAllSnapshotInfo()
        {
            return FICDb.GetDataTableBySQL("select " + SNAPSHOT_COLUMNS + " from Snapshots s order by s.[Name]");
        }

        public DataTable GetSnapshotDetailedInfo(string snapshotID)
        {
            return FICDb.GetDataTableBySQL("select " + SNAPSHOT_COLUMNS + "," + SNAPSHOT_FRS_COLUMNS + " from Snapshots s left join SnapshotToFRS f on s.[ID]=f.[SnapshotID] where s.[ID]={0}", snapshotID);
        }

        /// <summary>
        /// True when another snapshot than excludeID already has this name.
        /// </summary>
        public bool IsExistSameNameSnapshot(string name, string excludeID)
        {
            object count = FICDb.GetRC1BySQL("select count(1) from Snapshots where [Name]={0} and [ID]<>{1}", name, excludeID ?? string.Empty);
            return Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// Inserts the snapshot row (19 values: ID, Name, SourceDT, DestDC, DestTBName,
        /// RetryCount, MailWhenFailed, FailedReceiver, MailWhenSucced, SuccedReceiver, MaxAge,
        /// AgeUnit, SendToFRS, Enabled, Notes, ExecuteCount, the creator and two fixed flags, which
        /// keep their column defaults here) and its FRS mapping row (12 values: SnapshotID and the
        /// mappings) in one transaction.
        /// </summary>
        public void AddSnapshot(object[] paramList, object[] frsParamList)
        {
            using (FISqlTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL("insert into Snapshots([ID],[Name],[SourceDT],[DestDC],[DestTBName],[RetryCount],[MailWhenFailed],[FailedReceiver],[MailWhenSucced],[SuccedReceiver],[MaxAge],[AgeUnit],[SendToFRS],[Enabled],[Notes],[ExecuteCount],[Creater]) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16})", paramList);
                    tran.ExecSQL("insert into SnapshotToFRS([SnapshotID],[LedgerID],[Year],[Month],[Department],[Location],[Account],[SubAcct],[YTD],[MTD],[AutoCalcYTD],[AutoCalcMTD]) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11})", frsParamList);
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates the snapshot row (15 values) and, when frsParamList is not empty, its FRS
        /// mapping row (11 values).
        /// </summary>
        public void ModifySnapshot(object[] paramList, object[] frsParamList, string snapshotID)
        {
            using (FISqlTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL("update Snapshots set [Name]={0},[Enabled]={1},[Notes]={2},[SourceDT]={3},[DestDC]={4},[DestTBName]={5},[RetryCount]={6},[MailWhenFailed]={7},[FailedReceiver]={8},[MailWhenSucced]={9},[SuccedReceiver]={10},[MaxAge]={11},[AgeUnit]={12},[ExecuteCount]={13},[SendToFRS]={14} where [ID]={15}", Append(paramList, snapshotID));
                    if (frsParamList != null && frsParamList.Length > 0)
                    {
                        tran.ExecSQL("if not exists(select 1 from SnapshotToFRS where [SnapshotID]={11}) insert into SnapshotToFRS([SnapshotID]) values({11});"
                            + "update SnapshotToFRS set [LedgerID]={0},[Year]={1},[Month]={2},[Department]={3},[Location]={4},[Account]={5},[SubAcct]={6},[YTD]={7},[MTD]={8},[AutoCalcYTD]={9},[AutoCalcMTD]={10} where [SnapshotID]={11}", Append(frsParamList, snapshotID));
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        public bool DeleteSnapshotInfo(string snapshotID)
        {
            using (FISqlTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL("delete from SnapshotToFRS where [SnapshotID]={0};delete from Snapshots where [ID]={0}", snapshotID);
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites which snapshots a schedule runs: the schedule is taken off every snapshot, and
        /// each (JobID, ID) pair given is set again.
        /// </summary>
        public bool ModifyScheduledSnapshot(List<object[]> scheduledParams, string scheduleID)
        {
            using (FISqlTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL("update Snapshots set [JobID]=null where [JobID]={0}", scheduleID);
                    foreach (object[] p in scheduledParams)
                    {
                        tran.ExecSQL("update Snapshots set [JobID]={0} where [ID]={1}", p);
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
            return true;
        }

        #endregion

        #region schedules

        public DataTable GetAllJobScheduleInfo()
        {
            return FICDb.GetDataTableBySQL("select " + SCHEDULE_COLUMNS + " from SnapshotJobSchedules order by [Name]");
        }

        public DataTable GetJobScheduleDetailedInfo(string scheduleID)
        {
            return FICDb.GetDataTableBySQL("select " + SCHEDULE_COLUMNS + " from SnapshotJobSchedules where [ID]={0}", scheduleID);
        }

        public bool IsExistSameNameJobSchedule(string name, string excludeID)
        {
            object count = FICDb.GetRC1BySQL("select count(1) from SnapshotJobSchedules where [Name]={0} and [ID]<>{1}", name, excludeID ?? string.Empty);
            return Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// 22 values: ID, Name, Enabled, Notes, OccursType, the daily frequency (6), the week days
        /// Monday to Sunday (7), MonthlyOccursType, MonthlyOccursDayNum, LastJobTime and Offset.
        /// </summary>
        public bool AddJobSchedule(object[] paramList)
        {
            FICDb.ExecSQL("insert into SnapshotJobSchedules([ID],[Name],[Enabled],[Notes],[OccursType],[DailyOccursType],[DFrq_StartTime],[DFrq_EndTime],[DFrq_OccursTime],[DFrq_OccursNum],[DFrq_OccursNumUnit],[WFrq_1],[WFrq_2],[WFrq_3],[WFrq_4],[WFrq_5],[WFrq_6],[WFrq_0],[MonthlyOccursType],[MonthlyOccursDayNum],[LastJobTime],[Offset]) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20},{21})", paramList);
            return true;
        }

        /// <summary>
        /// 20 values: Name, Enabled, Notes, Offset, OccursType, the daily frequency (6), the week
        /// days Monday to Sunday (7), MonthlyOccursDayNum and MonthlyOccursType.
        /// </summary>
        public bool ModifySchedule(object[] paramList, string scheduleID)
        {
            FICDb.ExecSQL("update SnapshotJobSchedules set [Name]={0},[Enabled]={1},[Notes]={2},[Offset]={3},[OccursType]={4},[DailyOccursType]={5},[DFrq_StartTime]={6},[DFrq_EndTime]={7},[DFrq_OccursTime]={8},[DFrq_OccursNum]={9},[DFrq_OccursNumUnit]={10},[WFrq_1]={11},[WFrq_2]={12},[WFrq_3]={13},[WFrq_4]={14},[WFrq_5]={15},[WFrq_6]={16},[WFrq_0]={17},[MonthlyOccursDayNum]={18},[MonthlyOccursType]={19} where [ID]={20}", Append(paramList, scheduleID));
            return true;
        }

        /// <summary>
        /// Deletes the schedule and takes it off the snapshots that it ran.
        /// </summary>
        public bool DeleteScheduleInfo(string scheduleID)
        {
            using (FISqlTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL("update Snapshots set [JobID]=null where [JobID]={0};delete from SnapshotJobSchedules where [ID]={0}", scheduleID);
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the job may run at jobTime: no run of this job has been logged for that
        /// minute yet, so a second server or tick does not start it again.
        /// </summary>
        public bool CheckAlreadyRunning(DateTime jobTime, string jobID)
        {
            object count = FICDb.GetRC1BySQL("select count(1) from SnapshotJobLog where [JobID]={0} and [JobTime]={1} and [SnapshotID] is null", jobID, jobTime);
            return Convert.ToInt32(count) == 0;
        }

        #endregion

        #region job log

        public DataTable GetJobLogList()
        {
            return FICDb.GetDataTableBySQL("select " + JOBLOG_COLUMNS + " from SnapshotJobLog order by [ActualTime] desc");
        }

        public DataTable GetJobLogDetails(int jobLogID)
        {
            return FICDb.GetDataTableBySQL("select " + JOBLOG_COLUMNS + " from SnapshotJobLog where [ID]={0}", jobLogID);
        }

        public void DeleteJobLog(int jobLogID)
        {
            FICDb.ExecSQL("delete from SnapshotJobLog where [ID]={0}", jobLogID);
        }

        /// <summary>
        /// Writes one log row from the values built by SQLMaker.JobLogBuildSqlParams.
        /// </summary>
        public void WriteSnapshotLog(object[] logParams)
        {
            FICDb.ExecSQL("insert into SnapshotJobLog([SnapshotID],[SnapshotName],[JobID],[JobName],[JobTime],[ActualTime],[IsAutoExecute],[Succed],[ErrorMsg]) values({0},{1},{2},{3},{4},{5},{6},{7},{8})", logParams);
        }

        #endregion

        /// <summary>
        /// The data sources of the financial reports (ID and name), which a snapshot's ledger can
        /// be sent to.
        /// </summary>
        public DataTable GetFRSDataSource()
        {
            return ManagerBase.FRSDbAccess.GetDataTableBySQL("select ID,SrcName from DataSource order by OrderID");
        }

        #region backup tables on another connection

        /// <summary>
        /// Removes the backed-up rows taken before the given time.
        /// </summary>
        public static void DeleteStaleData(DateTime before, string destTableName, string connectionString)
        {
            new FISqlConnection(connectionString).ExecSQL("delete from [" + EscapeIdentifier(destTableName) + "] where [" + SnapshotWorker.AddColunmName + "]<{0}", before);
        }

        /// <summary>
        /// Appends the rows of the table to the backup table, matching the columns by name.
        /// </summary>
        public static void CopyData(DataTable data, string destTableName, string connectionString)
        {
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connectionString))
            {
                bulkCopy.DestinationTableName = "[" + EscapeIdentifier(destTableName) + "]";
                bulkCopy.BulkCopyTimeout = 0;
                foreach (DataColumn column in data.Columns)
                {
                    bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                }
                bulkCopy.WriteToServer(data);
            }
        }

        public static bool CheckBackupDTIsExist(string tableName, string connectionString)
        {
            object count = new FISqlConnection(connectionString).GetRC1BySQL("select count(1) from sysobjects where type='U' and name={0}", tableName);
            return Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// Same check on the database of a data connection.
        /// </summary>
        public static bool CheckBackupDTIsExist(string tableName, Guid dataConnectionIID)
        {
            var dc = DataConnectionManager.GetDataConnection(dataConnectionIID.ToString(), null);
            if (dc == null)
            {
                return false;
            }
            DataTableSecurity.DecryptDataConnection(dc);
            return CheckBackupDTIsExist(tableName, dc.ConnectionString);
        }

        public static void ExecuteSQLWithOtherConn(string sql, string connectionString)
        {
            new FISqlConnection(connectionString).ExecSQL(sql);
        }

        public static DataTable GetDTWithOhterConn(string sql, string connectionString)
        {
            return new FISqlConnection(connectionString).GetDataTableBySQL(sql);
        }

        #endregion

        internal static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        private static object[] Append(object[] values, object last)
        {
            object[] result = new object[values.Length + 1];
            Array.Copy(values, result, values.Length);
            result[values.Length] = last;
            return result;
        }
    }
}
