/*
 * Imports GL values and Excel spreadsheet data into the calculator database, then recalculates the
 * FIC cache. Manual calls and two background polling loops follow the same path: take a database
 * resource lock, run BeforeImport, import GL values, import the configured Excel files, run
 * AfterImport, start the cache calculation on another thread and release the lock. The class has
 * no fields, so all shared state lives in the database: the lock, the sysParams trigger row,
 * ImportLogs and ImportResult. Callers that pass an ID get their outcome stored in ImportResult
 * and read it back later through GetImportResult.
 */
using System;
using FI.Fifrs.DataProviders;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Threading;
using System.Data;
using System.Data.SqlClient;

using System.ServiceModel;
using System.Security.Principal;


using FI.FIC;
using FI.FIC.Models;
using FI.FIC.DataProviders;


using FI.FIC.FrsCalculator;

namespace FI.FIC.FrsCalculator
{
    [Serializable]
    public class FDataImporter
    {
        #region manual import
        //===========================================================================

        #region Private functions

        private void InsertImportLog(string msg,string logtype)
        {
            // The placeholders are filled in order, so LogType receives the logtype argument and
            // Information receives msg. For the call in ClearAllData, LogType is "Successful Clear
            // All Data" and Information is "Clear All Data".
            string sql = "insert into ImportLogs(LogType,Information) values({0},{1})";
            // Logging errors are swallowed, so a failed log insert never fails the operation being
            // logged.
            try
            {
                FRPTService.ExecSQL(sql, logtype, msg);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Empties the GL value, monthly and budget tables in their base, _3 and _9 variants, plus
        /// the calculation and cache tables. All statements run as one batch on one connection.
        /// Exceptions propagate, so the log row below is written only when the whole batch
        /// succeeds.
        /// </summary>
        public void ClearAllData()
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(" truncate table GLVALUE30 ");
            sql.AppendLine(" truncate table GLValue30_3 ");
            sql.AppendLine(" truncate table GLValue30_9 ");
            sql.AppendLine(" truncate table MonthlyData ");
            sql.AppendLine(" truncate table budgetdata ");
            sql.AppendLine(" truncate table MonthlyData_3 ");
            sql.AppendLine(" truncate table budgetdata_3 ");
            sql.AppendLine(" truncate table MonthlyData_9 ");
            sql.AppendLine(" truncate table budgetdata_9 ");

            sql.AppendLine(" truncate table RPTCALCREC ");
            sql.AppendLine(" truncate table FICCACHE ");
            sql.AppendLine(" truncate table SPDATA ");
            sql.AppendLine(" truncate table SPGLVALUE ");
            sql.AppendLine(" truncate table CellValueDetail");

            sql.AppendLine(" truncate table CellValueDetailTemp");
            sql.AppendLine(" truncate table FICCACHE2");
            

            sql.AppendLine(" truncate table [RPTPresentCache]");
            sql.AppendLine(" truncate table [RPTCalcXcelleratorPool]");
            // The cache configuration rows are kept; only their LastCacheTime is cleared.
            sql.AppendLine(" update RPTPresentCacheConfig set LastCacheTime = null");

            using (SqlConnection conn = new SqlConnection(FRSParam.FrsDataDbConnectionString))
            {
                conn.Open();
                // The timeout is raised to 300 seconds because the whole set of truncates runs as
                // a single command.
                SqlCommand cmd = new SqlCommand()
                {
                    Connection = conn,
                    CommandText = sql.ToString(),
                    CommandTimeout = 300
                };
                cmd.ExecuteNonQuery();
            }
            InsertImportLog("Clear All Data", "Successful Clear All Data");
        }

        /// <summary>
        /// Turns any exception from ClearAllData into a message and stores the outcome under id.
        /// GetImportResult can then read it back.
        /// </summary>
        public void ClearAllData(string id)
        {
            string msg = "";
            try
            {
                ClearAllData();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            try
            {
                // Result is true exactly when no exception message was captured; Msg holds the
                // message, or is empty on success.
                FRPTService.ExecSQL("insert into ImportResult(ID,Result,Msg) values({0},{1},{2})", id, msg == "", msg);
            }
            catch { }
        }

        /// <summary>
        /// Returns "IMP012" when the lock cannot be taken, an empty string on success, or the GL
        /// import error message. Excel and AfterImport failures are only logged and do not change
        /// the return value.
        /// </summary>
        public string ImportDataManual(bool alldata)
        {
            string importid = Guid.NewGuid().ToString();
            // A fresh GUID is used as the lock owner, so only this call's release matches the lock
            // it took.
            if (!GetImportLock (importid, true))
            {
                return "IMP012";					
            }
            
            string error = "";
            try
            {
                BeforeImport();
            }
            catch
            {
                // If BeforeImport fails, the lock is released before rethrowing, so later imports
                // are not blocked by this run.
                ReleaseImportLock(importid);
                throw;
            }
            error = ImportData(alldata);
            try
            {
                ImportExcelFiles();            
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportDataManual.Excel", ex.Message);
            }
            try
            {
                AfterImport();
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportDataManual", "After auto import data error -- " + ex.Message);
            }
            // alldata is passed as the work item state, but CalcFICCach does not read it. The lock
            // is released without waiting for this calculation to finish.
            ThreadPool.QueueUserWorkItem(CalcFICCach, alldata);

            ReleaseImportLock (importid);				
            
            return error;
        }

        /// <summary>
        /// Runs the manual import and stores its outcome under id. A caller can poll
        /// GetImportResult instead of waiting for the return value.
        /// </summary>
        public void ImportDataManual(bool alldata, string id)
        {
            string msg = ImportDataManual(alldata);
            try
            {
                FRPTService.ExecSQL("insert into ImportResult(ID,Result,Msg) values({0},{1},{2})", id, msg == "", msg);
            }
            catch { }
        }

        /// <summary>
        /// Returns 0 when no row exists yet for id (still running, or an unknown id), 1 when Result
        /// is true and 2 otherwise. msg is set only when a row is found.
        /// </summary>
        public int GetImportResult(string id, ref string msg)
        {
            int result = 0; //processing
            DataTable dt = FRPTService.GetDatatable("select * from ImportResult where ID={0}", id);
            if (dt != null && dt.Rows.Count > 0)
            {
                if (Convert.ToBoolean(dt.Rows[0]["Result"]))
                    result = 1; //Successful
                else
                    result = 2; // Failed
                msg = dt.Rows[0]["Msg"].ToString();
                try
                {
                    // The row is deleted after it is read, so a second call for the same id
                    // returns 0. A failed delete is ignored.
                    FRPTService.ExecSQL("delete from ImportResult where ID={0}", id);
                }
                catch { }
            }
            return result;
        }

        #endregion

        public string ImportData( bool alldata )
        {
            string msg = "";
            try
            {
                // For current year Y the upper bound is Y+10. The lower bound is Y minus
                // FrsYearsToCalcBeforeCurrentYear for a full import, so with a setting of 3 it is
                // Y−3; otherwise it is Y−1.
                int recalcyears = DateTime.Now.Year + 10;
                FDataProvider.ImportGLValue(alldata ? DateTime.Now.Year - FRSParam.FrsYearsToCalcBeforeCurrentYear : DateTime.Now.Year - 1, recalcyears);
                // The department and location procedures run inside the same try, so their failure
                // message is returned just like a GL import failure.
                FRPTService.ExecSQL("exec AddImportDepartment30  exec AddImportLocation30", 120);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }
        /// <summary>
        /// Catches every exception, because an unhandled exception on a pool or dedicated thread
        /// would end the process.
        /// </summary>
        private static void CalcFICCach(object state)
        {
            try
            {
                FICCache ficcach = new FICCache();
                ficcach.CalcFICCache();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads sheets from an in-memory workbook and imports them without taking the import lock.
        /// Unlike the GL path, the department and location procedures run here after AfterImport.
        /// </summary>
        public void ImportExcelSPData(byte[] buffer)
        {
            string error = "";

            FRPTExcelClient excelclient = new FRPTExcelClient();
            DataTable[] dt = excelclient.GetExcelTablesFromFileBuffer(buffer, out error);
            if (error == "")
            {
                try
                {
                    BeforeImport();
                    FDataProvider.ImportSPData(dt);
                    AfterImport();
                    FRPTService.ExecSQL("exec AddImportDepartment30  exec AddImportLocation30", 120);
                }
                catch (Exception ex)
                {
                    // Import errors are logged and then rethrown to the caller.
                    RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportExcelSPData", "Manually import excel file error -- " + ex.Message);
                    throw ex;
                }
            }
            else
            {
                if (error != "")
                {
                    RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportExcelSPData", "Manually import excel file error  -- " + error);
                    // A read error reported by the Excel client is logged and raised as an
                    // exception, and nothing is imported.
                    throw new Exception(error);
                }
            }
        }
        #endregion

        #region import data auto
        /// <summary>
        /// Picks the source with UseExcelConnector: file bytes fetched through the connector, or
        /// file paths opened with the network credentials stored in each row. An empty or missing
        /// list returns without doing anything. Each file's failure is collected, so one bad file
        /// does not stop the others; the combined errors are logged once at the end.
        /// </summary>
        protected internal void ImportExcelFiles()
        {
            int failedcount = FRSParam.AutoImportExcelFailedCount;
            int countSend = FRSParam.CountToSendMailWhenImportExcelFailed;
            bool sendMail = FRSParam.MailWhenImportExcelFailed;
            StringBuilder error = new StringBuilder();

            FRPTExcelClient excelclient = new FRPTExcelClient();
            if (FRSParam.UseExcelConnector)
            {
                DataTable dt = FI.FIC.Models.FRPT.FrsSettingManager.GetConnectorExcelList();
                if (dt == null || dt.Rows.Count == 0)
                    return;
                FI.FIC.DataProviders.Manager.ConnectorManager connectorManager = new FI.FIC.DataProviders.Manager.ConnectorManager();
                foreach (DataRow row in dt.Rows)
                {
                    string filename = RPTPubFun.GetFieldStringValue(row["FileName"]);
                    // Rows without a file name are skipped rather than treated as failures.
                    if (string.IsNullOrEmpty(filename))
                        continue;
                    
                    try
                    {
                        byte[] buffer = connectorManager.GetConnectorExcelFiles(filename);
                        ImportExcelFiles(excelclient, buffer);
                    }
                    catch (Exception ex)
                    {
                        error.AppendLine(filename + "--" + ex.Message);
                    }
                }
            }
            else
            {
                DataTable dt = FI.FIC.Models.FRPT.FrsSettingManager.GetExcelList();
                if (dt == null || dt.Rows.Count == 0)
                    return;

                foreach (DataRow row in dt.Rows)
                {
                    string filename = RPTPubFun.GetFieldStringValue(row["FileName"]);
                    if (string.IsNullOrEmpty(filename))
                        continue;
                    string uid = RPTPubFun.GetFieldStringValue(row["NetUserID"]);
                    string pwd = RPTPubFun.GetFieldStringValue(row["NetPassword"]);
                    // The domain is always passed empty; only the user and password come from the
                    // row.
                    string dom = "";
                    try
                    {
                        ImportExcelFiles(excelclient, filename, dom, uid, pwd);
                        
                    }
                    catch (Exception ex)
                    {
                        error.AppendLine(filename + "--" + ex.Message);
                    }
                }
            }
            // Each failed file adds one line of the form "filename--message" to the warning.
            if (error.Length > 0)
            {
                failedcount++;
                RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportExcelFiles", "Failed to import from Excel file(s) automatically -- " + error.ToString());
            }            
        }

        /// <summary>
        /// Throws when the reader reports an error, so the caller records the failure against this
        /// file.
        /// </summary>
        private void ImportExcelFiles(FRPTExcelClient excelclient, string filename, string domain, string uid, string password)
        {
            string error = "";
            DataTable[] dt = excelclient.GetExcelTablesFromExcelFile(filename, domain, uid, password, out error);
            if (error != "")
                throw new Exception(error);

            FDataProvider.ImportSPData(dt);
        }

        private void ImportExcelFiles(FRPTExcelClient excelclient, byte[] buffer)
        {
            string error = "";
            DataTable[] dt = excelclient.GetExcelTablesFromFileBuffer(buffer, out error);
            if (error != "")
                throw new Exception(error);
            FDataProvider.ImportSPData(dt);
        }

        /// <summary>
        /// Success is inferred only from the procedure returning without an exception; any
        /// exception means the lock was not taken. manual maps to 1 and automatic runs to 0.
        /// </summary>
        static bool GetImportLock(string user, bool manual)
        {
            int mn = 1; // auto
            if (!manual)
                mn = 0;
            try
            {
                FRPTService.ExecSQL("exec GetResourceLock 1,{0},1800,{1}", user, mn);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Tries the release up to three times; a third failure is silently ignored.
        /// </summary>
        static void ReleaseImportLock(string user)
        {
            try
            {
                FRPTService.ExecSQL("exec ReleaseLock 1,{0}", user);
            }
            catch (Exception) 
            {
                try
                {
                    FRPTService.ExecSQL("exec ReleaseLock 1,{0}", user);
                }
                catch (Exception)
                {
                    try
                    {
                        FRPTService.ExecSQL("exec ReleaseLock 1,{0}", user);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Body of the automatic import; the caller must already hold the lock. GL import is always
        /// incremental (alldata false). BeforeImport is not wrapped, so its failure skips the
        /// remaining steps and reaches ImportData's handler.
        /// </summary>
        static void ImportData_()
        {
            FDataImporter importer = new FDataImporter();
            importer.BeforeImport();
            string error = importer.ImportData(false);
            if (error != "")
            {
                RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportData_", "Auto Import GL Data Error: " + error);
            }

            try
            {
                importer.ImportExcelFiles();
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportData_", "Failed to import from Excel file(s) automatically -- " + ex.Message);
            }
            try
            {
                importer.AfterImport();
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportData_", "After auto import data error -- " + ex.Message);
            }

            try
            {
                // The cache calculation runs on its own dedicated thread rather than the thread
                // pool.
                Thread catchthread2 = new Thread(CalcFICCach);
                catchthread2.Start(false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Automatic entry point; it returns silently when another import holds the lock. Every
        /// error is logged, and the lock is released afterwards.
        /// </summary>
        public static void ImportData()
        {
            string importid = Guid.NewGuid().ToString();
            if (!GetImportLock(importid, false))
            {
                return;
            }

            try
            {
                ImportData_();
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Warning", "FDataImporter.ImportData", "Auto import data error -- " + ex.Message);
            }

            ReleaseImportLock(importid);
        }

        /// <summary>
        /// True when the one-shot time in sysParams is within 60 seconds either side of now. For
        /// example, a value of 10:00:00 gives true at 10:00:45 (45 seconds) and false at 10:01:30
        /// (90 seconds). An empty or unparsable value gives false.
        /// </summary>
        static bool TimeToImportDataOnce()
        {
            try
            {
                string time = FRPTService.GetRC1String("select value from sysParams where Parameter='IMPORTDATA_ONCE_TIME'");
                if (string.IsNullOrEmpty (time))
                    return false ;
                DateTime t = Convert.ToDateTime(time);
                TimeSpan ts = DateTime.Now - t;




                return Math.Abs (Convert.ToInt32 (ts.TotalSeconds)) <= 60;
            }
            catch
            { return false; }


        }

        /// <summary>
        /// Polls every 20 seconds, which is well inside the 120-second match window, so a set
        /// trigger time is not missed. The loop never ends.
        /// </summary>
        static void ImportDataOnce()
        {
            while (true)
            {
                if (TimeToImportDataOnce())
                {
                    try
                    {
                        // The trigger is cleared before importing, so a later poll inside the same
                        // window does not start the import again.
                        FRPTService.ExecSQL("update sysParams set [value]='' where Parameter='IMPORTDATA_ONCE_TIME'",120);
                    }
                    catch { }


                    try
                    {
                        ImportData();
                    }
                    catch { }

                }
                else
                    Thread.Sleep(20000);
            }
        }

        /// <summary>
        /// Every 5 minutes, checks whether now falls inside the daily window on an allowed weekday.
        /// It then advances startTime in interval-hour steps to the last slot not after now, and
        /// imports when now is within 5 minutes of that slot. Example: start 08:00, interval 2
        /// hours, now 12:03 → the slot moves 08:00→10:00→12:00 and stops because 14:00 is later
        /// than now; 12:03 is within 5 minutes and in the same hour, so the import runs.
        /// </summary>
        static void ImportGLData()
        {
            int i = 5 * 60 * 1000;
            while (true)
            {
                try
                {
                    int delay = FRSParam.DataImportDelayTime;
                    decimal t = FRSParam.FrsIntervalForImportData;
                    // An interval of zero is treated as one hour; adding zero hours would never
                    // end the stepping loop.
                    if (t == 0)
                        t = 1;

                    // When the setting holds only a time, parsing gives that time on today's date,
                    // so the stepping starts from today.
                    DateTime startTime = Convert.ToDateTime(FRSParam.FrsStartTimeForImportData);
                    DateTime stopTime = Convert.ToDateTime(FRSParam.FrsStopTimeForImportData);
                    // Entries are compared with DayOfWeek as an integer, where Sunday is 0 and
                    // Saturday is 6.
                    List<int> days = new List<int>(FRSParam.FrsDaysForImportData);

                    DateTime dt = DateTime.Now;
                    if (dt.TimeOfDay >= startTime.TimeOfDay
                        && dt.TimeOfDay <= stopTime.TimeOfDay
                        && days.Contains(Convert.ToInt32(dt.DayOfWeek)))
                    {
                        // The configured delay, in milliseconds, shifts the slot only when
                        // randomizing is on and the interval is at least one hour.
                        if (t >= 1 && FRSParam.FrsRandomizeStartTime == 1)
                            startTime = startTime.AddMilliseconds(delay);
                        
                        while (startTime.AddHours((double)t) <= dt)
                        {
                            startTime = startTime.AddHours((double)t );
                        }

                        // 3,000,000,000 ticks of 100 ns equal 300 seconds, matching the 5-minute
                        // poll, so each slot is normally caught by exactly one pass.
                        if (startTime.Hour == dt.Hour && dt.Ticks >= startTime.Ticks && dt.Ticks <= (startTime.Ticks + 3000000000))
                        {
                            ImportData();
                        }
                    }
                }
                catch { }
                // Any error in a pass is swallowed, and the loop always sleeps the full 5 minutes.
                Thread.Sleep(i);
            }
        }

        /// <summary>
        /// A new Thread is a foreground thread by default, so this endless loop keeps the process
        /// alive.
        /// </summary>
        public static void StartImportDataService()
        {
            Thread thread = new Thread(ImportGLData);
            thread.Start();
        }

        public static void StartImportDataOnceService()
        {
            Thread thread = new Thread(ImportDataOnce);
            thread.Start();
        }
        #endregion

        #region Helper
        /// <summary>
        /// Runs only when site-based import is off. No timeout is set, so the SqlCommand default of
        /// 30 seconds applies.
        /// </summary>
        private void BeforeImport()
        {
            if (!FRSParam.UseSiteInDataImport)
            {
                using (SqlConnection conn = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("exec BeforeImportData", conn);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Without site import, runs the AfterImportData procedure. With site import, it instead
        /// marks the calculation records unusable, empties the detail and second cache tables and
        /// runs ClearCatchTable. Both paths allow up to 3600 seconds.
        /// </summary>
        private void AfterImport()
        {
            if (!FRSParam.UseSiteInDataImport)
            { 
                using (SqlConnection conn = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                { 
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("exec AfterImportData", conn) 
                    {
                        CommandTimeout = 3600
                    };
                    cmd.ExecuteNonQuery(); 
                }
            }
            else
            {
                using (SqlConnection conn = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    // Calculation records are marked with CanUsed = 0 rather than deleted, and all
                    // four statements run as one batch.
                    string sql = @"update RPTCALCREC set CanUsed = 0;
                    truncate table FICCACHE2;
                    truncate table cellvaluedetailtemp;
                    exec ClearCatchTable;";
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(sql, conn)
                    {
                        CommandTimeout = 3600
                    };
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
