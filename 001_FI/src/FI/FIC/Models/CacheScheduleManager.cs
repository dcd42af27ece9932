/*
 * Stores cache refresh schedules in CacheSchedule, their cache lists in CacheScheduleItem and
 * their runs in CacheScheduleLog. Reads turn null columns into defaults. Writes go through Save,
 * which binds the columns of COLUMNS by position and rewrites the cache list in the same
 * transaction. CheckName runs before each add or modify, so that no two schedules share a name.
 * HasRun compares JobTime exactly, so a run logged through WriteLog only counts if it is given the
 * same minute-truncated time that CacheScheduleSelector checks.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// The schedules that refresh data table caches: when a schedule is due (see
    /// CacheScheduleSelector) every cache in its DataTableCacheList is queued for import. A run is
    /// logged with its job time, so each due minute runs once.
    /// </summary>
    public class CacheScheduleManager : ManagerBase
    {
        /// <summary>
        /// Order matters here. The insert in AddCacheSchedule binds these columns to {0}..{20}, and
        /// Save passes its arguments in the same order. Adding or moving a column therefore means
        /// changing COLUMNS, the update text in ModifyCacheSchedule and the argument list in Save
        /// together.
        /// </summary>
        private const string COLUMNS = "IID,Name,Enabled,Notes,Offset,OccursType,DailyOccursType,DFrq_StartTime,DFrq_EndTime,DFrq_OccursTime,DFrq_OccursNum,DFrq_OccursNumUnit,WFrq_1,WFrq_2,WFrq_3,WFrq_4,WFrq_5,WFrq_6,WFrq_0,MonthlyOccursType,MonthlyOccursDayNum";

        /// <summary>
        /// The caches that a schedule can refresh.
        /// </summary>
        public List<DataTableCacheSchedule> GetAllCacheBriefInfo()
        {
            return new DataTableCacheManager().GetDataTableCacheScheduleListBriefInfo(false);
        }

        /// <summary>
        /// Lists schedules for display. Only the four brief columns are read, sorted by Name, so
        /// each result's frequency groups and cache list stay unset. Null text becomes an empty
        /// string and a null Enabled becomes false.
        /// </summary>
        public List<CacheSchedule> GetAllCacheScheduleBriefInfo()
        {
            DataTable tb = FICDbAccess.GetDataTableBySQL("select IID,Name,Enabled,Notes from CacheSchedule order by Name");
            return tb.Rows.Cast<DataRow>().Select(r => new CacheSchedule
            {
                IID = FIDbAccess.GetFieldString(r["IID"], string.Empty),
                Name = FIDbAccess.GetFieldString(r["Name"], string.Empty),
                Enabled = ToBool(r["Enabled"]),
                Notes = FIDbAccess.GetFieldString(r["Notes"], string.Empty),
            }).ToList();
        }

        /// <summary>
        /// The schedule with its frequencies and the IIDs of its caches; null when unknown.
        /// </summary>
        public CacheSchedule GetCacheScheduleInfo(string iid)
        {
            DataTable tb = FICDbAccess.GetDataTableBySQL("select " + COLUMNS + " from CacheSchedule where IID={0}", iid);
            if (tb.Rows.Count == 0)
            {
                return null;
            }
            DataRow r = tb.Rows[0];
            // Null integer columns become 0, so an unset OccursType or frequency type reads as the
            // enum member with value 0. Null times stay null, which GetRunTimes treats as no run
            // time.
            CacheSchedule c = new CacheSchedule
            {
                IID = FIDbAccess.GetFieldString(r["IID"], string.Empty),
                Name = FIDbAccess.GetFieldString(r["Name"], string.Empty),
                Enabled = ToBool(r["Enabled"]),
                Notes = FIDbAccess.GetFieldString(r["Notes"], string.Empty),
                Offset = FIDbAccess.GetFieldInt(r["Offset"], 0),
                OccursType = (EnumOccursType)FIDbAccess.GetFieldInt(r["OccursType"], 0),
                DailyFrequency = new DailyFrequencyProperties
                {
                    FrequencyType = (EnumDailyFrequencyType)FIDbAccess.GetFieldInt(r["DailyOccursType"], 0),
                    StartTime = FIDbAccess.GetNullableDateTime(r["DFrq_StartTime"]),
                    EndTime = FIDbAccess.GetNullableDateTime(r["DFrq_EndTime"]),
                    OnceOccursTime = FIDbAccess.GetNullableDateTime(r["DFrq_OccursTime"]),
                    OccursNum = FIDbAccess.GetFieldInt(r["DFrq_OccursNum"], 0),
                    OccursNumUnit = (EnumOccursNumUnit)FIDbAccess.GetFieldInt(r["DFrq_OccursNumUnit"], 0),
                },
                WeeklyFrequency = new WeeklyFrequencyProperties
                {
                    OccursOnMonday = ToBool(r["WFrq_1"]),
                    OccursOnTuesday = ToBool(r["WFrq_2"]),
                    OccursOnWednesday = ToBool(r["WFrq_3"]),
                    OccursOnThursday = ToBool(r["WFrq_4"]),
                    OccursOnFriday = ToBool(r["WFrq_5"]),
                    OccursOnSaturday = ToBool(r["WFrq_6"]),
                    OccursOnSunday = ToBool(r["WFrq_0"]),
                },
                MonthlyFrequency = new MonthlyFrequencyProperties
                {
                    SubOccursType = (EnumMonthlyOccursType)FIDbAccess.GetFieldInt(r["MonthlyOccursType"], 0),
                    DayNum = FIDbAccess.GetFieldInt(r["MonthlyOccursDayNum"], 0),
                },
            };
            DataTable items = FICDbAccess.GetDataTableBySQL("select CacheIID from CacheScheduleItem where ScheduleIID={0}", iid);
            c.DataTableCacheList = items.Rows.Cast<DataRow>().Select(i => FIDbAccess.GetFieldString(i[0], string.Empty)).ToArray();
            return c;
        }

        /// <summary>
        /// Returns true or throws. A missing IID is filled in first, so CheckName's IID&lt;&gt;{1}
        /// test and the insert both use the final key. A duplicate name throws before anything is
        /// written.
        /// </summary>
        public bool AddCacheSchedule(CacheSchedule c)
        {
            if (string.IsNullOrEmpty(c.IID))
            {
                c.IID = Guid.NewGuid().ToString();
            }
            CheckName(c);
            Save(c, "insert into CacheSchedule(" + COLUMNS + ") values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20})");
            return true;
        }

        /// <summary>
        /// The row is matched by c.IID, and unlike AddCacheSchedule no IID is generated here.
        /// CheckName excludes this IID, so a schedule may keep its own name.
        /// </summary>
        public bool ModifyCacheSchedule(CacheSchedule c)
        {
            CheckName(c);
            Save(c, "update CacheSchedule set Name={1},Enabled={2},Notes={3},Offset={4},OccursType={5},DailyOccursType={6},DFrq_StartTime={7},DFrq_EndTime={8},DFrq_OccursTime={9},DFrq_OccursNum={10},DFrq_OccursNumUnit={11},WFrq_1={12},WFrq_2={13},WFrq_3={14},WFrq_4={15},WFrq_5={16},WFrq_6={17},WFrq_0={18},MonthlyOccursType={19},MonthlyOccursDayNum={20} where IID={0}");
            return true;
        }

        /// <summary>
        /// The items are deleted before the schedule row, in one batch inside a transaction. On any
        /// failure both deletes are rolled back and the exception is rethrown. Rows in
        /// CacheScheduleLog are left in place.
        /// </summary>
        public bool DeleteCacheSchedule(string iid)
        {
            using (FISqlTransaction tran = BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL("delete from CacheScheduleItem where ScheduleIID={0};delete from CacheSchedule where IID={0}", iid);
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
        /// Records that the schedule ran for the given job time.
        /// </summary>
        public void WriteLog(CacheSchedule c, DateTime? jobTime)
        {
            // A null jobTime is stored as DBNull. ActualTime is the moment of writing, which can
            // trail the truncated job time.
            FICDbAccess.ExecSQL("insert into CacheScheduleLog(IID,ScheduleIID,ScheduleName,JobTime,ActualTime) values({0},{1},{2},{3},{4})",
                Guid.NewGuid().ToString(), c.IID, c.Name ?? string.Empty, (object)jobTime ?? DBNull.Value, DateTime.Now);
        }

        /// <summary>
        /// True when a run of the schedule has been logged for that job time.
        /// </summary>
        public bool HasRun(string scheduleIID, DateTime jobTime)
        {
            // The match on JobTime is exact: a run logged at 14:37:00 is found for 14:37:00 but
            // not for 14:37:20.
            object count = FICDbAccess.GetRC1BySQL("select count(1) from CacheScheduleLog where ScheduleIID={0} and JobTime={1}", scheduleIID, jobTime);
            return Convert.ToInt32(count) > 0;
        }

        private void CheckName(CacheSchedule c)
        {
            // A null name or IID compares as an empty string. Excluding the schedule's own IID
            // lets a modify keep its name, while a second schedule with that name is refused.
            object count = FICDbAccess.GetRC1BySQL("select count(1) from CacheSchedule where Name={0} and IID<>{1}", c.Name ?? string.Empty, c.IID ?? string.Empty);
            if (Convert.ToInt32(count) > 0)
            {
                // Same code as a snapshot schedule with a name already in use.
                throw new Zenlanix.FIException(1694638086u, string.Empty, (Exception)null);
            }
        }

        /// <summary>
        /// Writes the schedule row and replaces its cache list in one transaction.
        /// </summary>
        private void Save(CacheSchedule c, string sql)
        {
            // Missing frequency groups are replaced by defaults, so every placeholder in the SQL
            // gets a value.
            DailyFrequencyProperties d = c.DailyFrequency ?? new DailyFrequencyProperties();
            WeeklyFrequencyProperties w = c.WeeklyFrequency ?? new WeeklyFrequencyProperties();
            MonthlyFrequencyProperties m = c.MonthlyFrequency ?? new MonthlyFrequencyProperties();
            using (FISqlTransaction tran = BeginFICDbTransaction())
            {
                try
                {
                    tran.ExecSQL(sql, c.IID, c.Name ?? string.Empty, c.Enabled, c.Notes ?? string.Empty, c.Offset, (int)c.OccursType,
                        (int)d.FrequencyType, (object)d.StartTime ?? DBNull.Value, (object)d.EndTime ?? DBNull.Value, (object)d.OnceOccursTime ?? DBNull.Value, d.OccursNum, (int)d.OccursNumUnit,
                        w.OccursOnMonday, w.OccursOnTuesday, w.OccursOnWednesday, w.OccursOnThursday, w.OccursOnFriday, w.OccursOnSaturday, w.OccursOnSunday,
                        (int)m.SubOccursType, m.DayNum);
                    // The cache list is replaced, not merged. Distinct ignores case and keeps the
                    // first spelling, so ["A", "a", "B"] writes two rows, A and B. A null list
                    // leaves the schedule with no caches.
                    tran.ExecSQL("delete from CacheScheduleItem where ScheduleIID={0}", c.IID);
                    foreach (string cacheiid in (c.DataTableCacheList ?? new string[0]).Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        tran.ExecSQL("insert into CacheScheduleItem(ScheduleIID,CacheIID) values({0},{1})", c.IID, cacheiid);
                    }
                    tran.Commit();
                }
                catch
                {
                    // A failure rolls back both the row write and the item rewrite, so a failed
                    // save leaves the old row and list as they were.
                    tran.Rollback();
                    throw;
                }
            }
        }

        private static bool ToBool(object value)
        {
            // Null and DBNull read as false. Other values go through Convert.ToBoolean, so a
            // numeric 1 is true and 0 is false.
            return value != null && !Convert.IsDBNull(value) && Convert.ToBoolean(value);
        }
    }
}
