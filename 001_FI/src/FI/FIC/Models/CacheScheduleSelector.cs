/*
 * Answers whether a cache refresh is due for one schedule at the current minute. CanDoWork
 * truncates the clock to the minute, stores that in JobTime and checks the day rule for the occurs
 * type. IsDueTime then checks that the minute is one of the day's run times from GetRunTimes, and
 * that CacheScheduleManager.HasRun finds no log for it. Logging the run under JobTime is what
 * makes a later check in the same minute return false.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using System;
using System.Collections.Generic;

namespace FI.FIC.Models
{
    /// <summary>
    /// Decides whether a cache schedule is due now, by the same rules as the snapshot schedules:
    /// the current minute must be a run time of the day (once, or every n hours or minutes from
    /// the start time up to the end time), on an allowed week day or day of the month, and not
    /// already logged as run for that minute.
    /// </summary>
    public class CacheScheduleSelector
    {
        private readonly CacheSchedule _Schedule;
        /// <summary>
        /// The manager is used only for the HasRun lookup.
        /// </summary>
        private readonly CacheScheduleManager _Manager;

        public CacheScheduleSelector(CacheSchedule schedule, CacheScheduleManager manager)
        {
            _Schedule = schedule;
            _Manager = manager;
        }

        /// <summary>
        /// The minute that CanDoWork last checked.
        /// </summary>
        public DateTime? JobTime { get; private set; }

        /// <summary>
        /// Reading this property has side effects. It overwrites JobTime (14:37:52 gives 14:37:00)
        /// even when the result is false, and it may query the log. A null or disabled schedule
        /// returns false with JobTime unchanged. Occurs types other than the three listed are never
        /// due.
        /// </summary>
        public bool CanDoWork
        {
            get
            {
                if (_Schedule == null || !_Schedule.Enabled)
                {
                    return false;
                }
                DateTime now = DateTime.Now;
                JobTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                switch (_Schedule.OccursType)
                {
                    case EnumOccursType.Monthly:
                        return IsDueDayOfMonth(now) && IsDueTime(JobTime.Value);
                    case EnumOccursType.Weekly:
                        return IsDueDayOfWeek(now.DayOfWeek) && IsDueTime(JobTime.Value);
                    case EnumOccursType.Daily:
                        return IsDueTime(JobTime.Value);
                    default:
                        return false;
                }
            }
        }

        private bool IsDueTime(DateTime jobTime)
        {
            // The run-time list is checked first, so the log is only queried when the minute
            // matches.
            return GetRunTimes(jobTime.Date).Contains(jobTime) && !_Manager.HasRun(_Schedule.IID, jobTime);
        }

        /// <summary>
        /// The run times of the given day, to the minute.
        /// </summary>
        private List<DateTime> GetRunTimes(DateTime day)
        {
            List<DateTime> times = new List<DateTime>();
            DailyFrequencyProperties d = _Schedule.DailyFrequency;
            if (d == null)
            {
                return times;
            }
            switch (d.FrequencyType)
            {
                case EnumDailyFrequencyType.OccursOnce:
                    if (d.OnceOccursTime.HasValue)
                    {
                        times.Add(OnDay(day, d.OnceOccursTime.Value));
                    }
                    break;
                case EnumDailyFrequencyType.OccursEvery:
                    // The start is inclusive and the end exclusive: a start of 08:00, an end of
                    // 10:00 and a step of 30 minutes give 08:00, 08:30, 09:00 and 09:30, but not
                    // 10:00. Any unit other than Hour counts as minutes. An end at or before the
                    // start gives no times.
                    if (d.StartTime.HasValue && d.EndTime.HasValue && d.OccursNum > 0)
                    {
                        TimeSpan step = d.OccursNumUnit == EnumOccursNumUnit.Hour ? TimeSpan.FromHours(d.OccursNum) : TimeSpan.FromMinutes(d.OccursNum);
                        DateTime end = OnDay(day, d.EndTime.Value);
                        for (DateTime t = OnDay(day, d.StartTime.Value); t < end; t = t.Add(step))
                        {
                            times.Add(t);
                        }
                    }
                    break;
            }
            return times;
        }

        private static DateTime OnDay(DateTime day, DateTime time)
        {
            // Only the hour and minute of the stored time are kept, and its date and seconds are
            // dropped. A stored 08:15:40 becomes 08:15 on the given day, which matches the
            // truncated JobTime.
            return day.Date.AddHours(time.Hour).AddMinutes(time.Minute);
        }

        private bool IsDueDayOfWeek(DayOfWeek day)
        {
            WeeklyFrequencyProperties w = _Schedule.WeeklyFrequency;
            if (w == null)
            {
                return false;
            }
            switch (day)
            {
                case DayOfWeek.Monday: return w.OccursOnMonday;
                case DayOfWeek.Tuesday: return w.OccursOnTuesday;
                case DayOfWeek.Wednesday: return w.OccursOnWednesday;
                case DayOfWeek.Thursday: return w.OccursOnThursday;
                case DayOfWeek.Friday: return w.OccursOnFriday;
                case DayOfWeek.Saturday: return w.OccursOnSaturday;
                // Sunday is the only value left for the default branch.
                default: return w.OccursOnSunday;
            }
        }

        private bool IsDueDayOfMonth(DateTime now)
        {
            MonthlyFrequencyProperties m = _Schedule.MonthlyFrequency;
            if (m == null)
            {
                return false;
            }
            switch (m.SubOccursType)
            {
                case EnumMonthlyOccursType.OccursOnDay:
                    // A DayNum past the month's length, such as 31 in April, matches no day in
                    // that month.
                    return m.DayNum == now.Day;
                case EnumMonthlyOccursType.OccursFirstDay:
                    return now.Day == 1;
                case EnumMonthlyOccursType.OccursLastDay:
                    // The last day follows the calendar: 29 in a leap-year February and 28 in
                    // other years.
                    return now.Day == DateTime.DaysInMonth(now.Year, now.Month);
                default:
                    return false;
            }
        }
    }
}
