/*
 * Decides, from a snapshot job schedule and the current clock, whether a job should run at this
 * minute. CanDoWork first stamps the schedule's JobTime with the current time cut to the minute,
 * and every later check compares against that stamp. A monthly or weekly day test is combined with
 * a daily time test. A time slot only counts when it exactly equals the stamped minute and a
 * database check on that minute and the schedule ID also returns true.
 */
using FI.FIC.ChartCalc.Snapshot;
using FI.FIC.Contracts.DataObjects.BLObject;
using System;
using System.Collections.Generic;

namespace FI.FIC.Models
{
    class JobSelector
    {
        /// <summary>
        /// Shared with the caller: CanDoWork writes JobTime back into this object on each read.
        /// </summary>
        SnapshotJobSchedule _jobSchedule;

        public JobSelector(SnapshotJobSchedule jobSchedule)
        {
            _jobSchedule = jobSchedule;
        }

        /// <summary>
        /// False when the schedule is disabled or has an unknown occurs type; otherwise the result
        /// of the frequency checks for that type.
        /// </summary>
        public Boolean CanDoWork
        {
            get
            {
                if (_jobSchedule.Enabled)
                {
                    // Must run before the checks below, which read JobTime.Value; seconds are
                    // dropped so the stamp can equal a slot built from an HH:mm time.
                    _jobSchedule.JobTime = AccurateToMinute(DateTime.Now);

                    switch (_jobSchedule.OccursType)
                    {
                        case EnumOccursType.Monthly:
                            // The && short-circuits, so the daily check and its database call only
                            // run on a matching day.
                            return CheckMonthlyFrequency() && CheckDailyFrequency();
                        case EnumOccursType.Weekly:
                            return CheckWeeklyFrequency() && CheckDailyFrequency();
                        case EnumOccursType.Daily:
                            return CheckDailyFrequency();
                        default:
                            return false;
                    }
                }

                return false;
            }
        }

        #region 检查每日频率
        /// <summary>
        /// Builds today's candidate run times for the daily setting, then defers to
        /// CheckRightTimeAndAlreadyRunning; an unknown frequency type yields false.
        /// </summary>
        private Boolean CheckDailyFrequency()
        {
            var rightTimes = new List<DateTime>();

            switch (_jobSchedule.DailyFrequency.FrequencyType)
            {
                case EnumDailyFrequencyType.OccursOnce:
                    // A single slot: the configured time of day moved onto today's date.
                    rightTimes = new List<DateTime>
                    {
                        ChangeDateToNow(_jobSchedule.DailyFrequency.OnceOccursTime.Value)
                    };

                    if (CheckRightTimeAndAlreadyRunning(_jobSchedule.JobTime.Value, rightTimes))
                    {
                        return true;
                    }

                    return false;

                case EnumDailyFrequencyType.OccursEvery:
                    rightTimes = CalculateEveryTime();

                    if (CheckRightTimeAndAlreadyRunning(_jobSchedule.JobTime.Value, rightTimes))
                    {
                        return true;
                    }

                    return false;

                default:
                    return false;
            }
        }
        #endregion

        #region 检查每周频率
        /// <summary>
        /// True only when today's weekday is among the enabled weekday flags; with no flags set it
        /// is always false.
        /// </summary>
        private Boolean CheckWeeklyFrequency()
        {
            var dayOfWeekList = GetDayOfWeek();

            if (dayOfWeekList.Contains((DateTime.Now.DayOfWeek)))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region 检查每月频率
        private Boolean CheckMonthlyFrequency()
        {
            var flag = false;

            switch (_jobSchedule.MonthlyFrequency.SubOccursType)
            {
                case EnumMonthlyOccursType.OccursOnDay:
                    // A DayNum the month lacks, such as 31 in a 30-day month, never matches, so no
                    // run happens that month.
                    flag = _jobSchedule.MonthlyFrequency.DayNum == DateTime.Now.Day;
                    break;
                case EnumMonthlyOccursType.OccursFirstDay:
                    flag = IsFirstDayOfMonth(DateTime.Now);
                    break;
                case EnumMonthlyOccursType.OccursLastDay:
                    flag = IsLastDayOfMonth(DateTime.Now);
                    break;
                default:
                    flag = false;
                    break;
            }
            return flag;           
        }
        #endregion

        #region 基本方法
        private Boolean CompareTimeWithOutDate(DateTime arg1, DateTime arg2)
        {
            if(DateTime.Parse(arg1.ToString("HH:mm")) >= DateTime.Parse(arg2.ToString("HH:mm")))
            {
                return true;
            }

            return false;
        }

        private List<DayOfWeek> GetDayOfWeek()
        {
            var dayOfWeekList = new List<DayOfWeek>();

            if (_jobSchedule.WeeklyFrequency.OccursOnMonday)
            {
                dayOfWeekList.Add(DayOfWeek.Monday);
            }
            if (_jobSchedule.WeeklyFrequency.OccursOnTuesday)
            {
                dayOfWeekList.Add(DayOfWeek.Tuesday);
            }
            if (_jobSchedule.WeeklyFrequency.OccursOnWednesday)
            {
                dayOfWeekList.Add(DayOfWeek.Wednesday);
            }
            if (_jobSchedule.WeeklyFrequency.OccursOnThursday)
            {
                dayOfWeekList.Add(DayOfWeek.Thursday);
            }
            if (_jobSchedule.WeeklyFrequency.OccursOnFriday)
            {
                dayOfWeekList.Add(DayOfWeek.Friday);
            }
            if (_jobSchedule.WeeklyFrequency.OccursOnSaturday)
            {
                dayOfWeekList.Add(DayOfWeek.Saturday);
            }
            if (_jobSchedule.WeeklyFrequency.OccursOnSunday)
            {
                dayOfWeekList.Add(DayOfWeek.Sunday);
            }

            return dayOfWeekList;
        }

        /// <summary>
        /// Contains needs an exact DateTime match, so date, hour and minute must all agree with a
        /// slot. On a match the answer comes from the database check for this minute and schedule
        /// ID, and is false otherwise.
        /// </summary>
        private Boolean CheckRightTimeAndAlreadyRunning(DateTime jobTime, List<DateTime> rightTimeList)
        {
            if (rightTimeList.Contains(jobTime))
            {
                var db = new DataBaseOperator();

                if (db.CheckAlreadyRunning(jobTime, _jobSchedule.ID))
                {
                    return true;
                }

                return false;
            }

            return false;
        }
        #endregion

        #region 日期时间的标准化操作
        /// <summary>
        /// Formatting to minutes and parsing back drops seconds and fractions, for example
        /// 14:37:52.8 becomes 14:37:00.
        /// </summary>
        private DateTime AccurateToMinute(DateTime arg)
        {
            return DateTime.Parse(arg.ToString("yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Parsing a bare HH:mm string gives that time on the current date, so the stored date part
        /// is replaced with today.
        /// </summary>
        private DateTime ChangeDateToNow(DateTime arg)
        {
            return DateTime.Parse(arg.ToString("HH:mm"));
        }

        /// <summary>
        /// Lists slots from the start time up to but excluding the end time, stepping by OccursNum
        /// hours or minutes. For example, 08:00 to 10:00 every 30 minutes gives 08:00, 08:30, 09:00
        /// and 09:30. Any other unit gives an empty list.
        /// </summary>
        private List<DateTime> CalculateEveryTime()
        {
            var startTime = ChangeDateToNow(_jobSchedule.DailyFrequency.StartTime.Value);
            var endTime = ChangeDateToNow(_jobSchedule.DailyFrequency.EndTime.Value);
            var unit = _jobSchedule.DailyFrequency.OccursNumUnit;
            var occursNum = _jobSchedule.DailyFrequency.OccursNum;
            var result = new List<DateTime>();

            if (unit == EnumOccursNumUnit.Hour)
            {
                var tempTime = startTime;

                // When the start is not before the end, the list stays empty.
                while (tempTime < endTime)
                {
                    result.Add(tempTime);
                    tempTime = tempTime.AddHours(occursNum);
                }
            }

            if (unit == EnumOccursNumUnit.Minute)
            {
                var tempTime = startTime;

                while (tempTime < endTime)
                {
                    result.Add(tempTime);
                    tempTime = tempTime.AddMinutes(occursNum);
                }
            }

            return result;
        }

        private Boolean IsFirstDayOfMonth(DateTime dateNow)
        {
            return dateNow.Day == 1;
        }

        private Boolean IsLastDayOfMonth(DateTime dateNow)
        {
            // DaysInMonth accounts for leap years, so February 29 counts as the last day in a leap
            // year.
            return dateNow.Day == DateTime.DaysInMonth(dateNow.Year, dateNow.Month);
        }
        #endregion
    }
}
