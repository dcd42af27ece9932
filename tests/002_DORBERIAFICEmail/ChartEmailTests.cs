/*
 * End-to-end checks of ChartProvider's mailing, driven through its private members by reflection.
 * The constructor installs a MailHost with a drawn logo. A Provider subclass returns a fixed chart
 * result, LogDb records the log SQL, and an SmtpSink on loopback catches the mail. Tests cover the
 * HTML body and images a chart mail carries, the log row written on success, the empty and failed
 * results that send nothing, which drawer each chart class gets, and when a schedule is due. The
 * host is set through the static FICHostEnvironment.SetHost, which ScheduleMailAndFormatTests also
 * uses. Both classes are therefore in one xUnit collection, so they never run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FI.FIC;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Email;
using FI.FIC.Models.Schedule;
using Xunit;
using Zenlanix.Chart.Drawer;
using FigureType = FI.FIC.Contracts.DataObjects.Chart.FigureType;

namespace Tests.FICEmail
{
    /// <summary>
    /// Shares the collection with the other class that replaces the global host.
    /// </summary>
    [Collection("FICHostEnvironment")]
    public class ChartEmailTests
    {
        const string Bar = "2EF390CC-AB7A-402B-8624-6B38ECCC1440", Line = "9A6CBBEA-9108-4FC1-9A2E-1411139F41CF",
            Pie = "18923B34-9288-4079-B16A-C04ED1E09A63", Gauge = "FD555BDE-8BAC-4F89-99CC-09C5D9C11F58",
            Scatter = "3E47D021-F7E6-42EC-96E3-C4626C7E176B", ColumnLine = "2254A334-3C12-4F1C-A12C-82FADA556BA4",
            Note = "VALRITRA_FIC_CLIENT_MODULES_RSUBSCRIBE_A017"; // the note's text resource (its key: no language files here)

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh host and a Sent
        /// count of zero.
        /// </summary>
        private readonly MailHost _host = new MailHost();

        /// <summary>
        /// Draws a 120x40 solid logo as PNG. The mail carries it at 180x60: scaled to 60 high, the
        /// factor 60/40 = 1.5 gives 180 wide.
        /// </summary>
        public ChartEmailTests()
        {
            using (var logo = new Bitmap(120, 40))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(logo)) g.Clear(Color.SteelBlue);
                logo.Save(ms, ImageFormat.Png);
                _host.Logo = ms.ToArray();
            }
            FICHostEnvironment.SetHost(_host);
        }

        /// <summary>The chart source is the seam: the provider draws and mails what it gets.</summary>
        private sealed class Provider : ChartProvider
        {
            /// <summary>
            /// Returned for any query, user and language, so the test alone decides what the
            /// provider draws.
            /// </summary>
            public ChartQueryResult Result;
            public override ChartQueryResult GetChartData(ChartQueryParam queryparam, string userIid, string languageCode) => Result;
        }

        /// <summary>Records the EmailScheduleLog rows the provider writes.</summary>
        private sealed class LogDb : Zenlanix.Data.FIDbAccess
        {
            /// <summary>
            /// One entry per ExecSQL call: the SQL text first, then its parameter values, so row[1]
            /// is the first parameter. Every reading member throws, so any read by the code under
            /// test fails the test.
            /// </summary>
            public List<object[]> Rows = new List<object[]>();
            public LogDb() : base("log") { }
            public override void ExecSQL(string sql, params object[] values) => Rows.Add(new object[] { sql }.Concat(values).ToArray());
            public override void TestConnection() { }
            public override DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values) => throw new NotSupportedException();
            public override object GetRC1BySQL(string sql, params object[] values) => throw new NotSupportedException();
            protected override IDataReader GetReaderBySQL(string sql, params object[] values) => throw new NotSupportedException();
            public override void BulkCopy(IDataReader reader, string desttablename) => throw new NotSupportedException();
            public override void BulkCopy(DataTable srctable, string desttablename) => throw new NotSupportedException();
        }

        private static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Puts the LogDb into the private dbAccess field before running DoLoadData, so the log
        /// rows land in memory. Reflection wraps any exception from DoLoadData in a
        /// TargetInvocationException.
        /// </summary>
        private static bool Send(Provider p, LogDb db, EmailScheduleItem item)
        {
            typeof(ChartProvider).GetField("dbAccess", Private).SetValue(p, db);
            return (bool)typeof(ChartProvider).GetMethod("DoLoadData", Private).Invoke(p, new object[] { item });
        }

        /// <summary>
        /// Custom is enabled with an empty JSON object as personal settings. hasDataSent chooses
        /// whether an empty result may still be mailed.
        /// </summary>
        private static EmailScheduleItem Item(bool hasDataSent = false) => new EmailScheduleItem
        {
            IID = "s1", UserIID = "u1", ChartIID = "c1", Subject = "Weekly sales", UserEmail = "ann@example.test", UserEmailIID = "e1",
            Schedule = new ScheduleItem { HasDataSent = hasDataSent, Custom = new ChartCustomization { Enabled = true, Personal = "{}" } },
        };

        /// <summary>
        /// The display text is the value's own ToString, so 62 shows as "62".
        /// </summary>
        private static DisplayData D(decimal v) => new DisplayData { Value = v, DisplayValue = v.ToString() };

        /// <summary>
        /// Gauge and Scatter get their own result types. Every other class IID, including Bar,
        /// Line, Pie, ColumnLine and unknown ones, gets a ChartResult with three months.
        /// </summary>
        private static ChartResultBase Chart(string classIid, bool crowded = false)
        {
            ChartResultBase chart;
            if (classIid == Gauge)
                chart = new GaugeResult
                {
                    Value = D(62), MinValue = 0, MaxValue = 100, SegmentValue = new[] { 50m, 80m }, Colors = new[] { "#DB443F", "#FF9A2E", "#A8D44F" },
                    Labels = new[] { 0m, 20m, 40m, 60m, 80m, 100m }.Select(D).ToArray(), UnitLabel = "%", GaugeColor = new FICColor(),
                };
            else if (classIid == Scatter)
                chart = new ScatterplotResult
                {
                    XCaption = "Hours", YCaption = "Cost", Target = new ScatterplotTarget[0],
                    Data = new[] { 1m, 2m, 3m, 4m }.SelectMany(x => new[] { ("North", "#DB443F", x * 10), ("South", "#4386D8", x * 7) }
                        .Select(s => new ScatterplotData { SeriesValue = s.Item1, SeriesText = s.Item1, Color = s.Item2, XValue = new DisplayDecimalData { Value = x, DisplayValue = x.ToString() }, YValue = new DisplayDecimalData { Value = s.Item3, DisplayValue = s.Item3.ToString() } })).ToArray(),
                };
            else
            {
                // Crowded is one series of 100, 0.1 and 0.1: in a pie the last two slices are each
                // about 0.1% of 100.2, side by side. Otherwise North is series 0 (a column on axis
                // 0) and South is series 1 (a line on axis 1).
                var values = crowded ? new[] { new[] { 100m, 0.1m, 0.1m } } : new[] { new[] { 12m, 30m, 21m }, new[] { 8m, 14m, 25m } };
                chart = new ChartResult
                {
                    XValues = new[] { new ChartResultX { Caption = "Month", Values = new[] { "Jan", "Feb", "Mar" }.Select((m, i) => new DisplayData { Value = i, DisplayValue = m }).ToArray() } },
                    Series = values.Select((v, i) => new Series
                    {
                        Caption = i == 0 ? "North" : "South", Color = i == 0 ? "DB443F" : "4386D8", YAxisType = i,
                        ColumnOrLine = i == 0 ? FigureType.Column : FigureType.Line, Values = v.Select(D).ToArray(),
                    }).ToArray(),
                };
            }
            // The angle brackets in Name test HTML escaping in the body. AsofTime is stored as
            // ticks.
            chart.IID = "c1"; chart.ClassIID = classIid; chart.Name = "Sales <by> month"; chart.Title = "Sales";
            chart.Pivots = new Pivot[0]; chart.HasData = true; chart.AsofTime = new DateTime(2024, 5, 6, 7, 8, 9).Ticks;
            return chart;
        }

        /// <summary>About how many pixels are within 40 of colour <paramref name="hex"/> in each channel.</summary>
        private static int Pixels(Bitmap image, string hex)
        {
            // Samples every second pixel in both directions, so each hit stands for a 2x2 block.
            // That is why the count is multiplied by 4. A pixel matches when each channel is
            // within 39 of the colour.
            var c = ColorTranslator.FromHtml(hex);
            var n = 0;
            for (var y = 0; y < image.Height; y += 2)
                for (var x = 0; x < image.Width; x += 2)
                {
                    var p = image.GetPixel(x, y);
                    if (Math.Abs(p.R - c.R) < 40 && Math.Abs(p.G - c.G) < 40 && Math.Abs(p.B - c.B) < 40) n++;
                }
            return 4 * n;
        }

        [Theory]
        [InlineData(Bar, false, "#4386D8", false)]      // bars, lines and slices take the palette: its first colour is 4386D8
        [InlineData(Line, false, "#4386D8", false)]
        [InlineData(Pie, false, "#4386D8", false)]
        [InlineData(Pie, true, "#4386D8", true)]        // two thin slices side by side: a label is left out, so the note is added
        [InlineData(Gauge, false, "#DB443F", false)]    // the first segment's colour
        [InlineData(Scatter, false, "#DB443F", false)]  // the first series' colour
        public void ChartEmail_DrawsTheChartAndMailsItWithTheHtmlBody(string classIid, bool crowded, string color, bool note)
        {
            // The sink listens on a free loopback port, and the host's SMTP port is pointed at it
            // before sending.
            using (var smtp = new SmtpSink())
            {
                _host.SmtpPort = smtp.Port;
                var db = new LogDb();
                var chart = Chart(classIid, crowded);

                // DoLoadData returns true when the mail has gone out.
                Assert.True(Send(new Provider { Result = new ChartQueryResult { Data = chart } }, db, Item()));

                // Blocks for up to 60 seconds until the sink has the DATA; null means no mail
                // arrived.
                var mail = smtp.Message;
                Assert.NotNull(mail);
                Assert.Contains("Subject: Weekly sales", mail);
                Assert.Contains("ann@example.test", mail);
                // The body is found by its text/html part header and decoded from its transfer
                // encoding.
                var html = Encoding.UTF8.GetString(SmtpSink.Part(mail, "text/html"));
                Assert.Contains("<img src=\"cid:logo\"", html);
                // The company name's ampersand is HTML-escaped in the header table.
                Assert.Contains("<td>Acme &amp; Sons</td>", html);
                Assert.Contains("<b>Sales &lt;by&gt; month</b>", html);
                Assert.Contains("As of 05/06/2024 07:08:09", html);
                // The chart image is inline and referenced by content ID img001. The same ID, in
                // angle brackets, finds its MIME part below.
                Assert.Contains("<p><img src=\"cid:img001\"/></p>", html);
                Assert.Contains("src=\"cid:powered\"", html);
                Assert.EndsWith("</body></html>", html.TrimEnd());
                // The note paragraph shows only for the crowded pie, where a slice label has to be
                // dropped.
                Assert.Equal(note, html.Contains("<p><b>" + Note + "</b></p>"));

                var img = SmtpSink.Part(mail, "<img001>");
                using (var chartImage = new Bitmap(new MemoryStream(img)))
                {
                    Assert.Equal(595, chartImage.Height);
                    Assert.True(chartImage.Width >= 842);
                    // More than 100 estimated pixels is more than 25 sampled hits in the expected
                    // colour.
                    Assert.True(Pixels(chartImage, color) > 100, "the chart is drawn in " + color);
                }
                using (var logo = new Bitmap(new MemoryStream(SmtpSink.Part(mail, "<logo>"))))
                    Assert.Equal(new Size(180, 60), logo.Size); // the host's logo, scaled to 60 high
                using (var powered = new Bitmap(new MemoryStream(SmtpSink.Part(mail, "<powered>"))))
                    Assert.Equal(new Size(100, 20), powered.Size); // the embedded placeholder PNG

                // the sent mail is logged as succeeded, with its body and the chart image
                var row = Assert.Single(db.Rows);
                // The logged SQL names the Succeed, Content and Image columns. The fourth
                // parameter is the body, with line ends normalised to LF, and the fifth is the
                // chart PNG in Base64.
                Assert.Contains("Succeed,Content,Image", (string)row[0]);
                Assert.Equal(html.TrimEnd().Replace("\r\n", "\n"), (string)row[4]);
                Assert.Equal(img, Convert.FromBase64String((string)row[5]));
            }
        }

        /// <summary>
        /// Four results that should not be mailed: a null result, a result with no data, an error
        /// code, and a chart with HasData false. The first three log one failed row with the
        /// message as its fourth parameter. The last is sent only with data, so nothing is logged.
        /// </summary>
        [Theory]
        [InlineData("null", false, "The data is null.")]
        [InlineData("no data", false, "There is no data in the result.")]
        [InlineData("error", false, "Chart failed")]
        [InlineData("empty chart, sent only with data", true, null)]
        public void EmptyOrFailedResult_SendsNoMail(string kind, bool hasDataSent, string logged)
        {
            var empty = (ChartResult)Chart(Bar);
            empty.HasData = false;
            var result = kind == "null" ? null
                : kind == "no data" ? new ChartQueryResult()
                : kind == "error" ? new ChartQueryResult { ErrorCode = 3, ErrorMessage = "Chart failed", Data = empty }
                : new ChartQueryResult { Data = empty };
            var db = new LogDb();

            // false: the schedule failed (and is retried); true: done, nothing to send
            Assert.Equal(logged == null, Send(new Provider { Result = result }, db, Item(hasDataSent)));

            // Sent counts every SendMail call, so zero proves no mail was even attempted. No sink
            // is needed here.
            Assert.Equal(0, _host.Sent);
            if (logged == null) Assert.Empty(db.Rows);
            else Assert.Equal(logged, Assert.Single(db.Rows)[4]); // ErrorMsg of the failed EmailScheduleLog row
        }

        /// <summary>
        /// Two extra class IIDs share the bar and line drawers, and an unknown IID falls back to
        /// the column drawer. Only ColumnLine sets IsColumnLine.
        /// </summary>
        [Theory]
        [InlineData(Bar, "BarChartDrawer")]
        [InlineData("f7233ba2-b13c-4062-9e68-f2ae102b2ed2", "BarChartDrawer")]
        [InlineData(Line, "LineChartDrawer")]
        [InlineData("04941378-D5B2-462A-8A5F-C92BC344F1F1", "LineChartDrawer")]
        [InlineData(Pie, "PieChartDrawer")]
        [InlineData(Gauge, "GaugeChartDrawer")]
        [InlineData(Scatter, "ScatterChartDrawer")]
        [InlineData(ColumnLine, "ColumnChartDrawer")]
        [InlineData("11111111-2222-3333-4444-555555555555", "ColumnChartDrawer")]
        public void EachChartTypeGetsItsDrawer(string classIid, string drawer)
        {
            // GetChartDrawer is private, so reflection calls it on a plain ChartProvider.
            var d = (GraphChartDrawer)typeof(ChartProvider).GetMethod("GetChartDrawer", Private).Invoke(new ChartProvider(), new object[] { Chart(classIid) });

            Assert.Equal(drawer, d.GetType().Name);
            Assert.Equal(classIid == ColumnLine, (d as ColumnChartDrawer)?.IsColumnLine == true);
            // Only the two-series ChartResult is checked. Its column/line types and axes come from
            // ColumnOrLine and YAxisType. The colour text DB443F has no '#' and becomes RGB 219,
            // 68, 63.
            if (d.Data.Series?.Length == 2 && classIid != Scatter)
            {
                // series: column / line, second one on the right axis
                Assert.Equal(new[] { Zenlanix.Chart.Drawer.Contracts.SeriesType.Column, Zenlanix.Chart.Drawer.Contracts.SeriesType.Line }, d.Data.Series.Select(s => s.SeriesType).ToArray());
                Assert.Equal(new[] { false, true }, d.Data.Series.Select(s => s.IsSecondAxis).ToArray());
                Assert.Equal(Color.FromArgb(219, 68, 63), d.Data.Series[0].Color);
            }
        }

        [Fact]
        public void ResultThatIsNoChart_GetsNoDrawer()
        {
            // A grid result has no chart drawer, so the lookup returns null.
            var grid = new GridResult { ClassIID = "10FDC141-4F5E-4EA8-AD69-1D1040CD3A5F", Pivots = new Pivot[0] };
            Assert.Null(typeof(ChartProvider).GetMethod("GetChartDrawer", Private).Invoke(new ChartProvider(), new object[] { grid }));
        }

        /// <summary>
        /// Each row calls the private CheckIt(item, last sent, now). DateTime.MinValue as the last
        /// send means the schedule has never run. The scheduled time itself is due, but three
        /// minutes later is not. With DayOfMonth 0, a month's last day is due and the day before it
        /// is not.
        /// </summary>
        [Theory]
        [InlineData(ScheduleFrequencies.Daily, "2024-05-06 01:00", true)]   // once a day at 01:00
        [InlineData(ScheduleFrequencies.Daily, "2024-05-06 01:03", false)]
        [InlineData(ScheduleFrequencies.Weekly, "2024-05-05 01:00", true)]  // a Sunday
        [InlineData(ScheduleFrequencies.Weekly, "2024-05-06 01:00", false)] // a Monday, not chosen
        [InlineData(ScheduleFrequencies.Monthly, "2024-02-29 01:00", true)] // day 0: the last day of the month
        [InlineData(ScheduleFrequencies.Monthly, "2024-02-28 01:00", false)]
        public void ScheduleIsDueOnItsDaysAndTime(ScheduleFrequencies frequency, string now, bool due)
        {
            // OcurrsOnceAt's date differs from every polled day, so only its time of day can make
            // the schedule due.
            var item = new ScheduleItem { Frequency = frequency, DayOfMonth = 0, StartDate = new DateTime(2024, 1, 1) };
            item.Daily.OcurrsOnceAt = new DateTime(2000, 1, 1, 1, 0, 0);
            var at = DateTime.Parse(now, System.Globalization.CultureInfo.InvariantCulture);

            Assert.Equal(due, (bool)typeof(ChartProvider).GetMethod("CheckIt", Private).Invoke(new ChartProvider(), new object[] { item, DateTime.MinValue, at }));
        }
    }
}
