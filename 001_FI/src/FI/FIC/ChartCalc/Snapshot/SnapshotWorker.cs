/*
 * Runs one snapshot job from start to finish. It takes a lock on the snapshot, makes sure the
 * destination table exists and matches the source schema, and purges rows older than the retention
 * window. It then copies the source rows, each stamped with one shared backup time, into that
 * table and can also push general-ledger figures to an FRPT service. DoWork drives the run and
 * retries the copy-and-send step; afterwards it sends mail, writes a job log and releases the
 * lock, whatever the outcome. The rows read during backup stay in _sourceDT, which the ledger step
 * extends with expression columns and which MyNode groups into one yearly record per ledger key.
 */
#region using
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders;
using FI.FIC.Models;
using FI.FRPT;
using Enums = FI.FIC.Contracts.DataObjects.BLObject;
using DTProvider = FI.FIC.DataProviders.DataTableProvider.FiltersHelper;
using DataTableProvider = FI.FIC.DataProviders.DataTableProvider;
using System.Net.Mail;
using System.Runtime.Serialization;
using Zenlanix;

#endregion
namespace FI.FIC.ChartCalc.Snapshot
{
    /// <summary>
    /// Each instance handles a single run. Its fields carry the outcome, the source rows and the
    /// backup time from one step of DoWork to the next.
    /// </summary>
    public class SnapshotWorker
    {
        #region private fields
        readonly SnapshotDetails _snapshotDetails;
        readonly SnapshotJobSchedule _schedule;
        /// <summary>
        /// Holds 1 after a successful attempt and 0 after a failure. GenerateLog writes it, and
        /// DoWork uses it to choose between the success mail and the failure mail.
        /// </summary>
        int _isSucced;
        /// <summary>
        /// Holds the last failure seen and is cleared when an attempt succeeds. When set, its
        /// message goes into the job log, and automatic runs rethrow it.
        /// </summary>
        Exception _exception;
        /// <summary>
        /// When this is 1, DoWork rethrows a failure after logging it, so the caller sees the
        /// error.
        /// </summary>
        readonly int _isAutoExecute;
        /// <summary>
        /// Source rows with the backup-time column added, filled by GetAndProcesseData.
        /// CalculateExpression later adds the *_Expression columns that the FRPT mapping reads from
        /// it.
        /// </summary>
        DataTable _sourceDT;
        /// <summary>
        /// Set once the copy to the destination table has succeeded, so a retry after a failed FRPT
        /// send does not copy the same rows a second time.
        /// </summary>
        bool _isAlreadyBackupData;
        /// <summary>
        /// Identifies this run as the lock owner. The same value is passed to both GetLock and
        /// ReleaseLock.
        /// </summary>
        Guid _processID;
        /// <summary>
        /// Passed to ResourceMutex.GetLock together with the snapshot id and the owner id.
        /// </summary>
        const int _timeOut = 600;
        /// <summary>
        /// Reset at the start of DoWork. The same value stamps every copied row and becomes
        /// ActualTime in the log, and also JobTime when the run has no schedule.
        /// </summary>
        private DateTime _backupTime = DateTime.Now;

        private readonly string _FIExtDBConnStr = FICHostEnvironment.FIExternalDBConnectionString;

        /// <summary>
        /// Name of the extra DateTime column. It is added both to the copied rows and to the
        /// destination table, and CheckDTSchemaIsChanged counts it when comparing schemas.
        /// </summary>
        public const string AddColunmName = "SnapshotBackupTime";
        #endregion


        #region internal methods


        /// <summary>
        /// A new GUID per worker makes each run a distinct lock owner.
        /// </summary>
        public SnapshotWorker(SnapshotDetails details, SnapshotJobSchedule schedule, int isAutoExecute)
        {
            this._snapshotDetails = details;
            this._schedule = schedule;
            this._isAutoExecute = isAutoExecute;
            this._processID = Guid.NewGuid();
        }


        /// <summary>
        /// The order of steps matters. The lock is taken first, and the destination table is
        /// checked (and possibly renamed) before the snapshot is saved with its incremented
        /// ExecuteCount. Stale rows are purged before new ones are written. Any failure, including
        /// a failed lock, only records the exception, so mail, log and lock release still run.
        /// </summary>
        public void DoWork()
        {

            try
            {                
                //Check Snapshot Job is Running or not;
                CheckThisSnapshotIsRunning();
                //Check whether need Create Backup DataBase;
                CheckBackupDataBase(_snapshotDetails);
                // Taken after the table check, so every row written in this run carries the same
                // stamp.
                _backupTime = DateTime.Now;
                // Saving here also persists any new DestDTName that CheckBackupDataBase wrote into
                // the same details object.
                _snapshotDetails.ExecuteCount++;
                new InformationManager().ModifySnapshotForce(_snapshotDetails);
                //delete stale data
                DeleteStaleData();
                // Makes RetryCount + 1 attempts in total. For example, RetryCount 2 gives up to
                // three calls of DoNow, stopping at the first success.
                for (int i = 0; i < _snapshotDetails.RetryCount + 1; i++)
                {                   
                    try
                    {
                        DoNow();
                        this._isSucced = 1;
                        this._exception = null;
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Only the latest exception is kept; each failed attempt overwrites the
                        // one before it.
                        this._exception = ex;
                        this._isSucced = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                this._exception = ex;
                this._isSucced = 0;
            }
            //SendMail
            #region 
            if (_isSucced == 1)
            {
                if (_snapshotDetails.MailWhenSucced)
                {
                    SendMail(true);
                }
            }
            else
            {
                if (_snapshotDetails.MailWhenFailed)
                {
                    SendMail(false);
                }
            }
            #endregion
            //Generate Log to Database.
            GenerateLog();
            // Released only after mail and logging have finished, with the same snapshot id and
            // owner id that were given to GetLock.
            FI.FIC.DataProviders.ResourceMutex.ReleaseLock(this._snapshotDetails.ID.ToString(), this._processID.ToString());
            // Manual runs keep the failure to the log, while automatic runs pass it on to the
            // caller, wrapped with the original as the inner exception.
            if (_isAutoExecute == 1 && this._exception != null)
            {
                throw new Exception("Execute snapshot failed -- ", this._exception);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Backup must come first, because SendToFRS reads _sourceDT and only BackupDataNow fills
        /// it.
        /// </summary>
        private void DoNow()
        {
            //Bcakup Data.
            if (!_isAlreadyBackupData)
            {
                BackupDataNow();
            }
            // Reached only when BackupDataNow did not throw. A failed copy is therefore retried on
            // the next attempt, but a completed one is not repeated.
            _isAlreadyBackupData = true;
            //Send To FRs DataBase
            if (_snapshotDetails.SendToFRS)
            {
                SendToFRS();
            }
        }
        /// <summary>
        /// delete stale data
        /// </summary>
        private void DeleteStaleData()
        {
            try
            {
                // Cutoff for the purge. For an AgeUnit not listed below, it stays at the current
                // time.
                DateTime iFDateTime = DateTime.Now;
                //根据保留时间周期单位判断保存范围
                switch (_snapshotDetails.AgeUnit)
                {
                    case Enums.EnumAgeUnit.Year: iFDateTime = DateTime.Now.AddYears(-_snapshotDetails.MaxAge); break;
                    case Enums.EnumAgeUnit.Month: iFDateTime = DateTime.Now.AddMonths(-_snapshotDetails.MaxAge); break;
                    // Weeks are counted as days: MaxAge 3 gives a cutoff 21 days back.
                    case Enums.EnumAgeUnit.Week: iFDateTime = DateTime.Now.AddDays(-_snapshotDetails.MaxAge * 7); break;
                    case Enums.EnumAgeUnit.Day: iFDateTime = DateTime.Now.AddDays(-_snapshotDetails.MaxAge); break;
                    case Enums.EnumAgeUnit.Hour: iFDateTime = DateTime.Now.AddHours(-_snapshotDetails.MaxAge); break;
                    default:
                        break;
                }


                //根据时间删除数据快照表里的过期的数据

                DataBaseOperator.DeleteStaleData(iFDateTime, _snapshotDetails.DestDTName, _FIExtDBConnStr);
            }
            catch (Exception ex)
            {
                // A failed purge is only logged, and the run goes on to the copy.
                FICHostEnvironment.WriteLog("Error", "FIC", "SnapShot", ex.Message, ex.ToString());
            }

        }
        /// <summary>
        /// Check whether this snapshot is running or not;
        /// </summary>
        private void CheckThisSnapshotIsRunning()
        {
            // The lock key is the snapshot id, so two workers for the same snapshot contend for
            // one lock, while different snapshots use separate keys.
            if (!FI.FIC.DataProviders.ResourceMutex.GetLock(this._snapshotDetails.ID.ToString(), this._processID.ToString(), _timeOut))
             {
                throw new Exception("This snapshot is running");
            }
        }

        private void BackupDataNow()
        {
            // Besides returning the rows, this call fills _sourceDT, which SendToFRS relies on
            // later in the same attempt.
            DataTable baDataTable = GetAndProcesseData();
            CopyData( baDataTable);
        }

        private void SendToFRS()
        {
            SnapshotFRPTService service = new SnapshotFRPTService();
            try
            {
                // The ledger rows are sent in batches of 100. With 250 rows, the batches cover
                // indexes 0–99, 100–199 and 200–249.
                List<ExtAppGLDataForYear> tabulationData = CalculateGLData();
                int start = 0;
                int errorStart = 0;
                int ErrorCounter = 0;

                while (start <= tabulationData.Count - 1)
                {
                    // Remembers where the batch began, so a rejected batch can be resent from the
                    // same place.
                    errorStart = start;
                    List<ExtAppGLDataForYear> updateList;
                    // A full batch fits when its last index, start + 99, is still within the list;
                    // otherwise the remaining tail is taken.
                    if (start + 100 - 1 <= tabulationData.Count - 1)
                    {
                        updateList = tabulationData.GetRange(start, 100);
                        start = start + 100;
                    }
                    else
                    {
                        updateList = tabulationData.GetRange(start, tabulationData.Count - start);
                        start = tabulationData.Count;
                    }
                    //更新服务器数据
                    ExtAppResult Result = service.SetGLDataForYear(updateList.ToArray());

                    if (Result.Result == false)
                    {
                        // Because of the post-increment, a batch is sent up to four times.
                        // Failures with the counter at 0, 1 and 2 resend it, and the fourth
                        // failure throws with the service's error message.
                        if (ErrorCounter++ < 3)
                            start = errorStart;
                        else
                            throw new FIException(0x65022009u, Result.ErrorMessage, null);
                    }
                    else
                    {
                        // The counter is kept per batch and reset after every accepted batch.
                        ErrorCounter = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // This is an exact type check. An FIException passes through unchanged, while any
                // other exception is wrapped with its own code and kept as the inner exception.
                if (ex.GetType() == typeof(FIException))
                {
                    throw ex;
                }
                throw new FIException(0x65022002u, ex.Message, ex);
            }
        }
        /// <summary>
        /// Get Data from FIC Object And Proce
        /// </summary>
        /// <returns></returns>
        private DataTable GetDataTableFromFICDT(string dataTableIID)
        {
            DataTableStructure dtStructure = new DataTableManager().GetDataTableStructure(dataTableIID, null);
            // The table structure and data are loaded through FiltersHelper, using the admin
            // user's id.
            DTProvider dtHelper = new DTProvider(new Guid(UserManager.GetAdminIID()), dtStructure);
            return dtHelper.GetDataTable(true);
        }

        /// <summary>
        //  Get DataTableName in Snapshot DeatilInfo.SourceDT
        //  Complete this DataTable ,such as add some column, etc.
        /// </summary>
        /// <returns></returns>
        private DataTable GetAndProcesseData()
        {


            try
            {
                //Backup original data of FIC Object
                DataTable dtNew = GetDataTableFromFICDT(_snapshotDetails.SourceDT);
                // Working on a copy leaves dtNew unchanged while _sourceDT gains and loses
                // columns.
                _sourceDT = dtNew.Copy();

                // remove the no use columns;
                if (_sourceDT.Columns.Contains("Is_FIRSData_Identify"))
                {
                    _sourceDT.Columns.Remove("Is_FIRSData_Identify");
                }
                _sourceDT.Columns.Add(AddColunmName, typeof(DateTime));
                // Every row of one run gets the same _backupTime value.
                for (int i = 0; i < _sourceDT.Rows.Count; i++)
                {
                    _sourceDT.Rows[i][AddColunmName] = _backupTime;
                }
                return _sourceDT;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }


        private void CopyData(DataTable DT)
        {
            try
            {

                // The destination name may have been replaced by CheckBackupDataBase earlier in
                // this run.
                DataBaseOperator.CopyData(DT, this._snapshotDetails.DestDTName, _FIExtDBConnStr);



            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Generate Log to DataBase;
        /// </summary>
        private void GenerateLog()
        {
            try
            {
                var  jl = new JobLog()
                {
                    SnapshotID =  _snapshotDetails.ID,
                    SnapshotName =  _snapshotDetails.Name
                };
                // Job id and name are filled only when the snapshot has a JobID and the schedule
                // lookup returns a result; otherwise both stay unset.
                if (!string.IsNullOrEmpty( _snapshotDetails.JobID))
                {
                    SnapshotJobSchedule schedule = new InformationManager().GetJobScheduleDetailedInfo( _snapshotDetails.JobID);
                    if (schedule != null)
                    {
                        jl.JobID = _snapshotDetails.JobID;
                        jl.JobName = schedule.Name;
                    }
                }
                // Scheduled runs log their planned time. Runs without a schedule use the backup
                // time for both JobTime and ActualTime.
                jl.JobTime = _schedule == null ? _backupTime : _schedule.JobTime;

              
                jl.ActualTime = _backupTime;
                jl.IsAutoExecute = _isAutoExecute;
                jl.Succed = _isSucced;
                if (_exception != null)
                {
                    // The stored message is the fixed code, a colon, and then the exception's
                    // message.
                    jl.ErrorMsg = "0X65027FF0";
                    jl.ErrorMsg += ":" + _exception.Message;
                }
                else
                {
                    jl.ErrorMsg = null;
                }


                DBLogWorker.WriteLogToDB(jl);
            }
            catch (Exception ex)
            {
                // A failure to write the log is sent to the host log instead of being thrown, so
                // DoWork still goes on to release the lock.
                FICHostEnvironment.WriteLog("Error", "FIC", "SnapShot", ex.Message, ex.ToString());
            }

        }


        #region GLDataForYearTabulation
        private List<ExtAppGLDataForYear> CalculateGLData()
        {
            // The expression columns must exist before the mapping reads them, because ProcessData
            // falls back to the "<name>_Expression" column when no mapping field is set.
            CalculateExpression();

            return GetExpressedDataFromMapping();
        }

        private void CalculateExpression()
        {
            // Only the Year and Month expressions are evaluated as formulas; the other expressions
            // are stored as constant string literals. LedgerID's column is named IsBudget, and
            // GetExpressedDataFromMapping must use the same name.
            if (_snapshotDetails.FRSProperties.LedgerID.Expression != null)
            {
                CalculateExpression("IsBudget", typeof(int), _snapshotDetails.FRSProperties.LedgerID.Expression, false);
            }
            if (_snapshotDetails.FRSProperties.Year.Expression != null)
            {
                CalculateExpression("Year", typeof(int), _snapshotDetails.FRSProperties.Year.Expression, true);
            }
            if (_snapshotDetails.FRSProperties.Month.Expression != null)
            {
                CalculateExpression("Month", typeof(int), _snapshotDetails.FRSProperties.Month.Expression, true);
            }
            if (_snapshotDetails.FRSProperties.Department.Expression != null)
            {
                CalculateExpression("Department", typeof(string), _snapshotDetails.FRSProperties.Department.Expression, false);
            }
            if (_snapshotDetails.FRSProperties.Location.Expression != null)
            {
                CalculateExpression("Location", typeof(string), _snapshotDetails.FRSProperties.Location.Expression, false);
            }
            if (_snapshotDetails.FRSProperties.Account.Expression != null)
            {
                CalculateExpression("Account", typeof(string), _snapshotDetails.FRSProperties.Account.Expression, false);
            }
            if (_snapshotDetails.FRSProperties.SubAccount.Expression != null)
            {
                CalculateExpression("SubAccount", typeof(string), _snapshotDetails.FRSProperties.SubAccount.Expression, false);
            }
            // YTD and MTD are cast to ToFRSProperties to reach their Expression and MappingField.
            if (((ToFRSProperties)_snapshotDetails.FRSProperties.YTD).Expression != null)
            {
                CalculateExpression("YTD", typeof(decimal), ((ToFRSProperties)_snapshotDetails.FRSProperties.YTD).Expression, false);
            }
            if (((ToFRSProperties)_snapshotDetails.FRSProperties.MTD).Expression != null)
            {
                CalculateExpression("MTD", typeof(decimal), ((ToFRSProperties)_snapshotDetails.FRSProperties.MTD).Expression, false);
            }
        }

        /// <summary>
        /// Formulas are lowercased so that placeholders and conv_ names match in any case. Then
        /// system parameters and conv_month, conv_year and conv_period calls are expanded, in that
        /// order. Non-formulas become a quoted literal with any quotes doubled, so O'Neil becomes
        /// 'O''Neil'.
        /// </summary>
        private void CalculateExpression(string propertyName, Type propertyType, string expression, bool needCaculate)
        {
            if (needCaculate)
            {
                expression = expression.ToLower();
                expression = Convert_SysParameters(expression);
                expression = Convert_Month(expression);
                expression = Convert_Year(expression);
                expression = Convert_Period(expression);
            }
            else
            {
                expression = string.Format("'{0}'", expression.Replace("'", "''"));
            }

            string exColumnName = string.Format("{0}_Expression", propertyName);
            try
            {
                // An existing column is kept as it is, so a retry of DoNow on the same _sourceDT
                // does not try to add it twice.
                if (!_sourceDT.Columns.Contains(exColumnName))
                {
                    this._sourceDT.Columns.Add(exColumnName, propertyType, ProcessExpression(expression));
                }
            }
            catch (Exception ex)
            {
                // Removing a half-added column on failure lets a later attempt add it again.
                if (_sourceDT.Columns.Contains(exColumnName))
                {
                    _sourceDT.Columns.Remove(exColumnName);
                }
                throw new Exception(ex.Message, ex);
            }
        }

        private string Convert_SysParameters(string exp)
        {
            // Each placeholder is replaced by whatever ProcessSysparamFormula returns for it. No
            // placeholder is contained in another, so the order of the replacements does not
            // change the result.
            exp = exp.Replace("@cy", DataTableProvider.SystemParamDateProcess.ProcessSysparamFormula("@cy", ""));
            exp = exp.Replace("@cm", DataTableProvider.SystemParamDateProcess.ProcessSysparamFormula("@cm", ""));
            exp = exp.Replace("@cd", DataTableProvider.SystemParamDateProcess.ProcessSysparamFormula("@cd", ""));
            exp = exp.Replace("@cq", DataTableProvider.SystemParamDateProcess.ProcessSysparamFormula("@cq", ""));
            exp = exp.Replace("@cp", DataTableProvider.SystemParamDateProcess.ProcessSysparamFormula("@cp", ""));
            exp = exp.Replace("@cfy", DataTableProvider.SystemParamDateProcess.ProcessSysparamFormula("@cfy", ""));
            exp = exp.Replace("@cfp", DataTableProvider.SystemParamDateProcess.ProcessSysparamFormula("@cfp", ""));
            exp = exp.Replace("@offset", DataTableProvider.SystemParamDateProcess.ProcessSysparamFormula("@offset", ""));
            return exp;
        }

        private string Convert_Year(string year, string month, string offset)
        {
            // Builds a DataColumn expression that adds the carry from month + offset to the year,
            // with the fixed constant appended as given.
            return string.Format("{0}+({1}+{2}-1)/12 + {3}", year, month, offset, "(-0.4999999)");
        }

        private string Convert_Year(string exp)
        {
            // Matches conv_year(year,month,offset) only when its arguments contain no parentheses,
            // so nested calls or parenthesised arguments stay unexpanded. Each match's text is
            // replaced wherever it occurs in the expression.
            return Regex.Matches(exp, @"conv_year\((?<year>[^\(\)]{1,}?),(?<month>[^\(\)]{1,}?),(?<offset>[^\(\)]{1,}?)\)").Cast<Match>().Aggregate(
                exp,
                (current, m) => current.Replace(
                    m.Value,
                    Convert_Year(m.Groups["year"].ToString(), m.Groups["month"].ToString(), m.Groups["offset"].ToString())));
        }

        private string Convert_Month(string month, string offset)
        {
            // Repeats one subexpression three times. If month + offset minus twelve times the
            // converted carry is positive, that value is the month; otherwise 12 is added to it.
            return string.Format("IIF({0}+{1} -12*Convert((({0}+{1}-1)/12)-{2},'System.Int32')>0,{0}+{1} -12*Convert((({0}+{1}-1)/12)-{2},'System.Int32'),12+({0}+{1} -12*Convert((({0}+{1}-1)/12)-{2},'System.Int32')))", month, offset, "(-0.4999999)");
        }

        private string Convert_Month(string exp)
        {
            // Matches the same way as conv_year, but with two arguments. It runs before conv_year
            // in CalculateExpression, and expanded text contains parentheses that the later
            // patterns will not match.
            return Regex.Matches(exp, @"conv_month\((?<month>[^\(\)]{1,}?),(?<offset>[^\(\)]{1,}?)\)").Cast<Match>().Aggregate(
                exp,
                (current, m) => current.Replace(
                    m.Value,
                    Convert_Month(m.Groups["month"].ToString(), m.Groups["offset"].ToString())));
        }

        private string Convert_Period(string exp)
        {
            return Regex.Matches(exp, @"conv_period\((?<period>[^\(\)]{1,}?),(?<offset>[^\(\)]{1,}?)\)").Cast<Match>().Aggregate(
                exp,
                (current, m) => current.Replace(
                    m.Value,
                    Convert_Period(m.Groups["period"].ToString(), m.Groups["offset"].ToString())));
        }

        private string Convert_Period(string period, string offset)
        {
            // The period must be exactly six characters: four for the year, then two for the
            // month. Any other length throws.
            if (period.Length != 6)
            {
                throw new Exception("0X65022010");
            }
            string year = period.Substring(0, 4);
            // Parsing drops a leading zero, so a month part of "07" is written as 7. Non-digit
            // text makes int.Parse throw.
            string month = int.Parse(period.Substring(4, 2)).ToString();

            string retYear = string.Format("{0}+({1}+{2}-1)/12 + {3}", year, month, offset, "(-0.4999999)");
            string retMonth = string.Format("IIF({0}+{1} -12*Convert((({0}+{1}-1)/12)-{2},'System.Int32')>0,{0}+{1} -12*Convert((({0}+{1}-1)/12)-{2},'System.Int32'),12+({0}+{1} -12*Convert((({0}+{1}-1)/12)-{2},'System.Int32')))", month, offset, "(-0.4999999)");
            // The result is year * 100 + month as an integer, built from the same year and month
            // formulas that conv_year and conv_month produce.
            return string.Format("Convert({0},System.Int32)*100 + Convert({1},System.Int32)", retYear, retMonth);
        }

        private string ProcessExpression(string expression)
        {
            //"   如果不替换成'单引号，取出的DataTable.Columns.Expression 会变成 "单引号，这样会造成计算错误
            return expression.Replace("\"", "'");
        }

        private List<ExtAppGLDataForYear> GetExpressedDataFromMapping()
        {
            // The result holds one entry per distinct ledger key; each source row adds its amount
            // to the month slot of that entry.
            var resultList = new List<FI.FRPT.ExtAppGLDataForYear>();

            FI.FRPT.ExtAppGLDataForYear temp;
            MyNode tree = new MyNode();
            for (int i = 0; i < _sourceDT.Rows.Count; i++)
            {
                // Each value comes from the mapped field if one is set, otherwise from its
                // expression column.
                var ledgerID = ProcessData<int?>(_sourceDT.Rows[i], _snapshotDetails.FRSProperties.LedgerID.MappingField, _snapshotDetails.FRSProperties.LedgerID.Expression, "IsBudget");
                var year = ProcessData<int?>(_sourceDT.Rows[i], _snapshotDetails.FRSProperties.Year.MappingField, _snapshotDetails.FRSProperties.Year.Expression, "Year");
                var month = ProcessData<int?>(_sourceDT.Rows[i], _snapshotDetails.FRSProperties.Month.MappingField, _snapshotDetails.FRSProperties.Month.Expression, "Month");
                var department = ProcessData<string>(_sourceDT.Rows[i], _snapshotDetails.FRSProperties.Department.MappingField, _snapshotDetails.FRSProperties.Department.Expression, "Department");
                var location = ProcessData<string>(_sourceDT.Rows[i], _snapshotDetails.FRSProperties.Location.MappingField, _snapshotDetails.FRSProperties.Location.Expression, "Location");
                var account = ProcessData<string>(_sourceDT.Rows[i], _snapshotDetails.FRSProperties.Account.MappingField, _snapshotDetails.FRSProperties.Account.Expression, "Account");
                var subAccount = ProcessData<string>(_sourceDT.Rows[i], _snapshotDetails.FRSProperties.SubAccount.MappingField, _snapshotDetails.FRSProperties.SubAccount.Expression, "SubAccount");
                // When YTD.AutoCalc is set, the MTD value is sent and IsYTD is false; otherwise
                // the YTD value is sent and IsYTD is true.
                var isYTD = _snapshotDetails.FRSProperties.YTD.AutoCalc ? false : true;
                var amount = default(decimal?);
                amount = isYTD ? (ProcessData<decimal?>(_sourceDT.Rows[i], ((ToFRSProperties)_snapshotDetails.FRSProperties.YTD).MappingField, ((ToFRSProperties)_snapshotDetails.FRSProperties.YTD).Expression, "YTD")) : (ProcessData<decimal?>(_sourceDT.Rows[i], ((ToFRSProperties)_snapshotDetails.FRSProperties.MTD).MappingField, ((ToFRSProperties)_snapshotDetails.FRSProperties.MTD).Expression, "MTD"));
                // Rows missing any key value or the amount are skipped without error.
                if (ledgerID.HasValue && year.HasValue && month.HasValue && department != null && location != null && account != null && subAccount != null && amount.HasValue)
                {
                    int linkedYear = year.Value;
                    int linkedMonth = month.Value;
                    // The month may fall outside 1..12 after expression offsets, and linkage moves
                    // the excess into the year. For example, month 14 of year Y becomes month 2 of
                    // year Y+1.
                    YearMonthLinkage(ref linkedYear, ref linkedMonth);
                    year = linkedYear;
                    month = linkedMonth;
                    // Years outside 1900..2050 after linkage are dropped.
                    if (year >= 1900 && year <= 2050)
                    {
                        temp = new FI.FRPT.ExtAppGLDataForYear();
                        temp.Year = year.Value;
                        temp.Department = department;
                        temp.Location = location;
                        temp.Account = account;
                        temp.SubAccount = subAccount;
                        temp.LedgerID = ledgerID.Value;
                        temp.IsYTD = isYTD;
                        // tree.Do returns the record already in resultList for this key, or adds
                        // temp as a new one. Rows for different months therefore fill one shared
                        // record, and a later row for the same key and month overwrites the
                        // earlier amount.
                        temp = tree.Do(temp, resultList);
                        // After YearMonthLinkage the month is always between 1 and 12, so each
                        // accepted row lands in exactly one slot.
                        switch (month)
                        {
                            case 1:
                                temp.Amount1 = amount.Value;
                                break;
                            case 2:
                                temp.Amount2 = amount.Value;
                                break;
                            case 3:
                                temp.Amount3 = amount.Value;
                                break;
                            case 4:
                                temp.Amount4 = amount.Value;
                                break;
                            case 5:
                                temp.Amount5 = amount.Value;
                                break;
                            case 6:
                                temp.Amount6 = amount.Value;
                                break;
                            case 7:
                                temp.Amount7 = amount.Value;
                                break;
                            case 8:
                                temp.Amount8 = amount.Value;
                                break;
                            case 9:
                                temp.Amount9 = amount.Value;
                                break;
                            case 10:
                                temp.Amount10 = amount.Value;
                                break;
                            case 11:
                                temp.Amount11 = amount.Value;
                                break;
                            case 12:
                                temp.Amount12 = amount.Value;
                                break;
                        }
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// For month 0: m = 12 and y = (0 - 12) / 12 = -1, giving December of the previous year.
        /// For month -13: m = 12 - 13 + 12 = 11 and y = -25 / 12 = -2 under C# truncation, giving
        /// November two years back.
        /// </summary>
        private void YearMonthLinkage(ref int year, ref int month)
        {
            int m = month;
            // For months 1..12 this is 0, so the year and month stay unchanged.
            int y = (month - 1) / 12;
            if (month > 12)
            {
                m = month - (month - 1) / 12 * 12;
                y = (month - 1) / 12;
            }
            else if (month < 1)
            {
                m = 12 + month - 12 * (month / 12);
                y = (month - 12) / 12;
            }
            year = year + y;
            month = m;
        }
        #endregion
        /// <summary>
        /// Mail failures, including an empty or malformed receiver address, are caught and logged
        /// and do not stop the run.
        /// </summary>
        private void SendMail(bool isSucceed)
        {
            try
            {
                MailMessage mail = new MailMessage();
                mail.Subject = "Snapshot";
                mail.Body =  (isSucceed ? "Succeed" : "Failed");
                mail.IsBodyHtml = true;
                // The receiver is SuccedReceiver or FailReceiver, depending on the outcome.
                mail.To.Add(new MailAddress(isSucceed ? _snapshotDetails.SuccedReceiver : _snapshotDetails.FailReceiver));
                FICHostEnvironment.SendMail(mail);
            }
            catch (Exception exp)
            {
                FICHostEnvironment.WriteLog("Error", "FIC", "SnapShot - SendMail", exp.Message, exp.ToString());

            }
        }

        #region private helper sub method
        /// <summary>
        /// A mapping field takes precedence over an expression. When neither is set, null is passed
        /// to DataConversion.
        /// </summary>
        private T ProcessData<T>(DataRow dataRow, string fieldName, string expression, string propertyName)
        {
            object dataValue = null;
            if (fieldName != null)
            {
                dataValue = dataRow[fieldName];
            }
            else if (expression != null)
            {
                // The column name must match the one CalculateExpression created,
                // "<propertyName>_Expression".
                dataValue = dataRow[string.Format("{0}_Expression", propertyName)];
            }
            return InformationManager.DataConversion<T>(dataValue);
        }

        /// <summary>
        /// check whether bakup dataTable is exist and whether the bakup table has the same structure with source DataTable
        /// </summary>
        private void CheckBackupDataBase(SnapshotDetails snapshotDetails)
        {

            try
            {
                // A missing table is created first, so the schema comparison below always has a
                // table to read.
                if (!DataBaseOperator.CheckBackupDTIsExist(snapshotDetails.DestDTName, _FIExtDBConnStr))
                {
                    //Create Data table;
                    CreateBackupTable(snapshotDetails);
                }

                // When the schema has changed, the old table keeps its data and a new table with a
                // suffixed name is created. The new name is written into snapshotDetails, which is
                // the same object DoWork later saves and the copy step uses.
                if (CheckDTSchemaIsChanged(snapshotDetails))
                {
                    //Change DataBackDTName
                    //Rename a old tableName
                    snapshotDetails.DestDTName = GetNewDestDTName(snapshotDetails);

                    //Create a new Backup Table
                    CreateBackupTable(snapshotDetails);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        private void CreateBackupTable(SnapshotDetails snapshotDetails)
        {
            var dtSchema = InformationManager.GetTableSchema(snapshotDetails.SourceDT);
            if (dtSchema != null)
            {
                // Working on a clone keeps the backup-time column off the schema object returned
                // by GetTableSchema.
                DataTable dtSchemaClone = DeepClone(dtSchema);
                //增加备份时间字段
                dtSchemaClone.Columns.Add(AddColunmName, typeof(DateTime));
                DataBaseOperator.ExecuteSQLWithOtherConn(SQLMaker.CreateTableBuildSqlStr(dtSchemaClone, snapshotDetails.DestDTName), _FIExtDBConnStr);
            }
            else
            {
                // A missing source schema stops the run with this code.
                throw new Exception("0X65022011");
            }
        }

        /// <summary>
        /// The source schema plus the backup-time column must have the same column count as the
        /// destination table. Each source column must also find a destination column with the same
        /// name and a compatible type; otherwise the schema counts as changed.
        /// </summary>
        private bool CheckDTSchemaIsChanged(SnapshotDetails snapshotDetails)
        {
            var dtSchema = InformationManager.GetTableSchema(snapshotDetails.SourceDT);
            dtSchema.Columns.Add(AddColunmName, typeof(DateTime));
            // The destination schema is read with SQL built from the current DestDTName.
            var dtSchemas = DataBaseOperator.GetDTWithOhterConn(SQLMaker.GetSqlOfTableSchema(snapshotDetails.DestDTName), _FIExtDBConnStr);
            if (dtSchema.Columns.Count == dtSchemas.Columns.Count)
            {
                for (int i = 0; i < dtSchema.Columns.Count; i++)
                {
                    if (!CheckColumnIsInOldDataTable(dtSchemas, dtSchema.Columns[i]))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        private bool CheckColumnIsInOldDataTable(DataTable oldDT, DataColumn nowCol)
        {
            // Collects descriptions of same-named columns whose types are incompatible.
            string columnChangeLog = string.Empty;
            bool haveThisColumn = false;
            for (int i = 0; i < oldDT.Columns.Count; i++)
            {
                // Stops at the first destination column with the same name and a compatible type.
                if (!CheckColumnIsChanged(nowCol.ColumnName, nowCol.DataType, oldDT.Columns[i].ColumnName, oldDT.Columns[i].DataType, ref columnChangeLog))
                {
                    haveThisColumn = true;
                    break;
                }
            }
            // Only a same-named column with an incompatible type adds text here, so a missing name
            // alone is not logged.
            if (!string.IsNullOrEmpty(columnChangeLog))
            {
                FICHostEnvironment.WriteLog("Error", "FIC", "SnapShot", columnChangeLog, columnChangeLog);
            }
            return haveThisColumn;
        }

        /// <summary>
        /// Returns false when the columns count as the same: equal names, compared
        /// case-sensitively, and either equal types or one of the pairs float/double, Int16/Int32,
        /// UInt16/Int32 or UInt32/Int32 in either order.
        /// </summary>
        private bool CheckColumnIsChanged(string nowColumnName, Type nowType, string oldColumnName, Type oldType, ref string columnChangeLog)
        {
            if (nowColumnName == oldColumnName)
            {
                if (nowType == oldType)
                {
                    return false;
                }
                else if ((nowType == typeof(double) && oldType == typeof(float)) || (nowType == typeof(float) && oldType == typeof(double)))
                {
                    return false;
                }
                else if ((nowType == typeof(Int16) && oldType == typeof(Int32)) || (nowType == typeof(Int32) && oldType == typeof(Int16)))
                {
                    return false;
                }
                else if ((nowType == typeof(UInt16) && oldType == typeof(Int32)) || (nowType == typeof(Int32) && oldType == typeof(UInt16)))
                {
                    return false;
                }
                else if ((nowType == typeof(UInt32) && oldType == typeof(Int32)) || (nowType == typeof(Int32) && oldType == typeof(UInt32)))
                {
                    return false;
                }
                else
                {
                    columnChangeLog += string.Format("oldColumnName:{0}\toldType:{1}\t\tnewColumnName:{2}\tnewType:{3}\r\n", oldColumnName, oldType.FullName, nowColumnName, nowType.FullName);
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 获取新的数据快照存储表名:为了兼容数据快照中已存储的数据，这里判断有无备份表，如果存在备份表则在原备份表上加_0
        /// </summary>
        /// <param name="snapshotDetails"></param>
        /// <returns></returns>
        private string GetNewDestDTName(SnapshotDetails snapshotDetails)
        {
            // Tries suffixes _0, _1, and so on after the current name until a free one is found.
            // With T and T_0 existing, T_1 is chosen. Suffixes stack, so a later change on T_0
            // gives T_0_0.
            int i = 0;
            string backupDT;
            do
            {
                backupDT = string.Format("{0}_{1}", snapshotDetails.DestDTName, i++);
            } while (DataBaseOperator.CheckBackupDTIsExist(backupDT, _FIExtDBConnStr));
            return backupDT;
        }

        private T DeepClone<T>(T obj)
        {
            // Null gives the type's default, and a DataTable is duplicated with Copy. Any other
            // type round-trips through DataContractSerializer, so it must be serializable by it.
            if (obj == null) return default(T);
            object boxed = obj;
            DataTable table = boxed as DataTable;
            if (table != null)
            {
                return (T)(object)table.Copy();
            }
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (MemoryStream rStream = new MemoryStream())
            {
                serializer.WriteObject(rStream, obj);
                rStream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(rStream);
            }
        }
        #endregion

        #endregion private methods
    }

    /// <summary>
    /// A prefix tree keyed, in order, by LedgerID, Year, Department, Location, Account and
    /// SubAccount. Only the root is created from outside; the lower levels are built through the
    /// private constructor.
    /// </summary>
    class MyNode
    {
        #region private fields
        private enum NodeType
        {
            Top,
            LedgerID,
            Year,
            Department,
            Location,
            Account,
            SubAccount
        }

        private NodeType _nodeType;
        private List<MyNode> _children;
        /// <summary>
        /// The key value this node matched, compared against the record's field for this level.
        /// </summary>
        private object _nodeValue;
        /// <summary>
        /// Used only on SubAccount leaves, where it holds the record for the full key.
        /// </summary>
        private FI.FRPT.ExtAppGLDataForYear _record;
        #endregion

        #region internal properties
        public List<MyNode> Children
        {
            // Created on first access, so leaves that never get children have no list.
            get { return _children ?? (_children = new List<MyNode>()); }
        }
        #endregion

        #region ctors
        public MyNode()
        {
            _nodeType = NodeType.Top;
        }

        private MyNode(NodeType nodeType)
        {
            _nodeType = nodeType;
        }
        #endregion

        #region internal method
        /// <summary>
        /// Each level finds or creates the child whose value equals the record's next key field and
        /// then recurses into it. The SubAccount leaf returns the record stored for the full key.
        /// </summary>
        public FI.FRPT.ExtAppGLDataForYear Do(FI.FRPT.ExtAppGLDataForYear data, List<FI.FRPT.ExtAppGLDataForYear> myResult)
        {
            FI.FRPT.ExtAppGLDataForYear retValue = null;
            switch (_nodeType)
            {
                case NodeType.Top:
                    {
                        // int.Equals(object) compares against the boxed stored value, so equal
                        // ledger ids match the same node.
                        MyNode node = Children.Find(new Predicate<MyNode>(
                            (MyNode r) => { return data.LedgerID.Equals(r._nodeValue); }));
                        if (node == null)
                        {
                            node = new MyNode(NodeType.LedgerID) { _nodeValue = data.LedgerID };
                            Children.Add(node);
                        }
                        retValue = node.Do(data, myResult);
                        break;
                    }
                case NodeType.LedgerID:
                    {
                        MyNode node = Children.Find(new Predicate<MyNode>(
                            (MyNode r) => { return data.Year.Equals(r._nodeValue); }));
                        if (node == null)
                        {
                            node = new MyNode(NodeType.Year) { _nodeValue = data.Year };
                            Children.Add(node);
                        }
                        retValue = node.Do(data, myResult);
                        break;
                    }
                case NodeType.Year:
                    {
                        // String keys are compared case-sensitively. GetExpressedDataFromMapping
                        // filters out null keys, so Equals is never called on null.
                        MyNode node = Children.Find(new Predicate<MyNode>(
                            (MyNode r) => { return data.Department.Equals(r._nodeValue); }));
                        if (node == null)
                        {
                            node = new MyNode(NodeType.Department) { _nodeValue = data.Department };
                            Children.Add(node);
                        }
                        retValue = node.Do(data, myResult);
                        break;
                    }
                case NodeType.Department:
                    {
                        MyNode node = Children.Find(new Predicate<MyNode>(
                            (MyNode r) => { return data.Location.Equals(r._nodeValue); }));
                        if (node == null)
                        {
                            node = new MyNode(NodeType.Location) { _nodeValue = data.Location };
                            Children.Add(node);
                        }
                        retValue = node.Do(data, myResult);
                        break;
                    }
                case NodeType.Location:
                    {
                        MyNode node = Children.Find(new Predicate<MyNode>(
                            (MyNode r) => { return data.Account.Equals(r._nodeValue); }));
                        if (node == null)
                        {
                            node = new MyNode(NodeType.Account) { _nodeValue = data.Account };
                            Children.Add(node);
                        }
                        retValue = node.Do(data, myResult);
                        break;
                    }
                case NodeType.Account:
                    {
                        MyNode node = Children.Find(new Predicate<MyNode>(
                            (MyNode r) => { return data.SubAccount.Equals(r._nodeValue); }));
                        if (node == null)
                        {
                            node = new MyNode(NodeType.SubAccount) { _nodeValue = data.SubAccount };
                            Children.Add(node);
                            // The record joins the result list only when its full key is new. The
                            // leaf created here then stores this same object, so the list entry
                            // and the leaf's record are one instance.
                            myResult.Add(data);
                        }
                        retValue = node.Do(data, myResult);
                        break;
                    }
                case NodeType.SubAccount:
                    {
                        // The leaf keeps the first record that reaches it and returns that one.
                        if (_record == null) _record = data;
                        retValue = _record;
                        break;
                    }
            }
            return retValue;
        }
        #endregion
    }
}
