/*
 * Tests ScheduleItem: its XML round trip through ToString and FillFromXml, the defaults kept on
 * blank input, the error on an unknown frequency and the Description text for each frequency.
 * xUnit creates a new instance for every test, so the constructor sets the invariant culture
 * before each test and Dispose puts the saved culture back.
 */
using System;
using System.Globalization;
using System.Threading;
using FI.FIC.Models.Schedule;
using Xunit;

namespace Tests.FIModels
{
    public class ScheduleItemTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes the culture, so Dispose can restore it.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public ScheduleItemTests() { Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture; }

        public void Dispose() { Thread.CurrentThread.CurrentCulture = _culture; }

        [Fact]
        public void Xml_RoundTripsEveryField()
        {
            var item = new ScheduleItem
            {
                Frequency = ScheduleFrequencies.Weekly, Monday = true, Sunday = false, DayOfMonth = 12, DayOfYear = 3, MonthOfYear = 7,
                StartDate = new DateTime(2024, 2, 29), EndDate = new DateTime(2030, 12, 31), HasDataSent = true, Attachments = 2,
                Custom = new ChartCustomization { Enabled = true, Personal = "p1" },
            };
            item.Daily.OcurrsOnce = false;
            item.Daily.OcurrsInterval = 15;
            // StartingAt is built from today's date, so the copy is compared with the original
            // value rather than a fixed time.
            item.Daily.StartingAt = DateTime.Today.AddHours(8).AddMinutes(30);

            var copy = new ScheduleItem();
            // ToString produces the XML text that FillFromXml reads back into a new item.
            copy.FillFromXml(item.ToString());

            Assert.Equal(ScheduleFrequencies.Weekly, copy.Frequency);
            Assert.True(copy.Monday && !copy.Sunday && copy.HasDataSent);
            Assert.Equal(new[] { 12, 3, 7, 2 }, new[] { copy.DayOfMonth, copy.DayOfYear, copy.MonthOfYear, copy.Attachments });
            // The leap day 29 February survives the round trip.
            Assert.Equal(new DateTime(2024, 2, 29), copy.StartDate);
            Assert.Equal(new DateTime(2030, 12, 31), copy.EndDate);
            Assert.False(copy.Daily.OcurrsOnce);
            Assert.Equal(15, copy.Daily.OcurrsInterval);
            Assert.Equal(item.Daily.StartingAt, copy.Daily.StartingAt);
            // EndingAt was never set, so the copy carries the default, today at 23:00.
            Assert.Equal(DateTime.Today.AddHours(23), copy.Daily.EndingAt);
            Assert.True(copy.Custom.Enabled);
            Assert.Equal("p1", copy.Custom.Personal);
        }

        [Fact]
        public void FillFromXml_EmptyTextKeepsDefaults_UnknownFrequencyThrows()
        {
            var item = new ScheduleItem();
            // Whitespace-only text leaves every default: Daily, Sunday on, and once at 01:00
            // today.
            item.FillFromXml("  ");
            Assert.Equal(ScheduleFrequencies.Daily, item.Frequency);
            Assert.True(item.Sunday && item.Daily.OcurrsOnce);
            Assert.Equal(DateTime.Today.AddHours(1), item.Daily.OcurrsOnceAt);

            // A frequency name the enum does not have throws ArgumentException.
            Assert.Throws<ArgumentException>(() => item.FillFromXml("<root><Frequency>Hourly</Frequency></root>"));
        }

        /// <summary>
        /// Defaults give a 60-minute interval between 00:00 and 23:00, and DayOfMonth -1 reads as
        /// the last day of the month. For Yearly, DayOfYear -1 with MonthOfYear 4 gives day 30, the
        /// last day of April. Each string is matched exactly, spacing included.
        /// </summary>
        [Theory]
        [InlineData(ScheduleFrequencies.Daily, true, 0, "Occurs every day at 01:00. ")]
        [InlineData(ScheduleFrequencies.Daily, false, 0, "Occurs every day every 60  minute(s) between 00:00 and 23:00.")]
        [InlineData(ScheduleFrequencies.Weekly, true, 0, "Occurs every week on Monday, Friday, Sunday at 01:00. ")]
        [InlineData(ScheduleFrequencies.Weekly, false, 0, "Occurs every week on Monday, Friday, Sunday every 60 minute(s) between 00:00 and 23:00. ")]
        [InlineData(ScheduleFrequencies.Monthly, true, 5, "Occurs every month on day 5 at 01:00. ")]
        [InlineData(ScheduleFrequencies.Monthly, true, -1, "Occurs the last day of the month at 01:00. ")]
        [InlineData(ScheduleFrequencies.Monthly, false, -1, "Occurs the last day of the month every 60 minute(s) between 00:00 and 23:00. ")]
        [InlineData(ScheduleFrequencies.Monthly, false, 9, "Occurs every month on day 9 every 60 minute(s) between 00:00 and 23:00. ")]
        [InlineData(ScheduleFrequencies.Yearly, true, 0, "Occurs Apr on day 30 at 01:00. ")]
        [InlineData(ScheduleFrequencies.Yearly, false, 0, "Occurs April on day 30 every 60  minute(s) between 00:00 and 23:00.")]
        public void Description_FollowsTheFrequency(ScheduleFrequencies frequency, bool once, int dayOfMonth, string expected)
        {
            var item = new ScheduleItem { Frequency = frequency, Monday = true, Friday = true, DayOfMonth = dayOfMonth, MonthOfYear = 4, DayOfYear = -1, StartDate = new DateTime(2025, 3, 1) };
            item.Daily.OcurrsOnce = once;
            // The start date shows as 03/01/2025 because the constructor set the invariant
            // culture.
            Assert.Equal(expected + "Schedule will be used starting on 03/01/2025. ", item.Description);
        }
    }
}
