/*
 * Converts times between UTC and a time zone given by object or by id. It also picks a whole-hour
 * zone from an hour offset or a longitude, and replaces the date or time part of a DateTime. The
 * string overloads look up the zone and hand off to the TimeZoneInfo overloads. Both Now overloads
 * pass DateTime.UtcNow through the UTC-to-zone conversion.
 */
using System;

namespace Zenlanix.Standard
{
    /// <summary>
    /// 有时区的日期和时间工具类
    /// </summary>
    public static class DateTimeUtility
    {
        /// <summary>
        /// 将UTC时间转换为当前地域的时间( 根据当前操作系统所管理的时区进行转换 )
        /// <see cref="Now" />
        /// </summary>
        /// <param name="utctime"></param>
        /// <param name="desttimezone"></param>
        /// <returns></returns>
        public static DateTime ConvertTimeFromUtc(DateTime utctime, string desttimezone)
        {
            TimeZoneInfo timezone = TimeZoneInfo.FindSystemTimeZoneById(desttimezone);
            if (timezone == null)
                return utctime;

            return ConvertTimeFromUtc(utctime, timezone);
        }

        /// <summary>
        /// 将UTC时间转换为目标时区所在的时间
        /// </summary>
        /// <param name="utctime"></param>
        /// <param name="desttimezone"></param>
        /// <returns></returns>
        public static DateTime ConvertTimeFromUtc(DateTime utctime, TimeZoneInfo desttimezone)
        {
            // Rebuilding from Ticks gives Kind Unspecified. This means a value marked Local is
            // read as a UTC clock value instead of making TimeZoneInfo reject it for its Kind.
            return TimeZoneInfo.ConvertTimeFromUtc(new DateTime(utctime.Ticks), desttimezone);
        }

        public static DateTime ConvertTimeToUtc(DateTime datetime, TimeZoneInfo sourcetimezone)
        {
            // Dropping the Kind here makes the clock reading count as time in sourcetimezone,
            // whatever the original Kind was.
            return TimeZoneInfo.ConvertTimeToUtc(new DateTime(datetime.Ticks), sourcetimezone);
        }

        public static DateTime ConvertTimeToUtc(DateTime datetime, string sourcetimezone)
        {
            TimeZoneInfo timezone = TimeZoneInfo.FindSystemTimeZoneById(sourcetimezone);
            if (timezone == null)
                return datetime;

            return ConvertTimeToUtc(datetime, timezone);
        }

        public static DateTime Now(TimeZoneInfo timezone)
        {
            return ConvertTimeFromUtc(DateTime.UtcNow, timezone);
        }

        public static DateTime Now(string timezone)
        {
            return ConvertTimeFromUtc(DateTime.UtcNow, timezone);
        }

        public static TimeZoneInfo FindTimeZoneInfo(int hoursoffset)
        {
            // Clamps the offset to the -12 to +14 hour range, so 20 searches for +14.
            int temp = hoursoffset;
            if (hoursoffset < -12)
            {
                temp = -12;
            }
            else if (hoursoffset > 14)
            {
                temp = 14;
            }

            // Zones that observe daylight saving time are skipped even when their base offset
            // matches. The first match in system order is returned, and null means no such zone
            // exists.
            foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
            {
                if (!tz.SupportsDaylightSavingTime)
                {
                    // The offset must be whole hours, so a +5:30 zone does not match 5.
                    if (tz.BaseUtcOffset == TimeSpan.FromHours(temp))
                        return tz;
                }
            }

            return null;
        }

        /// <summary>
        /// 根据世界任意经度计算时区(基于标准时区计算,忽略特殊地方，如中国特殊地区的时间差异)
        /// </summary>
        /// <param name="longitude"></param>
        /// <returns></returns>
        public static int CaculateTimeZone(double longitude)
        {
            int result;
            // Each zone spans 15 degrees. Division truncates toward zero, and a remainder of 7.5
            // or more moves one zone away from zero. For example, 116.4 gives 7 with remainder
            // 11.4, so 8, and -100 gives -6 with remainder 10, so -7.
            int tempLongitude = (int)(longitude / 15);
            var dec = Math.Abs(longitude % 15);
            if (dec < 7.5)
                result = tempLongitude;
            else
                result = tempLongitude + (longitude > 0 ? 1 : -1);

            return result;
        }

        /// <summary>
        /// 改变时间值
        /// </summary>
        /// <param name="dt">要改变的时间路线</param>
        /// <param name="hour">小时</param>
        /// <param name="minute">分钟</param>
        /// <param name="second">秒</param>
        /// <param name="millisecond">毫秒</param>
        /// <returns></returns>
        public static DateTime ChageTime(DateTime dt, int hour, int minute, int second, int millisecond)
        {
            // Keeps the date and sets a new time. The result has Kind Unspecified, and
            // out-of-range parts throw ArgumentOutOfRangeException.
            return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, second, millisecond);
        }

        /// <summary>
        /// 改变日期
        /// </summary>
        /// <param name="dt">要改变的时间路线</param>
        /// <param name="year">年份</param>
        /// <param name="month">月份</param>
        /// <param name="day">天数</param>
        /// <returns></returns>
        public static DateTime ChageDate(DateTime dt, int year, int month, int day)
        {
            // Keeps the time of day down to milliseconds and drops any finer ticks. A day invalid
            // for the month, such as February 30, throws.
            return new DateTime(year, month, day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
        }
    }
}
