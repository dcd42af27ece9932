/*
 * Regression tests for five cases: chart drawers given degenerate data, a binary round trip of a
 * data table with a short row, a remote client whose first server fails mid-reply, and unit
 * numbers passed through JSON and culture-neutral text. The chart tests draw into fresh bitmaps
 * and only check that drawing returns or finishes. The wire test plugs a fake transfer channel
 * into a two-server client, so no network is used.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlanix.Chart.Drawer;
using Zenlanix.Chart.Drawer.Contracts;
using Zenlanix.Data;
using Zenlanix.ServiceModel;
using Zenlanix.Standard;
using Zenlanix.Standard.Units;
using static Tests.ChartDrawer.ChartImage;

namespace Tests.ChartDrawer
{
    public class DrawerEdgeCaseAndWireTests
    {
        [Fact]
        public void ScatterChart_SeriesWithoutPoints_DrawsInsteadOfHanging()
        {
            var drawer = new ScatterChartDrawer
            {
                Data = new ScatterChartData { Series = new[] { new DataSeries { Name = "empty", DataPoints = new DataPoint[0] } }, Targets = new DataTarget[0] }
            };
            // Drawing runs on a pool thread, so an endless loop over the empty point array shows
            // up as a failed wait after 20 seconds instead of blocking the whole test run.
            var draw = Task.Run(() => drawer.DrawChart(new Bitmap(600, 400)));
            Assert.True(draw.Wait(TimeSpan.FromSeconds(20)), "the drawer hangs");
        }

        [Fact]
        public void ColumnLineChart_OnlyLineSeries_Draws()
        {
            // With IsColumnLine set and the only series marked as a line, there is no column
            // series at all, yet the drawer must still lay out both categories and draw the line.
            var line = Series("l", 10, 20);
            line.SeriesType = SeriesType.Line;
            var drawer = new ColumnChartDrawer { Data = new ChartData { XAxis = Categories("a", "b"), Series = new[] { line } }, IsColumnLine = true };
            var bmp = new Bitmap(600, 400);
            Assert.True(drawer.DrawChart(bmp));
            // More than 100 matches of the first palette colour show that the line was actually
            // painted, not merely that DrawChart returned true.
            Assert.True(Count(bmp, Definitions.COLORS[0]) > 100);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GaugeChart_NoneOrFewerThanSixLabels_Draws(bool threeLabels)
        {
            // The false case passes null labels and the true case three, both fewer than six.
            // Segments at 30 and 70 split the 0 to 100 range into three bands, one per colour.
            var labels = threeLabels ? new[] { "0", "50", "100" } : null;
            var data = new GaugeChartData
            {
                Value = 50, DisplayValue = "50", GaugeColor = Color.Blue, MinValue = 0, MaxValue = 100,
                SegmentValue = new double[] { 30, 70 }, Colors = new[] { Color.Green, Color.Yellow, Color.Red }, Labels = labels,
            };
            Assert.True(new GaugeChartDrawer { Data = data }.DrawChart(new Bitmap(640, 420)));
        }

        [Fact]
        public void DataTable_RowShorterThanColumns_KeepsFollowingRowsInBinary()
        {
            var t = new FIDataTable();
            t.AddColumn("n", FIDataTableColumnTypes.Int32);
            t.AddColumn("s", FIDataTableColumnTypes.String);
            // This row supplies one value for two columns. After the binary round trip it is
            // expected back padded with null, and the next row must keep its own values rather
            // than being shifted.
            t.Rows.Add(new object[] { 1 });
            t.Rows.Add(new object[] { 2, "b" });

            var r = Tests.ZenlanixCore.ServiceModelSerializationTests.RoundTrip(t, DataTransFormat.Binary);

            Assert.Equal(new object[] { 1, null }, r.Rows[0]);
            Assert.Equal(new object[] { 2, "b" }, r.Rows[1]);
        }

        // The first server writes part of a reply and fails; the second answers in full.
        private sealed class FailOnceChannel : TransferChannelBase
        {
            /// <summary>
            /// Counts calls across every post variant, since each one ends in PostNormal. The first
            /// call fails and every later one succeeds.
            /// </summary>
            int _calls;
            public FailOnceChannel() : base("http://unused/") { }
            protected override void PostNormal(byte[] buffer, Stream receiver)
            {
                if (_calls++ == 0)
                {
                    // Some bytes reach the receiver before the failure. The client must discard
                    // them before trying the next server, or the second reply would be read after
                    // them.
                    receiver.Write(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, 0, 7);
                    throw new IOException("connection reset");
                }
                var reply = new NetResponse { Result = "ok" }.Serialize();
                receiver.Write(reply, 0, reply.Length);
            }
            /// <summary>
            /// The async and block variants all route to PostNormal, so they share the one counter.
            /// </summary>
            protected override Task PostNormalAsync(byte[] buffer, Stream receiver) { PostNormal(buffer, receiver); return Task.CompletedTask; }
            protected override void PostWithBlock(byte[] buffer, Stream receiver) => PostNormal(buffer, receiver);
            protected override Task PostWithBlockAsync(byte[] buffer, Stream receiver) => PostNormalAsync(buffer, receiver);
            /// <summary>
            /// These calls never reach a GET, so both GET overrides throw.
            /// </summary>
            protected override byte[] GetBytesFromServer(string url, TimeSpan timeout) => throw new NotSupportedException();
            protected override Task<byte[]> GetBytesFromServerAsync(string url, TimeSpan timeout) => throw new NotSupportedException();
        }

        private sealed class TwoServerClient : Zenlanix.Standard.RemoteClientBase
        {
            public TwoServerClient() : base(new[] { "http://a/", "http://b/" }, new FailOnceChannel()) { }
            protected override string ServiceTypeClassName => "Fleet.TestService";
            public object Call() => Invoke_("Echo");
            public Task<object> CallAsync() => InvokeAsync_("Echo");
        }

        [Fact]
        public void RemoteClient_PartialReplyOfFailedServer_IsDroppedBeforeNextServer()
        {
            // Each assertion builds a new client and with it a new channel, so the sync and async
            // paths each meet a fresh failure on their first server.
            Assert.Equal("ok", new TwoServerClient().Call());
            Assert.Equal("ok", new TwoServerClient().CallAsync().Result);
        }

        [Fact]
        public void Units_JsonRoundTrip_PluralMetres_InvariantText()
        {
            var d = JsonSerializer.Deserialize<DistanceNumber>(JsonSerializer.Serialize(new DistanceNumber(DistanceUnits.Metres, 500)));
            Assert.Equal((DistanceUnits.Metres, 500d), (d.Unit, d.Value));

            // The plural spelling "metres" is expected to parse to metres per second.
            Assert.Equal(SpeedUnits.MetersPerSecond, new SpeedNumber("metres", 3).Unit);

            // The culture is switched to German, where the decimal separator is a comma, to show
            // that ToString with the invariant culture ignores the thread culture. The finally
            // block restores the culture for later tests on this thread.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", new SpeedNumber(SpeedUnits.KPH, 1.5).ToString(CultureInfo.InvariantCulture));
                Assert.Equal("1.5", new DistanceNumber(DistanceUnits.Metres, 1.5).ToString(CultureInfo.InvariantCulture));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
