/*
 * Moves snapshot definitions, job schedules and job logs between the database and their business
 * objects. Public reads ask the shared DataBaseOperator for a DataTable and pass it to a private
 * reader, which turns rows into SnapshotDetails, SnapshotJobSchedule or JobLog objects through
 * DataConversion. Writes go the other way: a private builder flattens an object into positional
 * parameter arrays, and their order must match what the matching DataBaseOperator call expects.
 * Adding or modifying a schedule then rewrites that schedule's snapshot links through
 * ModifyScheduledSnapshot. FRS mapping settings are stored as one string per property, composed
 * and split around the "~,?" separator.
 */
using DocumentFormat.OpenXml;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders;
using Zenlanix.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.ChartCalc.Snapshot
{
    /// <summary>
    /// Holds no state besides its DataBaseOperator and caches nothing between calls, so each read
    /// goes back to the database.
    /// </summary>
    public class InformationManager
    {
        /// <summary>
        /// Data-access object created in the constructor and used by the instance read, write and
        /// delete methods; the schema methods create their own DataTableManager instead.
        /// </summary>
        readonly DataBaseOperator _DBOP;
        public InformationManager()
        {
            this._DBOP = new DataBaseOperator();
        }

        #region 数据工单和工单计划具体操作

        /// <summary>
        /// Brief list: only ID, Name, Enabled and JobID are filled for each snapshot, and every
        /// other property keeps its default value.
        /// </summary>
        public List<SnapshotDetails> GetAllSnapshotBriefInfo()
        {
            DataTable DT = this._DBOP.GetAllSnapshotInfo();
            return SnapshotListBriefInfoRead(DT);
        }

        /// <summary>
        /// Brief list: only ID, Name, Enabled and Notes are filled, so the frequency objects and
        /// the snapshot list stay unset.
        /// </summary>
        public List<SnapshotJobSchedule> GetAllJobScheduleBriefInfo()
        {
            DataTable DT = this._DBOP.GetAllJobScheduleInfo();
            return JobScheduleListBriefInfoRead(DT);
        }

        /// <summary>
        /// Returns null when no row comes back; when several rows come back, only the first one is
        /// read.
        /// </summary>
        public SnapshotDetails GetSnapshotDetailedInfo(string snapshotID)
        {
            DataTable DT = this._DBOP.GetSnapshotDetailedInfo(snapshotID);
            return SnapshotDetailsInfoRead(DT);
        }

        /// <summary>
        /// Same first-row-or-null rule as GetSnapshotDetailedInfo. The result's SnapshotList holds
        /// every snapshot rather than only this schedule's, so a caller must match JobID itself, as
        /// ModifyScheduledSnapshot does.
        /// </summary>
        public SnapshotJobSchedule GetJobScheduleDetailedInfo(string ScheduleID)
        {
            DataTable DT = this._DBOP.GetJobScheduleDetailedInfo(ScheduleID);
            return ScheduleDetailsInfoRead(DT);           
        }

        /// <summary>
        /// Throws FIException before writing anything when IsExistSameNameSnapshot, given the new
        /// name and this snapshot's ID, reports a clash. Otherwise it returns true whenever the
        /// update call returns without throwing, because the operator's own result is not checked.
        /// </summary>
        public bool ModifySnapshot(SnapshotDetails snapshotDetails)
        {
            if (_DBOP.IsExistSameNameSnapshot(snapshotDetails.Name, snapshotDetails.ID.ToString()))
            {
                throw new Zenlanix.FIException(1694638087u, string.Empty, (Exception)null);
            }
            List<object> paramList = new List<object>();
            List<object> FRSParamList = new List<object>();
            this.MakeSnapshotInfoUpdateParams(paramList, FRSParamList, snapshotDetails);
            _DBOP.ModifySnapshot(paramList.ToArray(), FRSParamList.ToArray(), snapshotDetails.ID);

            return true;
        }

        /// <summary>
        /// Runs the same update as ModifySnapshot but skips the same-name check, so it writes even
        /// where ModifySnapshot would have thrown.
        /// </summary>
        public bool ModifySnapshotForce(SnapshotDetails snapshotDetails)
        {
            List<object> paramList = new List<object>();
            List<object> FRSParamList = new List<object>();
            this.MakeSnapshotInfoUpdateParams(paramList, FRSParamList, snapshotDetails);
            _DBOP.ModifySnapshot(paramList.ToArray(), FRSParamList.ToArray(), snapshotDetails.ID);
            return true;
        }

        /// <summary>
        /// Runs the same-name check as ModifySnapshot, using the schedule-specific check and error
        /// code, before any write.
        /// </summary>
        public bool ModifyJobSchedule(SnapshotJobSchedule jobSchedule)
        {
            if (_DBOP.IsExistSameNameJobSchedule(jobSchedule.Name, jobSchedule.ID.ToString()))
            {
                throw new Zenlanix.FIException(1694638086u, string.Empty, (Exception)null);
            }
            object[] paramList = this.MakeScheduleInfoUpdateParams(jobSchedule);
            // Because of &&, the snapshot links are rewritten only when ModifySchedule returns
            // true. The method returns false if either step does, and a false from the first step
            // leaves the links untouched.
            return _DBOP.ModifySchedule(paramList, jobSchedule.ID) && ModifyScheduledSnapshot(jobSchedule.SnapshotList, jobSchedule.ID);
        }

        /// <summary>
        /// Records currentUserIID with the new snapshot after the same-name check. The FRS list is
        /// always filled, with DBNull values when SendToFRS is false, so AddSnapshot always
        /// receives a list of the same length.
        /// </summary>
        public bool AddSnapshot(SnapshotDetails snapshotDetails, string currentUserIID)
        {
            if (_DBOP.IsExistSameNameSnapshot(snapshotDetails.Name, snapshotDetails.ID))
            {
                throw new Zenlanix.FIException(1694638087u, string.Empty, (Exception)null);
            }
            List<object> paramList = new List<object>();
            List<object> FRSParamList = new List<object>();
            MakeSnapshotInfoAddParams(paramList, FRSParamList, snapshotDetails, currentUserIID);
            this._DBOP.AddSnapshot(paramList.ToArray(), FRSParamList.ToArray());
            return true;
        }

        /// <summary>
        /// Follows the same check and &amp;&amp; chain as ModifyJobSchedule, using the add
        /// parameter layout; jobSchedule.SnapshotList must not be null because
        /// ModifyScheduledSnapshot filters it.
        /// </summary>
        public bool AddJobSchedule(SnapshotJobSchedule jobSchedule)
        {
            if (_DBOP.IsExistSameNameJobSchedule(jobSchedule.Name, jobSchedule.ID.ToString()))
            {
                throw new Zenlanix.FIException(1694638086u, string.Empty, (Exception)null);
            }
            object[] paramList = this.MakeScheduleInfoAddParams(jobSchedule);
            return _DBOP.AddJobSchedule(paramList) && ModifyScheduledSnapshot(jobSchedule.SnapshotList, jobSchedule.ID);
        }

        /// <summary>
        /// Passes the operator's result straight through; DeleteSchedule below works the same way
        /// for schedules.
        /// </summary>
        public bool DeleteSnapshot(string snapshotID)
        {
            return this._DBOP.DeleteSnapshotInfo(snapshotID);
        }

        public bool DeleteSchedule(string scheduleID)
        {
            return this._DBOP.DeleteScheduleInfo(scheduleID);
        }

        /// <summary>
        /// Reads every log row and shifts each ActualTime into the time zone of the user with this
        /// IID. The user is looked up before any row is read, so userIID must resolve even when the
        /// table is empty.
        /// </summary>
        public List<JobLog> GetAllJobLog(string userIID)
        {
            DataTable DT = this._DBOP.GetJobLogList();
            return JobLogDetailsReadAll(DT, userIID);
        }

        /// <summary>
        /// Returns null when no row matches. Unlike GetAllJobLog, it leaves ActualTime exactly as
        /// stored, with no time-zone shift.
        /// </summary>
        public JobLog GetJobLogDetail(int jobLogID)
        {
            DataTable DT = this._DBOP.GetJobLogDetails(jobLogID);
            return JobLogDetailsReadOne(DT);
        }

        /// <summary>
        /// Reports true whenever DeleteJobLog returns without throwing.
        /// </summary>
        public bool DeleteJobLog(int jobLogID)
        {
            this._DBOP.DeleteJobLog(jobLogID);
            return true;
        }

        #endregion

        #region 数据工单和工单计划以外的扩展方法

        /// <summary>
        /// Keeps only the snapshots whose JobID equals scheduleID and turns each into a JobID/ID
        /// pair, then hands the whole set to the operator with the schedule ID. Example: JobIDs
        /// "A", "B", "A" with scheduleID "A" give two pairs. A list with no match passes an empty
        /// set, and a null list makes Where throw ArgumentNullException.
        /// </summary>
        public bool ModifyScheduledSnapshot(SnapshotDetails[] snapshotBriefInfoList, string scheduleID)
        {
            List<object[]> formsParams = (from temp in (from temp in snapshotBriefInfoList where temp.JobID == scheduleID select temp) select MakeAddScheduledParams(temp)).ToList();
            return this._DBOP.ModifyScheduledSnapshot(formsParams, scheduleID);
        }

        /// <summary>
        /// Converts the column layout from GetTableSchema. Any failure is rethrown as FIException,
        /// carrying the original message and the original exception as inner exception.
        /// </summary>
        public FIDataTable GetSourceDTSchema(string tableID)
        {
            try
            {
                return Models.OtherManager.DataTableToFIDataTable(GetTableSchema(tableID), false, false);
            }
            catch (Exception ex)
            {
                throw new Zenlanix.FIException(1694638097u, ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the structure straight from a new DataTableManager, without the exception
        /// wrapping used by GetSourceDTSchema.
        /// </summary>
        public DataTableStructure GetSourceDTStructure(string tableID)
        {
            return new Models.DataTableManager().GetDataTableStructure(tableID);
        }

        /// <summary>
        /// Uses the same false/false conversion flags as GetSourceDTSchema, but lets exceptions
        /// pass through unwrapped.
        /// </summary>
        public FIDataTable GetFRSDataSource()
        {
            return Models.OtherManager.DataTableToFIDataTable(_DBOP.GetFRSDataSource(), false, false);
        }

        #endregion

        #region 职能方法

        /// <summary>
        /// Builds one object per row in table order; an empty table gives an empty list, never
        /// null.
        /// </summary>
        private List<SnapshotDetails> SnapshotListBriefInfoRead(DataTable DT)
        {
            List<SnapshotDetails> snapshotList = new List<SnapshotDetails>();
            for (int i = 0; i < DT.Rows.Count; i++)
            {
                SnapshotDetails aSnapshot = new SnapshotDetails
                {
                    ID = DataConversion<string>(DT.Rows[i]["ID"]),
                    Name = DataConversion<string>(DT.Rows[i]["Name"]),
                    Enabled = DataConversion<bool>(DT.Rows[i]["Enabled"]),
                    JobID = DataConversion<string>(DT.Rows[i]["JobID"]),
                };
                snapshotList.Add(aSnapshot);
            }
            return snapshotList;
        }

        /// <summary>
        /// Builds one schedule per row in table order; an empty table gives an empty list.
        /// </summary>
        private List<SnapshotJobSchedule> JobScheduleListBriefInfoRead(DataTable DT)
        {
            List<SnapshotJobSchedule> scheduleList = new List<SnapshotJobSchedule>();
            for (int i = 0; i < DT.Rows.Count; i++)
            {
                SnapshotJobSchedule schedule = new SnapshotJobSchedule
                {
                    ID = DataConversion<string>(DT.Rows[i]["ID"]),
                    Name = DataConversion<string>(DT.Rows[i]["Name"]),
                    Enabled =DataConversion<bool>(DT.Rows[i]["Enabled"]),
                    Notes = DataConversion<string>(DT.Rows[i]["Notes"]),
                };
                scheduleList.Add(schedule);
            }
            return scheduleList;

        }

        /// <summary>
        /// The i &lt; 1 bound limits reading to the first row, and snapshotInfo stays null for an
        /// empty table. Some properties come from columns with different names: DestDTName from
        /// DestTBName, FailReceiver from FailedReceiver, and SubAccount from SubAcct.
        /// </summary>
        private SnapshotDetails SnapshotDetailsInfoRead(DataTable DT)
        {
            SnapshotDetails snapshotInfo = null;
            for (int i = 0; i < DT.Rows.Count && i < 1; i++)
            {
                snapshotInfo = new SnapshotDetails
                {
                    ID = DataConversion<string>(DT.Rows[i]["ID"]),
                    Name = DataConversion<string>(DT.Rows[i]["Name"]),
                    JobID = DataConversion<string>(DT.Rows[i]["JobID"]),
                    Enabled = DataConversion<bool>(DT.Rows[i]["Enabled"]),
                    Notes = DataConversion<string>(DT.Rows[i]["Notes"]),
                    SourceDT = DataConversion<string>(DT.Rows[i]["SourceDT"]),
                    DestDTName = DataConversion<string>(DT.Rows[i]["DestTBName"]),
                    RetryCount = DataConversion<int>(DT.Rows[i]["RetryCount"]),
                    MailWhenFailed = DataConversion<bool>(DT.Rows[i]["MailWhenFailed"]),
                    FailReceiver = DataConversion<string>(DT.Rows[i]["FailedReceiver"]),
                    MailWhenSucced = DataConversion<bool>(DT.Rows[i]["MailWhenSucced"]),
                    SuccedReceiver = DataConversion<string>(DT.Rows[i]["SuccedReceiver"]),
                    MaxAge = DataConversion<int>(DT.Rows[i]["MaxAge"]),
                    AgeUnit = DataConversion<EnumAgeUnit>(DT.Rows[i]["AgeUnit"]),
                    ExecuteCount = DataConversion<int>(DT.Rows[i]["ExecuteCount"]),
                    SendToFRS = DataConversion<bool>(DT.Rows[i]["SendToFRS"]),
                };
                // FRS columns are read only when SendToFRS is true; otherwise FRSProperties is
                // left as the new object has it. Each column holds "field~,?expression", and YTD
                // and MTD also take their AutoCalc flags from separate columns.
                if (snapshotInfo.SendToFRS)
                {
                    SnapshotToFRS frsInfo = new SnapshotToFRS
                    {
                        LedgerID = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["LedgerID"])),
                        Year = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["Year"])),
                        Month = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["Month"])),
                        Department = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["Department"])),
                        Location = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["Location"])),
                        Account = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["Account"])),
                        SubAccount = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["SubAcct"])),
                        OriDepartment = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["OriDepartment"])),
                        OriLocation = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["OriLocation"])),
                        OriAccount = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["OriAccount"])),
                        OriSubAccount = FRSPropertyDecomposition(DataConversion<string>(DT.Rows[i]["OriSubAcct"])),
                        YTD= FRSPropertyDecomposition1(DataConversion<string>(DT.Rows[i]["YTD"]),DataConversion<bool>(DT.Rows[i]["AutoCalcYTD"])),
                        MTD = FRSPropertyDecomposition1(DataConversion<string>(DT.Rows[i]["MTD"]), DataConversion<bool>(DT.Rows[i]["AutoCalcMTD"]))
                    };
                    snapshotInfo.FRSProperties = frsInfo;
                }
            }
            return snapshotInfo;
        }

        /// <summary>
        /// Reads only the first row and returns null for an empty table. It calls
        /// GetAllSnapshotBriefInfo, so a detail read costs a second query.
        /// </summary>
        private SnapshotJobSchedule ScheduleDetailsInfoRead(DataTable DT)
        {
            SnapshotJobSchedule jobScheduleInfo = null;
            for (int i = 0; i < DT.Rows.Count && i < 1; i++)
            {
                jobScheduleInfo = new SnapshotJobSchedule
                {
                    ID = DataConversion<string>(DT.Rows[i]["ID"]),
                    Name = DataConversion<string>(DT.Rows[i]["Name"]),
                    Enabled = DataConversion<bool>(DT.Rows[i]["Enabled"]),
                    Notes = DataConversion<string>(DT.Rows[i]["Notes"]),
                    Offset = DataConversion<int>(DT.Rows[i]["Offset"]),                    
                    SnapshotList = this.GetAllSnapshotBriefInfo().ToArray(),
                    OccursType = DataConversion<EnumOccursType>(DT.Rows[i]["OccursType"]),
                };
                // Time columns holding DBNull become null, because DataConversion returns
                // default(DateTime?).
                DailyFrequencyProperties dfrqInfo = new DailyFrequencyProperties
                {
                    FrequencyType = DataConversion<EnumDailyFrequencyType>(DT.Rows[i]["DailyOccursType"]),
                    StartTime = DataConversion<DateTime?>(DT.Rows[i]["DFrq_StartTime"]),
                    EndTime = DataConversion<DateTime?>(DT.Rows[i]["DFrq_EndTime"]),
                    OnceOccursTime = DataConversion<DateTime?>(DT.Rows[i]["DFrq_OccursTime"]),
                    OccursNum = DataConversion<int>(DT.Rows[i]["DFrq_OccursNum"]),
                    OccursNumUnit = DataConversion<EnumOccursNumUnit>(DT.Rows[i]["DFrq_OccursNumUnit"]),
                };
                jobScheduleInfo.DailyFrequency = dfrqInfo;
                // WFrq_0 maps to Sunday, and WFrq_1 through WFrq_6 map to Monday through Saturday.
                WeeklyFrequencyProperties wfrqInfo = new WeeklyFrequencyProperties
                {
                    OccursOnMonday = DataConversion<bool>(DT.Rows[i]["WFrq_1"]),
                    OccursOnTuesday = DataConversion<bool>(DT.Rows[i]["WFrq_2"]),
                    OccursOnWednesday = DataConversion<bool>(DT.Rows[i]["WFrq_3"]),
                    OccursOnThursday = DataConversion<bool>(DT.Rows[i]["WFrq_4"]),
                    OccursOnFriday = DataConversion<bool>(DT.Rows[i]["WFrq_5"]),
                    OccursOnSaturday = DataConversion<bool>(DT.Rows[i]["WFrq_6"]),
                    OccursOnSunday = DataConversion<bool>(DT.Rows[i]["WFrq_0"]),
                };
                jobScheduleInfo.WeeklyFrequency = wfrqInfo;
                MonthlyFrequencyProperties mfrqInfo = new MonthlyFrequencyProperties
                {
                    SubOccursType = DataConversion<EnumMonthlyOccursType>(DT.Rows[i]["MonthlyOccursType"]),
                    DayNum = DataConversion<int>(DT.Rows[i]["MonthlyOccursDayNum"]),
                };
                jobScheduleInfo.MonthlyFrequency = mfrqInfo;
                // Overwrites the Offset set in the initializer with the value read from the OffSet
                // column.
                jobScheduleInfo.Offset = DataConversion<int>(DT.Rows[i]["OffSet"]);
            }
            return jobScheduleInfo;
        }

        /// <summary>
        /// Fills two lists that ModifySnapshot sends by position. The first gets 15 snapshot values
        /// in this fixed order, without the ID, which is passed separately. The second gets 11 FRS
        /// values only when SendToFRS is true and stays empty otherwise, so FRSProperties must be
        /// non-null whenever SendToFRS is true.
        /// </summary>
        private void MakeSnapshotInfoUpdateParams( List<object> paramList, List<object> FRSParamList, SnapshotDetails details)
        {
            paramList.Add(details.Name);
            paramList.Add(details.Enabled);
            paramList.Add(details.Notes);
            paramList.Add(details.SourceDT);
            paramList.Add(details.DestDC);
            paramList.Add(details.DestDTName);
            paramList.Add(details.RetryCount);
            paramList.Add(details.MailWhenFailed);
            paramList.Add(details.FailReceiver);
            paramList.Add(details.MailWhenSucced);
            paramList.Add(details.SuccedReceiver);
            paramList.Add(details.MaxAge);
            paramList.Add(details.AgeUnit);
            paramList.Add(details.ExecuteCount);
            paramList.Add(details.SendToFRS);

            if (details.SendToFRS)
            {
                // The nine mappings are composed into "field~,?expression" strings, and the YTD
                // and MTD AutoCalc flags follow as the last two values.
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.LedgerID));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Year));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Month));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Department));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Location));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Account));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.SubAccount));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.YTD));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.MTD));
                FRSParamList.Add(details.FRSProperties.YTD.AutoCalc);
                FRSParamList.Add(details.FRSProperties.MTD.AutoCalc);
            }
        }

        /// <summary>
        /// Replaces any null frequency object on the caller's schedule with a new one, so the
        /// object passed in is changed, and then returns 20 values in a fixed order.
        /// </summary>
        private object[] MakeScheduleInfoUpdateParams(SnapshotJobSchedule details)
        {
            if (details.DailyFrequency == null)
            {
                details.DailyFrequency = new DailyFrequencyProperties();
            }
            if (details.WeeklyFrequency == null)
            {
                details.WeeklyFrequency = new WeeklyFrequencyProperties();
            }
            if (details.MonthlyFrequency == null)
            {
                details.MonthlyFrequency = new MonthlyFrequencyProperties();
            }

            // Enabled is sent here as 1 or 0, while the add layout sends the bool. Offset comes
            // fourth, and DayNum comes before SubOccursType, which is the reverse of
            // MakeScheduleInfoAddParams.
            List<object> paramList = new List<object>
            {
                details.Name,
                details.Enabled ? 1 : 0,
                details.Notes,
                details.Offset,
                details.OccursType,
                details.DailyFrequency.FrequencyType,
                details.DailyFrequency.StartTime,
                details.DailyFrequency.EndTime,
                details.DailyFrequency.OnceOccursTime,
                details.DailyFrequency.OccursNum,
                details.DailyFrequency.OccursNumUnit,
                details.WeeklyFrequency.OccursOnMonday,
                details.WeeklyFrequency.OccursOnTuesday,
                details.WeeklyFrequency.OccursOnWednesday,
                details.WeeklyFrequency.OccursOnThursday,
                details.WeeklyFrequency.OccursOnFriday,
                details.WeeklyFrequency.OccursOnSaturday,
                details.WeeklyFrequency.OccursOnSunday,
                details.MonthlyFrequency.DayNum,
                details.MonthlyFrequency.SubOccursType,
            };
            return paramList.ToArray();
        }

        /// <summary>
        /// Builds 19 snapshot values for AddSnapshot, starting with the ID and ending with
        /// currentUserIID and two literal 1s. The FRS list always gets 12 entries: the ID followed
        /// by 11 values.
        /// </summary>
        private void MakeSnapshotInfoAddParams(List<object> paramList, List<object> FRSParamList, SnapshotDetails details, string currentUserIID)
        {
            paramList.Add(details.ID);
            paramList.Add(details.Name);
            paramList.Add(details.SourceDT);
            paramList.Add(details.DestDC);
            paramList.Add(details.DestDTName);
            paramList.Add(details.RetryCount);
            paramList.Add(details.MailWhenFailed);
            paramList.Add(details.FailReceiver);
            paramList.Add(details.MailWhenSucced);     
            paramList.Add(details.SuccedReceiver);
            paramList.Add(details.MaxAge);
            paramList.Add(details.AgeUnit);
            paramList.Add(details.SendToFRS);
            paramList.Add(details.Enabled);
            paramList.Add(details.Notes);
            paramList.Add(details.ExecuteCount);
            paramList.Add(currentUserIID);
            paramList.Add(1);
            paramList.Add(1);
            // With SendToFRS true, FRSProperties must be non-null; the 11 values use the same
            // order as the update layout.
            if (details.SendToFRS)
            {
                FRSParamList.Add(details.ID);
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.LedgerID));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Year));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Month));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Department));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Location));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.Account));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.SubAccount));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.YTD));
                FRSParamList.Add(FRSPropertyCompose(details.FRSProperties.MTD));
                FRSParamList.Add(details.FRSProperties.YTD.AutoCalc);
                FRSParamList.Add(details.FRSProperties.MTD.AutoCalc);
            }
            else
            {
                // With SendToFRS false, the ID is followed by 11 DBNull values, keeping the list
                // the same length as the other branch.
                FRSParamList.Add(details.ID);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
                FRSParamList.Add(DBNull.Value);
            }
        }

        /// <summary>
        /// Replaces null frequency objects on the caller's schedule, like the update builder. It
        /// returns 22 values: the ID first, SubOccursType before DayNum, then a DBNull, then Offset
        /// last.
        /// </summary>
        private object[] MakeScheduleInfoAddParams(SnapshotJobSchedule details)
        {
            if (details.DailyFrequency == null)
            {
                details.DailyFrequency = new DailyFrequencyProperties();
            }
            if (details.WeeklyFrequency == null)
            {
                details.WeeklyFrequency = new WeeklyFrequencyProperties();
            }
            if (details.MonthlyFrequency == null)
            {
                details.MonthlyFrequency = new MonthlyFrequencyProperties();
            }

            List<object> paramList = new List<object>
            {
                details.ID,
                details.Name,
                details.Enabled,
                details.Notes,
                details.OccursType,
                details.DailyFrequency.FrequencyType,
                details.DailyFrequency.StartTime,
                details.DailyFrequency.EndTime,
                details.DailyFrequency.OnceOccursTime,
                details.DailyFrequency.OccursNum,
                details.DailyFrequency.OccursNumUnit,
                details.WeeklyFrequency.OccursOnMonday,
                details.WeeklyFrequency.OccursOnTuesday,
                details.WeeklyFrequency.OccursOnWednesday,
                details.WeeklyFrequency.OccursOnThursday,
                details.WeeklyFrequency.OccursOnFriday,
                details.WeeklyFrequency.OccursOnSaturday,
                details.WeeklyFrequency.OccursOnSunday,
                details.MonthlyFrequency.SubOccursType,
                details.MonthlyFrequency.DayNum,
                DBNull.Value,
                details.Offset,
            };
            return paramList.ToArray();
        }

        private List<JobLog> JobLogDetailsReadAll(DataTable DT, string userIID)
        {
            var jobLogInfoList = new List<JobLog>();

            // Resolves the time zone once for all rows. The user returned by GetUserByIID must not
            // be null, because its UserTimeZone is read directly.
            string userTimeZoneId = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(userIID).UserTimeZone);

            foreach (DataRow row in DT.Rows)
            {
                JobLog jobLog = new JobLog
                {
                    ID = DataConversion<int>(row["ID"]),
                    SnapshotID = DataConversion<string>(row["SnapshotID"]),
                    SnapshotName = DataConversion<string>(row["SnapshotName"]),
                    JobID = DataConversion<string>(row["JobID"]),
                    JobName = DataConversion<string>(row["JobName"]),
                    JobTime = DataConversion<DateTime?>(row["JobTime"]),
                    ActualTime = DataConversion<DateTime?>(row["ActualTime"]),
                    IsAutoExecute = DataConversion<int>(row["IsAutoExecute"]),
                    Succed = DataConversion<int>(row["Succed"]),
                    ErrorMsg = DataConversion<string>(row["ErrorMsg"]),
                };
                
                // Only a non-null ActualTime is converted. JobTime keeps its stored value, and
                // rows without an ActualTime keep null.
                if(jobLog.ActualTime.HasValue)
                {
                    DateTime userLocaltime = FICUtility.GetUserDisplayDateTime(userTimeZoneId, jobLog.ActualTime.Value, false);
                    jobLog.ActualTime = userLocaltime;
                }
                jobLogInfoList.Add(jobLog);
            }
            return jobLogInfoList;

        }

        /// <summary>
        /// Reads the first row only; when the table has no rows the method returns null.
        /// </summary>
        private JobLog JobLogDetailsReadOne(DataTable DT)
        {
            JobLog jobLog = null;
            if (DT.Rows.Count > 0)
            {
                jobLog = new JobLog
                {
                    ID = DataConversion<int>(DT.Rows[0]["ID"]),
                    SnapshotID = DataConversion<string>(DT.Rows[0]["SnapshotID"]),
                    SnapshotName = DataConversion<string>(DT.Rows[0]["SnapshotName"]),
                    JobID = DataConversion<string>(DT.Rows[0]["JobID"]),
                    JobName = DataConversion<string>(DT.Rows[0]["JobName"]),
                    JobTime = DataConversion<DateTime?>(DT.Rows[0]["JobTime"]),
                    ActualTime = DataConversion<DateTime?>(DT.Rows[0]["ActualTime"]),
                    IsAutoExecute = DataConversion<int>(DT.Rows[0]["IsAutoExecute"]),
                    Succed = DataConversion<int>(DT.Rows[0]["Succed"]),
                    ErrorMsg = DataConversion<string>(DT.Rows[0]["ErrorMsg"]),
                };
            }
            return jobLog;
        }

        /// <summary>
        /// The pair is ordered JobID first, then the snapshot ID.
        /// </summary>
        private object[] MakeAddScheduledParams(SnapshotDetails details)
        {
            List<object> paramList = new List<object> { details.JobID, details.ID };
            return paramList.ToArray();
        }
            
        /// <summary>
        /// Splits a stored "field~,?expression" string. A null or empty input gives both parts
        /// null, and any other input always yields a part zero, while part one may be absent.
        /// </summary>
        private ToFRSProperties FRSPropertyDecomposition(string args)
        {
            ToFRSProperties toFrsProperty = new ToFRSProperties();
            if (String.IsNullOrEmpty(args))
            {
                //实际工作状况接下来的业务基于此时为默认值
                toFrsProperty.Expression = null;
                toFrsProperty.MappingField = null;
            }
            else
            {
                // jjsn~,?jiji 
                string[] str = args.Split(new string[] { "~,?" }, StringSplitOptions.None);
                try
                {
                    // An empty part becomes null, so "~,?x" gives a null MappingField and "x" as
                    // the Expression.
                    toFrsProperty.MappingField =  str[0] == "" ? null : str[0];
                }
                catch
                {
                    toFrsProperty.MappingField = null;
                }
                try
                {
                    toFrsProperty.Expression = str[1] == "" ? null : str[1];
                }
                catch
                {
                    toFrsProperty.Expression = null;
                }
            }
            return toFrsProperty;
        }
        /// <summary>
        /// Splits the same way as FRSPropertyDecomposition and adds AutoCalc from args2, but only
        /// when args1 is non-empty. An empty args1 leaves AutoCalc as the new object has it, even
        /// if the flag column is true.
        /// </summary>
        private SToFRSProperties FRSPropertyDecomposition1(string args1,bool args2)
        {
            SToFRSProperties sToFrsProperty = new SToFRSProperties();
            if (String.IsNullOrEmpty(args1))
            {
                //实际工作状况接下来的业务基于此时为默认值
                sToFrsProperty.Expression = null;
                sToFrsProperty.MappingField = null;
            }
            else
            {
                // jjsn~,?jiji 
                string[] str = args1.Split(new string[] { "~,?" }, StringSplitOptions.None);
                try
                {
                    sToFrsProperty.MappingField = str[0] == "" ? null : str[0];
                }
                catch
                {
                    sToFrsProperty.MappingField = null;
                }
                try
                {
                    sToFrsProperty.Expression = str[1] == "" ? null : str[1];
                }
                catch
                {
                    sToFrsProperty.Expression = null;
                }
                sToFrsProperty.AutoCalc = args2;
            }
            return sToFrsProperty;
        }

        /// <summary>
        /// Inverse of the decomposition: null parts become empty strings. For example, field "Amt"
        /// with a null expression gives "Amt~,?", and both null gives "~,?", which splits back into
        /// two nulls.
        /// </summary>
        private string FRSPropertyCompose(ToFRSProperties args)
        {
            return string.Format("{0}~,?{1}", (args.MappingField == null ? "" : args.MappingField), (args.Expression == null ? "" : args.Expression));
        }

        /// <summary>
        /// Converts a raw cell to T. A null or DBNull cell becomes default(T), so it reads as
        /// false, 0 or null depending on T. Only the bool, string and decimal cases get special
        /// handling; every other T relies on the final cast.
        /// </summary>
        public static T DataConversion<T>(Object DBData)
        {
            if (DBData == null)
            {
                return default(T);
            }
            if (DBData is DBNull)
            {
                return default(T);
            }
            // An int cell for a bool target is true only for 1; 0, 2 and -1 all give false.
            if (DBData is int && typeof(T) == typeof(Boolean))
            {
                DBData = (int)DBData == 1 ? true : false;
            }
            else if (typeof(T) == typeof(string))
            {
                // Any cell type becomes text, so 42 gives "42". An empty result becomes null, so
                // an empty string and DBNull read the same.
                DBData = DBData.ToString();
                if (DBData.ToString() == "")
                {
                    DBData = null;
                }
            }
            else if (typeof(T) == typeof(decimal))
            {
                // Parses the value's text form, so a double cell 1.5 becomes "1.5" and then 1.5m;
                // text that does not parse throws FormatException.
                DBData = decimal.Parse(DBData.ToString());
            }
            else if (typeof(T) == typeof(decimal?))
            {
                DBData = (decimal?)decimal.Parse(DBData.ToString());
            }
            // The cast unboxes, so it works only when DBData is a boxed T, the non-nullable form
            // of a nullable T, or a boxed integer matching an enum T's underlying type. Anything
            // else, such as a boxed long for T = int, throws InvalidCastException.
            return (T)DBData;
        }

        // 默认取得所有字段
        public static DataTable GetTableSchema(string tableID)
        {
            // Builds the provider for the table's structure under the admin IID. GetAdminIID must
            // return GUID text, or the Guid constructor throws FormatException.
            Models.DataTableManager manager = new Models.DataTableManager();
            DataTableStructure structure =
               manager.GetDataTableStructure(tableID);
            DataProviders.DataTableProvider.FDataTableProvider provider =
                DataProviders.DataTableProvider.FDataTableProvider.Create(structure, new Guid(Models.UserManager.GetAdminIID()));
            return provider.GetNullDataTable();//数据源必须要存在;
        }

        private bool CheckBackupDTExist(string DTName, Guid DCIID)
        {
            return DataBaseOperator.CheckBackupDTIsExist(DTName, DCIID);
        }

        #endregion
    }
}
