/*
 * Turns a job log into parameters with SQLMaker and hands them to DataBaseOperator, which stores
 * them as a snapshot log record.
 */
using FI.FIC.Contracts.DataObjects.BLObject;


namespace FI.FIC.ChartCalc.Snapshot
{
    public class DBLogWorker
    {
        /// <summary>
        /// 写log到数据库
        /// </summary>
        /// <param name="log"></param>
        public static void WriteLogToDB(JobLog log)
        {
            object[] parasForWriteLog = SQLMaker.JobLogBuildSqlParams(log);
            var dboperator = new DataBaseOperator();
            dboperator.WriteSnapshotLog(parasForWriteLog);
        }
    }
}
