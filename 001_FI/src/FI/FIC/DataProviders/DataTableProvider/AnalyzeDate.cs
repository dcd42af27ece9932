/*
 * Turns a formula built around one system-parameter token (such as @CY+1 or @MonthStart-1) into a
 * date, then turns that date into the string the parameter stands for. AnalyzeDateFactory.Create
 * picks an IAnalyzeDate for a SysParam. The analyzer's DO swaps the token for "0" and passes the
 * rest to DatabaseProcessor.GetExpressResultNew, which yields an integer offset. It applies that
 * offset to a base date and wraps the result in a CustomerDate. CustomerDate.GetValue, called with
 * the same SysParam, formats that date as a day, month, quarter, year, period or timestamp.
 */
using System;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// Create Different instance to convert value of System parameter
    /// </summary>
    public class AnalyzeDateFactory
    {

        /// <summary>
        /// Get different instance by system parameter
        /// </summary>
        /// <param name="sysParam"></param>
        /// <returns></returns>
        public static IAnalyzeDate Create(SysParam sysParam)
        {
            // Both this switch and CustomerDate.GetValue cover the same twelve SysParam members.
            // Any member Create accepts is therefore also accepted by GetValue. Any other value
            // throws ArgumentException here before a formula is read.
            switch (sysParam)
            {
                case SysParam.CD:
                    return new AnalyzeDay();
                case SysParam.CM:
                    return new AnalyzeMonth();
                case SysParam.CP:
                    return new AnalyzePeriod();
                case SysParam.CQ:
                    return new AnalyzeQuarter();
                case SysParam.CY:
                    return new AnalyzeYear();
                case SysParam.CFY:
                    return new AnalyzeCFYear();
                case SysParam.CFP:
                    return new AnalyzeCFMonth();
                case SysParam.TODAY:
                    return new AnalyzeToday();
                case SysParam.MonthStart:
                    return new AnalyzeMonthStart();
                case SysParam.USERTODAY:
                    return new AnalyzeUserToday();
                case SysParam.UserMonthStart:
                    return new AnalyzeUserMonthStart();
                case SysParam.OFFSET:
                    return new AnalyzeOffset();
                default:
                    throw new ArgumentException("Incorrect SysParam");
            }
        }
    }

    /// <summary>
    /// Return the value of system parameter by customer date
    /// </summary>
    public class CustomerDate
    {
        /// <summary>
        /// Holds the date an analyzer computed. The getters below read only this property, except
        /// GetOffset, which ignores it.
        /// </summary>
        public DateTime AnalyseDate { get; set; }

        public string GetYear()
        {
            return AnalyseDate.Year.ToString();
        }

        public string GetMonth()
        {
            return AnalyseDate.Month.ToString();
        }

        public string GetDay()
        {
            return AnalyseDate.Day.ToString();
        }

        public string GetPeriod()
        {
            // Pads the month to two digits so the period always has the form year followed by MM.
            // For example, a date in March gives the year followed by "03", and a date in November
            // gives the year followed by "11".
            return AnalyseDate.Year.ToString() + AnalyseDate.Month.ToString().PadLeft(2, '0');
        }

        public string GetOffset()
        {
            // Reads FRSParam.FrsPeriodOffset directly, so the result does not depend on
            // AnalyseDate. This is why AnalyzeOffset can return an empty CustomerDate.
            return FRSParam.FrsPeriodOffset.ToString();
        }

        public string GetQuarter()
        {
            // Starts at quarter 1, so months 1 to 3 need no branch. Month 5 hits the first branch
            // and returns "2", and month 11 returns "4".
            int i = 1;
            int month = AnalyseDate.Month;
            if (month >= 4 && month <= 6)
            {
                i = 2;
            }
            else if (month >= 7 && month <= 9)
            {
                i = 3;
            }
            else if (month >= 10 && month <= 12)
            {
                i = 4;
            }
            return i.ToString();
        }

        /// <summary>
        /// Get value by system parameter
        /// </summary>
        /// <param name="sysParam"></param>
        /// <returns></returns>
        public string GetValue(SysParam sysParam)
        {
            // Turns the date into the text for one parameter. The SysParam passed here should
            // match the one used to create the analyzer, since each analyzer only adjusts the date
            // for its own token.
            switch(sysParam)
            {
                case SysParam.CD:
                    return this.GetDay();
                case SysParam.CM:
                    return this.GetMonth();
                case SysParam.CP:
                    return this.GetPeriod();
                case SysParam.CQ:
                    return this.GetQuarter();
                case SysParam.CY:
                    return this.GetYear();
                // CFP and CFY reuse the plain month and year getters. The fiscal shift by
                // AnalyzeDateOrder.PeriodOffset is already applied to AnalyseDate in
                // AnalyzeCFMonth.DO and AnalyzeCFYear.DO.
                case SysParam.CFP:
                    return this.GetMonth();
                case SysParam.CFY:
                    return this.GetYear();
                case SysParam.TODAY:
                    // The four timestamp parameters all share the same sortable format, down to
                    // seconds. They differ only in how their analyzers build the date.
                    return this.AnalyseDate.ToString("yyyy-MM-dd HH:mm:ss");
                case SysParam.MonthStart:
                    return this.AnalyseDate.ToString("yyyy-MM-dd HH:mm:ss");
                case SysParam.USERTODAY:
                    return this.AnalyseDate.ToString("yyyy-MM-dd HH:mm:ss");
                case SysParam.UserMonthStart:
                    return this.AnalyseDate.ToString("yyyy-MM-dd HH:mm:ss");
                case SysParam.OFFSET:
                    // OFFSET ignores AnalyseDate and returns the configured period offset.
                    return this.GetOffset();
                default:
                    throw new ArgumentException("Incorrect SysParam");
            }
        }
    }

    /// <summary>
    /// Analyze year
    /// </summary>
    internal class AnalyzeYear : IAnalyzeDate
    {
        /// <summary>
        /// Convert the formula with @CY to date
        /// </summary> e.g. @CY+1
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public virtual CustomerDate DO(string formula, string timezone)
        {
            // With no @CY token in the formula, the result stays at the default DateTime (year 1,
            // January 1). It does not fall back to the current date.
            DateTime date = new DateTime();
            String regexStr = formula;
            // The case-insensitive search finds only the first occurrence, so only that one token
            // is replaced below.
            int index = regexStr.IndexOf("@CY", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                // Puts "0" in place of the token so the remaining text can be evaluated as a plain
                // offset. For example, "@CY+1" becomes "0+1", and GetExpressResultNew is expected
                // to yield 1, moving the year forward by one.
                regexStr = regexStr.Substring(0, index) + "0" + regexStr.Substring(index + "@CY".Length);

                // Convert.ToInt32 runs outside the try, so an expression result that cannot be
                // converted throws to the caller unclamped.
                int range = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(regexStr));
                try
                {
                    date = DateTime.Now.AddYears(range);
                }
                catch (Exception ex)
                {
                    // Offsets that go beyond the DateTime range are clamped instead of failing. A
                    // positive offset clamps to MaxValue and any other to MinValue. Every other
                    // exception is rethrown.
                    if (ex is ArgumentOutOfRangeException)
                    {
                        date = range > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }

    }

    /// <summary>
	/// Analyze CFYear
	/// </summary>
	internal class AnalyzeCFYear: AnalyzeYear
    {
        /// <summary>
        /// Convert the formula with @CFY to date
        /// </summary> e.g. @CFY+1
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public override CustomerDate DO(string formula, string timezone)
        {
            // The formula is upper-cased first because Replace is case-sensitive. That way @cfy
            // and @CFY both become @CY for the base class. The whole formula is upper-cased, not
            // only the token.
            string temp = formula.ToUpper().Replace("@CFY", "@CY");
            CustomerDate date = base.DO(temp, timezone);
            try
            {
                // Shifts the year result by AnalyzeDateOrder.PeriodOffset months. If AddMonths
                // throws, the empty catch returns the date without the shift.
                date.AnalyseDate = date.AnalyseDate.AddMonths(AnalyzeDateOrder.PeriodOffset);
            }
            catch { }
            return date;
        }
    }

    /// <summary>
    /// Analyze month
    /// </summary>
    internal class AnalyzeMonth : IAnalyzeDate
    {
        /// <summary>
        /// Year
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Initial Year to current year
        /// </summary>
        public AnalyzeMonth()
        {
            // The parameterless constructor pins Year to the current year. The other constructor
            // lets a caller compute the month against a different year.
            Year = DateTime.Now.Year;
        }

        /// <summary>
        /// Initial Year
        /// </summary>
        /// <param name="year"></param>
        public AnalyzeMonth(int year)
        {
            Year = year;
        }

        /// <summary>
        /// Convert the formula with @CM to date
        /// </summary>  e.g. @CM+1
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public virtual CustomerDate DO(string formula, string timezone)
        {
            // Combines Year with today's month and day. This constructor runs outside the try. If
            // the combination does not exist, such as 29 February with a non-leap Year, the
            // exception reaches the caller.
            DateTime date = new DateTime(Year, DateTime.Now.Month, DateTime.Now.Day);
            String regexStr = formula;
            int index = regexStr.IndexOf("@CM", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                regexStr = regexStr.Substring(0, index) + "0" + regexStr.Substring(index + "@CM".Length);

                int range = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(regexStr));
                try
                {
                    // Unlike AnalyzeYear, this offset starts from the Year-based date, not from
                    // DateTime.Now. With no @CM token, that Year-based date is returned unchanged.
                    date = date.AddMonths(range);
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        date = range > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }
    }

     /// <summary>
     /// Analyze CFMonth
     /// </summary>
    internal class AnalyzeCFMonth : AnalyzeMonth
    {
        /// <summary>
        /// Convert the formula with @CFP to date
        /// </summary> e.g. @CFP+1
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public override CustomerDate DO(string formula, string timezone)
        {
            // Upper-cases the formula so the case-sensitive Replace catches any spelling of @CFP.
            // The month logic then runs as @CM, and the fiscal period offset is added afterwards.
            string temp = formula.ToUpper().Replace("@CFP", "@CM");
            CustomerDate date = base.DO(temp, timezone);
            try
            {
                date.AnalyseDate = date.AnalyseDate.AddMonths(AnalyzeDateOrder.PeriodOffset);
            }
            catch { }
            return date;
        }
    }

    /// <summary>
    /// Returns a CustomerDate with a default date. GetValue for OFFSET reads only
    /// FRSParam.FrsPeriodOffset, so the formula is not evaluated.
    /// </summary>
    internal class AnalyzeOffset : IAnalyzeDate
    {
        public CustomerDate DO(string formula, string timezone)
        {
            return new CustomerDate();
        }
    }

    /// <summary>
    /// Analyze day and month
    /// </summary>
    internal class AnalyzeDay : IAnalyzeDate
    {
        /// <summary>
        /// Year
        /// </summary>
        public int Year { get; set; }
        /// <summary>
        /// Month
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// Initial year and month
        /// </summary>
        public AnalyzeDay()
        {
            Year = DateTime.Now.Year;
            Month = DateTime.Now.Month;
        }

        /// <summary>
        /// Initial
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        public AnalyzeDay(int year, int month)
        {
            Year = year;
            Month = month;
        }

        /// <summary>
        /// Convert the formula with @CD to date
        /// </summary> e.g. @CD+1
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public CustomerDate DO(string formula, string timezone)
        {
            // Uses today's day number inside the configured Year and Month. For example, on day 31
            // with Month set to 4, the constructor throws before any offset is applied, because
            // April has 30 days.
            DateTime date = new DateTime(Year, Month, DateTime.Now.Day);
            String regexStr = formula;
            int index = regexStr.IndexOf("@CD", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                regexStr = regexStr.Substring(0, index) + "0" + regexStr.Substring(index + "@CD".Length);
                int range = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(regexStr));
                try
                {
                    // Adds whole days to the constructed date, so the time of day stays at
                    // midnight.
                    date = date.AddDays(range);
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        date = range > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }

    }

    /// <summary>
    /// Analyze Period
    /// </summary>
    internal class AnalyzePeriod : IAnalyzeDate
    {
        /// <summary>
        /// Convert the formula with @CP to date
        /// </summary> e.g. @CP+1
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public CustomerDate DO(string formula, string timezone)
        {
            // As with AnalyzeYear, no token leaves the default DateTime instead of the current
            // date.
            DateTime date = new DateTime();
            String regexStr = formula;
            int index = regexStr.IndexOf("@CP", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                regexStr = regexStr.Substring(0, index) + "0" + regexStr.Substring(index + "@CP".Length);

                int range = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(regexStr));
                try
                {
                    // Starts from DateTime.Now, so the result keeps the current time of day. In
                    // contrast, AnalyzeMonth builds a date at midnight.
                    date = DateTime.Now.AddMonths(range);
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        date = range > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }
    }

    /// <summary>
    /// Analyze Quarter
    /// </summary> e.g. @CQ+1
    internal class AnalyzeQuarter : IAnalyzeDate
    {
        /// <summary>
        /// Convert the formula with @CQ to date
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public CustomerDate DO(string formula, string timezone)
        {
            DateTime date = new DateTime();
            String regexStr = formula;
            int index = regexStr.IndexOf("@CQ", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                regexStr = regexStr.Substring(0, index) + "0" + regexStr.Substring(index + "@CQ".Length);

                int range = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(regexStr));
                try
                {
                    // Each quarter step is three months. For example, "@CQ-1" evaluates to -1 and
                    // moves back three months, and "@CQ+2" moves forward six.
                    date = DateTime.Now.AddMonths(range * 3);
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        // The clamp direction is based on the multiplied month count, matching the
                        // value passed to AddMonths.
                        date = range * 3 > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }
    }

    /// <summary>
    /// Analyze Today
    /// </summary>
    internal class AnalyzeToday : IAnalyzeDate
    {
        /// <summary>
        /// Convert the formula with @TODAY to date
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public CustomerDate DO(string formula, string timezone)
        {
            // Starts at midnight today, and unlike the year and period analyzers, it keeps today
            // when the formula has no @TODAY token.
            DateTime date = DateTime.Today;
            int index = formula.IndexOf("@TODAY", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                // Builds the same "0"-for-token text as the other analyzers in a single Format
                // call. For example, "@TODAY-7" becomes "0-7", giving a date seven days before
                // today.
                var value = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(string.Format("{0}0{1}", formula.Substring(0, index), formula.Substring(index + "@TODAY".Length))));
                try
                {
                    date = DateTime.Today.AddDays(value);
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        date = value > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }
    }

    /// <summary>
    /// Analyze UserToday
    /// </summary>
    internal class AnalyzeUserToday : IAnalyzeDate
    {
        /// <summary>
        /// Convert the formula with @USERTODAY to date
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public CustomerDate DO(string formula, string timezone)
        {
            DateTime date = DateTime.Today;
            int index = formula.IndexOf("@USERTODAY", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                var value = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(string.Format("{0}0{1}", formula.Substring(0, index), formula.Substring(index + "@USERTODAY".Length))));
                try
                {
                    // The timezone applies only when one is given and the token is present.
                    // Otherwise the result is based on the server's DateTime.Today. Because the
                    // conversion call is inside the try, any ArgumentOutOfRangeException it throws
                    // is clamped like an overflow.
                    if (!string.IsNullOrEmpty(timezone))
                    {
                        // Moves today's server date through FICUtility.GetUserDisplayDateTime for
                        // the given timezone before adding the day offset.
                        date = FICUtility.GetUserDisplayDateTime(timezone, DateTime.Today, false).AddDays(value);
                    }
                    else
                        date = DateTime.Today.AddDays(value);
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        date = value > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }
    }

    /// <summary>
    /// Analyze Month Start
    /// </summary>
    internal class AnalyzeMonthStart : IAnalyzeDate
    {
        /// <summary>
        /// Convert the formula with @MonthStart 
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public CustomerDate DO(string formula, string timezone)
        {
            // Anchors on the first day of the current month at midnight. A negative day offset
            // therefore lands in earlier months. For example, "@MonthStart-1" gives the last day
            // of the previous month.
            DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            int index = formula.IndexOf("@MonthStart", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                // The offset counts days, not months. "@MonthStart+31" can go past the start of
                // the next month, depending on the current month's length.
                var value = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(string.Format("{0}0{1}", formula.Substring(0, index), formula.Substring(index + "@MonthStart".Length))));
                try
                {
                    date = date.AddDays(value);
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        date = value > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }
    }

    /// <summary>
    /// Analyze User Month Start
    /// </summary>
    internal class AnalyzeUserMonthStart : IAnalyzeDate
    {
        /// <summary>
        /// Convert the formula with @UserMonthStart
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public CustomerDate DO(string formula, string timezone)
        {
            DateTime date;
            // The user's month start is taken from today's date after conversion to the given
            // timezone. This happens before the formula is checked, and outside the try. Without a
            // timezone, it falls back to the first of the server's current month.
            if (!string.IsNullOrEmpty(timezone))
            {
                DateTime today = FICUtility.GetUserDisplayDateTime(timezone, DateTime.Today, false);
                date = new DateTime(today.Year, today.Month, 1);
            }
            else
                date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

            // After the timezone-aware base date is set, the token handling matches
            // AnalyzeMonthStart. The token is replaced with "0", the text is evaluated to a day
            // count, and that count is added with clamping on overflow.
            int index = formula.IndexOf("@UserMonthStart", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                var value = Convert.ToInt32(DatabaseProcessor.GetExpressResultNew(string.Format("{0}0{1}", formula.Substring(0, index), formula.Substring(index + "@UserMonthStart".Length))));
                try
                {
                    // The day offset is added to the first of the month, so "@UserMonthStart+14"
                    // gives the fifteenth day of the user's current month.
                    date = date.AddDays(value);
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        date = value > 0 ? DateTime.MaxValue : DateTime.MinValue;
                    }
                    else
                        throw;
                }
            }
            return new CustomerDate()
            {
                AnalyseDate = date
            };
        }
    }

}
