/*
 * Checks ScheduleItem: whether TimeToExecute reports a run as due, given the last run time, for
 * daily, interval, weekly and monthly schedules and for start and end dates. It also checks the
 * XML form written by ToString and read by FillFromXml, and the Description text. The due cases
 * set times a few seconds or minutes around the real clock, with DateTime.MinValue as a last run
 * long past.
 */
using System;
using System.Threading;
using Xunit;
using Zenlanix.Fleet.Services;

namespace Tests.ZenlanixFleetServices
{
    // When a schedule falls due (against the real clock, so each case is built around "now"),
    // and its XML form.
    public class ScheduleItemTests
    {
        // The due checks put times on today's date; keep clear of midnight while they run.
        static DateTime Now()
        {
            // Sleeps in five-second steps until the clock is at least two minutes from midnight,
            // so shifting now by a few minutes stays on the same day.
            while (DateTime.Now.TimeOfDay < TimeSpan.FromMinutes(2) || DateTime.Now.TimeOfDay > new TimeSpan(23, 58, 0))
                Thread.Sleep(5000);
            return DateTime.Now;
        }

        static ScheduleItem Once(ScheduleFrequencies f, DateTime at)
        {
            // OcurrsOnce picks a single run per day at the given time instead of the interval
            // mode.
            var s = new ScheduleItem { Frequency = f };
            s.Daily.OcurrsOnce = true;
            s.Daily.OcurrsOnceAt = at;
            return s;
        }

        [Fact]
        public void DailyScheduleIsDueJustAfterItsTimeUnlessAlreadyRun()
        {
            var now = Now();
            // Ten seconds ago falls inside the due window, so a last run long ago or yesterday
            // makes the schedule due.
            var s = Once(ScheduleFrequencies.Daily, now.AddSeconds(-10));
            Assert.True(s.TimeToExecute(DateTime.MinValue));
            Assert.True(s.TimeToExecute(now.AddDays(-1)));
            Assert.False(s.TimeToExecute(now));                                        // ran in this window
            Assert.False(Once(ScheduleFrequencies.Daily, now.AddMinutes(-5)).TimeToExecute(DateTime.MinValue)); // window passed
            Assert.False(Once(ScheduleFrequencies.Daily, now.AddMinutes(5)).TimeToExecute(DateTime.MinValue));  // not yet
        }

        [Fact]
        public void IntervalScheduleRunsEveryIntervalInsideItsWindow()
        {
            var now = Now();
            var s = new ScheduleItem();
            s.Daily.OcurrsOnce = false;
            s.Daily.OcurrsInterval = 15;
            s.Daily.StartingAt = now.AddHours(-1);
            s.Daily.EndingAt = now.AddHours(1);
            // With a 15-minute interval, a last run 20 minutes ago is due and one 5 minutes ago is
            // not.
            Assert.True(s.TimeToExecute(now.AddMinutes(-20)));
            Assert.True(s.TimeToExecute(DateTime.MinValue));
            Assert.False(s.TimeToExecute(now.AddMinutes(-5)));

            // a window over midnight (start after end) covers the evening and the early morning
            s.Daily.StartingAt = now.AddMinutes(-1);
            s.Daily.EndingAt = now.AddMinutes(-2);
            // now lies after StartingAt, so it sits in the evening part of the wrapped window.
            Assert.True(s.TimeToExecute(DateTime.MinValue));

            s.Daily.StartingAt = now.AddMinutes(1);
            s.Daily.EndingAt = now.AddHours(2);
            // With StartingAt one minute ahead, now is not yet inside the window, even with no
            // earlier run.
            Assert.False(s.TimeToExecute(DateTime.MinValue));
        }

        [Fact]
        public void NothingRunsOutsideStartAndEndDates()
        {
            var now = Now();
            var s = Once(ScheduleFrequencies.Daily, now.AddSeconds(-10));
            // A StartDate of tomorrow keeps the schedule from running today.
            s.StartDate = now.Date.AddDays(1);
            Assert.False(s.TimeToExecute(DateTime.MinValue));
            s.StartDate = now.Date.AddDays(-3);
            s.EndDate = now.Date.AddDays(-1);
            Assert.False(s.TimeToExecute(DateTime.MinValue));
            s.EndDate = now.Date.AddHours(1); // the end date itself still runs
            Assert.True(s.TimeToExecute(DateTime.MinValue));
        }

        [Fact]
        public void WeeklyScheduleRunsOnItsWeekdaysOnly()
        {
            var now = Now();
            var s = Once(ScheduleFrequencies.Weekly, now.AddSeconds(-10));
            // Sunday defaults to true; with it cleared, the test expects today to be unselected
            // and nothing to run.
            s.Sunday = false;
            Assert.False(s.TimeToExecute(DateTime.MinValue));
            // The element is named after today's DayOfWeek, so only today's flag is switched on;
            // Frequency, absent from the XML, stays Weekly.
            s.FillFromXml("<root><" + now.DayOfWeek + ">TRUE</" + now.DayOfWeek + "></root>");
            Assert.True(s.TimeToExecute(DateTime.MinValue));
            Assert.Equal(ScheduleFrequencies.Weekly, s.Frequency);
        }

        [Fact]
        public void MonthlyScheduleRunsOnItsDayOrOnTheLastDayForLargerDays()
        {
            var now = Now();
            int last = DateTime.DaysInMonth(now.Year, now.Month);
            var s = Once(ScheduleFrequencies.Monthly, now.AddSeconds(-10));
            s.DayOfMonth = now.Day;
            Assert.True(s.TimeToExecute(DateTime.MinValue));
            // now.Day % 28 + 1 is always a different day from 1 to 28: day 28 gives 1, day 31
            // gives 4, and any day up to 27 gives the next day.
            s.DayOfMonth = now.Day % 28 + 1;
            Assert.False(s.TimeToExecute(DateTime.MinValue));
            // Day 0 matches no date.
            s.DayOfMonth = 0;
            Assert.False(s.TimeToExecute(DateTime.MinValue));
            // A day past the month's end runs on the month's last day, so 32 is due only when
            // today is that last day.
            s.DayOfMonth = 32;
            Assert.Equal(now.Day == last, s.TimeToExecute(DateTime.MinValue));
        }

        [Fact]
        public void ScheduleRoundTripsThroughXml()
        {
            var s = new ScheduleItem
            {
                Frequency = ScheduleFrequencies.Monthly, Monday = true, Friday = true, Sunday = false,
                DayOfMonth = 31, StartDate = new DateTime(2024, 2, 29, 13, 0, 0), EndDate = new DateTime(2030, 6, 1),
            };
            s.Daily.OcurrsOnce = false;
            s.Daily.OcurrsInterval = 45;
            // StartingAt is later than EndingAt, giving a window across midnight; only the time of
            // day should survive the round trip.
            s.Daily.StartingAt = new DateTime(2001, 1, 1, 22, 15, 30);
            s.Daily.EndingAt = new DateTime(2001, 1, 1, 5, 0, 0);

            var back = new ScheduleItem();
            // ToString writes the XML that FillFromXml reads back into a fresh item.
            back.FillFromXml(s.ToString());

            Assert.Equal(ScheduleFrequencies.Monthly, back.Frequency);
            Assert.Equal(new[] { true, false, false, false, true, false, false },
                new[] { back.Monday, back.Tuesday, back.Wednesday, back.Thursday, back.Friday, back.Saturday, back.Sunday });
            Assert.Equal(31, back.DayOfMonth);
            Assert.Equal(new DateTime(2024, 2, 29), back.StartDate); // time of day dropped
            Assert.Equal(new DateTime(2030, 6, 1), back.EndDate);
            Assert.False(back.Daily.OcurrsOnce);
            Assert.Equal(45, back.Daily.OcurrsInterval);
            Assert.Equal(DateTime.Today.Add(new TimeSpan(22, 15, 30)), back.Daily.StartingAt); // put on today
            Assert.Equal(DateTime.Today.AddHours(5), back.Daily.EndingAt);
            Assert.Contains("<Frequency>Monthly</Frequency>", s.ToString());
        }

        [Fact]
        public void FillFromXmlKeepsWhatItIsNotGivenAndRejectsBadValues()
        {
            var s = new ScheduleItem { DayOfMonth = 9, Monday = true };
            // Blank input changes nothing.
            s.FillFromXml("  ");
            // The unknown element is ignored, and the lowercase monday element still reaches
            // Monday; its value "yes" reads as false, so Monday is cleared, while Sunday keeps its
            // default of true.
            s.FillFromXml("<root><Unknown>1</Unknown><monday>yes</monday></root>");
            Assert.Equal(9, s.DayOfMonth);
            Assert.False(s.Monday);
            Assert.True(s.Sunday);
            // Frequency text is matched exactly, so "weekly" throws ArgumentException; a
            // non-numeric DayOfMonth throws FormatException.
            Assert.Throws<ArgumentException>(() => s.FillFromXml("<root><Frequency>weekly</Frequency></root>"));
            Assert.Throws<FormatException>(() => s.FillFromXml("<root><DayOfMonth>x</DayOfMonth></root>"));
        }

        [Fact]
        public void DescriptionSaysWhenTheScheduleRuns()
        {
            var at = DateTime.Today.AddHours(7);
            var s = Once(ScheduleFrequencies.Daily, at);
            s.StartDate = new DateTime(2025, 1, 2);
            // A daily once-a-day schedule states its time and start date, each in the current
            // culture's short format, with a trailing space.
            Assert.Equal("Occurs every day at " + at.ToShortTimeString() + ". Schedule will be used starting on "
                + s.StartDate.ToShortDateString() + ". ", s.Description);

            s.Frequency = ScheduleFrequencies.Weekly;
            s.Monday = s.Friday = true;
            // Selected days are listed in Monday-to-Sunday order, and Sunday is still on by
            // default.
            Assert.StartsWith("Occurs every week on Monday, Friday, Sunday at ", s.Description);

            s.Frequency = ScheduleFrequencies.Monthly;
            s.DayOfMonth = 31;
            s.Daily.OcurrsOnce = false;
            s.Daily.OcurrsInterval = 30;
            // In interval mode the text gives the interval in minutes and a between range instead
            // of a single time.
            Assert.StartsWith("Occurs every month on day 31 every 30 minute(s) between ", s.Description);
        }
    }
}
