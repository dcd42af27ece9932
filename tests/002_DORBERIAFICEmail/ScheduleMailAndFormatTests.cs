/*
 * More ChartProvider behaviour, driven through private members by reflection. CheckIt must not
 * resend a daily mail within the same day, must still fire when polling drifts, and must match a
 * yearly day. DoLoadData must report a run as failed when SMTP refuses the mail. Two export
 * helpers are also pinned: FICUtility.LoadFromExcel, for cells placed by ss:Index, and
 * ConvertFormat, for a repeated placeholder. ResultProvider and LogDb work like the doubles in
 * ChartEmailTests. Setting the global host puts this class in the same collection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using FI.FIC;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Email;
using FI.FIC.Export;
using FI.FIC.Models.Schedule;
using Xunit;

namespace Tests.FICEmail
{
    [Collection("FICHostEnvironment")]
    public class ScheduleMailAndFormatTests
    {
        private static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private static DateTime At(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// The arguments are the schedule, the time it was last sent and the current time.
        /// </summary>
        private static bool CheckIt(ScheduleItem item, DateTime last, DateTime now) =>
            (bool)typeof(ChartProvider).GetMethod("CheckIt", Private).Invoke(new ChartProvider(), new object[] { item, last, now });

        /// <summary>
        /// Due once a day at 01:00 from its start date; OcurrsOnceAt's date part is not the run
        /// day.
        /// </summary>
        private static ScheduleItem OnceDailyAtOne()
        {
            var item = new ScheduleItem { Frequency = ScheduleFrequencies.Daily, StartDate = new DateTime(2024, 1, 1) };
            item.Daily.OcurrsOnceAt = new DateTime(2000, 1, 1, 1, 0, 0);
            return item;
        }

        [Fact]
        public void OnceDaily_AlreadySentToday_IsNotDueAgain()
        {
            // sent at 01:00:20 by the previous poll; the next poll at 01:01:00 must not send it twice
            Assert.False(CheckIt(OnceDailyAtOne(), At("2024-05-06 01:00:20"), At("2024-05-06 01:01:00")));
        }

        /// <summary>
        /// The last send was on the previous day, so today's run has not happened yet, even 90
        /// seconds past the scheduled minute.
        /// </summary>
        [Fact]
        public void OnceDaily_PollDriftedPastOneMinute_IsStillDue()
        {
            // polls at 00:59:59 and 01:01:30 (60 s plus processing): the second one must still send
            Assert.True(CheckIt(OnceDailyAtOne(), At("2024-05-05 01:00:10"), At("2024-05-06 01:01:30")));
        }

        /// <summary>
        /// Yearly: MonthOfYear and DayOfYear pick the day, and the daily time picks the moment.
        /// "now" is compared as given, with no time-zone conversion.
        /// </summary>
        [Fact]
        public void Yearly_IsDueOnItsDayInTheCustomerTimePassedIn()
        {
            var item = OnceDailyAtOne();
            item.Frequency = ScheduleFrequencies.Yearly;
            item.MonthOfYear = 3;
            item.DayOfYear = 15;
            Assert.True(CheckIt(item, DateTime.MinValue, At("2024-03-15 01:00")));
        }

        [Fact]
        public void MailThatCannotBeSent_IsAFailedRun()
        {
            // Start a listener to get a free port, then stop it. Connections there are refused, so
            // SmtpClient.Send throws inside SendMail.
            var host = new MailHost();
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            host.SmtpPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop(); // nothing listens there: sending throws
            // Replaces the global host. ChartEmailTests sets its own host for each test, so the
            // order of tests does not matter.
            FICHostEnvironment.SetHost(host);

            var chart = new ChartResult
            {
                IID = "c1", ClassIID = "2EF390CC-AB7A-402B-8624-6B38ECCC1440", Name = "Sales", Title = "Sales", Pivots = new Pivot[0], HasData = true,
                XValues = new[] { new ChartResultX { Caption = "Month", Values = new[] { new DisplayData { Value = 0, DisplayValue = "Jan" } } } },
                Series = new[] { new Series { Caption = "North", Color = "DB443F", Values = new[] { new DisplayData { Value = 12m, DisplayValue = "12" } } } },
            };
            // HasDataSent keeps its default, so the data-bearing chart goes straight to sending.
            var item = new EmailScheduleItem
            {
                IID = "s1", UserIID = "u1", ChartIID = "c1", Subject = "Weekly sales", UserEmail = "ann@example.test", UserEmailIID = "e1",
                Schedule = new ScheduleItem { Custom = new ChartCustomization { Enabled = true, Personal = "{}" } },
            };
            var p = new ResultProvider { Result = new ChartQueryResult { Data = chart } };
            var db = new LogDb();
            typeof(ChartProvider).GetField("dbAccess", Private).SetValue(p, db);

            // The SMTP failure makes DoLoadData return false, so the run counts as failed.
            Assert.False((bool)typeof(ChartProvider).GetMethod("DoLoadData", Private).Invoke(p, new object[] { item }));
            // One log row whose SQL has the Succeed and ErrorMsg columns: the failure is recorded
            // as an error, with no content or image.
            Assert.Contains("Succeed,ErrorMsg", (string)Assert.Single(db.Rows)[0]); // logged as failed, not as sent
        }

        /// <summary>
        /// ss:Index is 1-based, so Index 2 places "b" in the second column and leaves the first as
        /// DBNull. The next cell has no index and follows in the third column. The header row A, B,
        /// C supplies the three columns, so Rows[0] is the second XML row.
        /// </summary>
        [Fact]
        public void ExcelXml_RowWithSkippedCell_KeepsValuesInTheirColumns()
        {
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            var doc = new XDocument(new XElement(ss + "Workbook", new XElement(ss + "Worksheet", new XElement(ss + "Table",
                new XElement(ss + "Row", new[] { "A", "B", "C" }.Select(h => new XElement(ss + "Cell", new XElement(ss + "Data", h)))),
                new XElement(ss + "Row", new XElement(ss + "Cell", new XAttribute(ss + "Index", 2), new XElement(ss + "Data", "b")),
                    new XElement(ss + "Cell", new XElement(ss + "Data", "c")))))));

            var row = FICUtility.LoadFromExcel(doc).Single().Rows[0];
            Assert.Equal(new object[] { DBNull.Value, "b", "c" }, row.ItemArray);
        }

        [Fact]
        public void FormatWithThePlaceholderTwice_BecomesExcelCode()
        {
            // Pins the exact Excel format text that ConvertFormatFromCSharpToExcel returns for a
            // Float cell when {0} appears twice.
            Assert.Equal("\"\"0.00\" and \"", ConvertFormat.ConvertFormatFromCSharpToExcel("{0} and {0}", CellDataType.Float));
        }

        /// <summary>
        /// Returns the test's fixed result for any query.
        /// </summary>
        private sealed class ResultProvider : ChartProvider
        {
            public ChartQueryResult Result;
            public override ChartQueryResult GetChartData(ChartQueryParam queryparam, string userIid, string languageCode) => Result;
        }

        /// <summary>
        /// Records each ExecSQL call as its SQL text followed by the parameter values. Every read
        /// throws.
        /// </summary>
        private sealed class LogDb : Zenlanix.Data.FIDbAccess
        {
            public System.Collections.Generic.List<object[]> Rows = new System.Collections.Generic.List<object[]>();
            public LogDb() : base("log") { }
            public override void ExecSQL(string sql, params object[] values) => Rows.Add(new object[] { sql }.Concat(values).ToArray());
            public override void TestConnection() { }
            public override System.Data.DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values) => throw new NotSupportedException();
            public override object GetRC1BySQL(string sql, params object[] values) => throw new NotSupportedException();
            protected override System.Data.IDataReader GetReaderBySQL(string sql, params object[] values) => throw new NotSupportedException();
            public override void BulkCopy(System.Data.IDataReader reader, string desttablename) => throw new NotSupportedException();
            public override void BulkCopy(System.Data.DataTable srctable, string desttablename) => throw new NotSupportedException();
        }
    }
}
