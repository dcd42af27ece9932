using System.Drawing;
using System.Linq;
using Xunit;
using Zenlanix.Chart.Drawer;
using Zenlanix.Chart.Drawer.Contracts;
using static Tests.ChartDrawer.ChartImage;

namespace Tests.ChartDrawer
{
    /// <summary>The axis and scale rules every drawer takes from GraphChartDrawer.</summary>
    public class AxisRulesTests
    {
        private class Probe : GraphChartDrawer
        {
            public override bool DrawChart(Image image) => true;

            public (float Max, float Min, int Count) AxisY(bool noZero = false, SeriesType? type = null, DataTarget[] targets = null)
            {
                var n = GetMaxAxisY(out var max, out var min, noZero, type, targets);
                return (max, min, n);
            }

            public (float Max, float Min, int Count) AxisX(DataTarget[] targets = null)
            {
                var n = GetMaxAxisX(out var max, out var min, targets);
                return (max, min, n);
            }

            public AxisItem[] LabelsY(double max, double min, int count, out float padding)
            {
                using (var g = Graphics.FromImage(new Bitmap(10, 10)))
                    return CreateYAxis(g, new Font(Definitions.DEFAULT_FONT, Definitions.AXIS_FONT_SIZE), max, min, count, out padding);
            }
        }

        private static Probe With(params DataSeries[] series) => new Probe { Data = new ChartData { Series = series } };

        [Theory]
        [InlineData(new double[] { 10, 20, 30 }, 30, 0, 6)]   // from the smallest value up in quarters of the top: 32.5 -> 30
        [InlineData(new double[] { 0, 37 }, 40, 0, 8)]        // rounded up to one significant digit; span 40 in 8 steps
        [InlineData(new double[] { 100, -30 }, 100, -50, 6)]  // negative side widened so zero falls on a division
        [InlineData(new double[] { -10, -40 }, 0, -40, 8)]    // all negative: zero stays the top
        [InlineData(new double[] { 0.5, 2 }, 2, 0, 5)]        // a span under 6 gets 5 divisions
        [InlineData(new double[] { 5, 5 }, 5, 0, 5)]
        public void MaxAxisY_RoundsTheValueRange(double[] values, float max, float min, int count)
        {
            var s = Series("s", values.Select(v => (double?)v).ToArray());
            Assert.Equal((max, min, count), With(s).AxisY());
        }

        [Fact]
        public void MaxAxisY_EmptyOrNoValues_IsZeroToOne()
        {
            Assert.Equal((1f, 0f, 1), With().AxisY());
            Assert.Equal((1f, 0f, 1), With(Series("s", null, null)).AxisY());
        }

        [Fact]
        public void MaxAxisY_StackSeries_SumsPositivesAndNegativesPerPoint()
        {
            var a = Series("a", 10, 20);
            var b = Series("b", 15, -5);
            a.SeriesType = b.SeriesType = SeriesType.Stack;
            // Sums 25 / 20 above zero and -5 below: top 30, bottom -6 (one sixth of 30).
            Assert.Equal((30f, -6f, 6), With(a, b).AxisY());
            // The same values unstacked span only 20 / -5.
            a.SeriesType = b.SeriesType = SeriesType.Column;
            Assert.Equal((20f, -10f, 6), With(a, b).AxisY());
        }

        [Fact]
        public void MaxAxisY_WithType_UsesOnlyThatAxisSeries_AndTargetsWidenIt()
        {
            var columns = Series("c", 10, 20);
            var line = Series("l", 100, 200);
            line.IsSecondAxis = true;
            var probe = With(columns, line);
            Assert.Equal(20f, probe.AxisY(type: SeriesType.Column).Max);
            Assert.Equal(200f, probe.AxisY(type: SeriesType.Line).Max);
            Assert.Equal(200f, probe.AxisY().Max);

            var targets = new[]
            {
                new DataTarget { AxisType = AxisType.AxisY, Value = 50 },
                new DataTarget { AxisType = AxisType.AxisX, Value = 500 },
            };
            // 10..50 stepped from 10 in quarters of 50 passes 50 at 60.
            Assert.Equal(60f, With(columns).AxisY(targets: targets).Max);
        }

        [Fact]
        public void MaxAxisY_NoZero_StartsFromTheValuesNotZero()
        {
            // The scatter drawer's mode: the bottom is stepped down from the top value in
            // quarter-of-top steps, 40 -> 30 -> 20 -> 10, and then rounded.
            var s = Series("s", 12, 40);
            Assert.Equal((40f, 10f, 6), With(s).AxisY(noZero: true));
        }

        [Fact]
        public void MaxAxisX_SpansTheXValues_AndTargets()
        {
            var s = new DataSeries { DataPoints = new[] { new DataPoint { X = 1 }, new DataPoint { X = 9 } } };
            Assert.Equal((9f, 1f, 8), With(s).AxisX());
            Assert.Equal((9f, -5f, 7), With(s).AxisX(new[] { new DataTarget { AxisType = AxisType.AxisX, Value = -5 }, new DataTarget { AxisType = AxisType.AxisY, Value = 50 } }));
            // A single X is widened down to zero, or to one below when it is not positive.
            var one = new DataSeries { DataPoints = new[] { new DataPoint { X = 5 } } };
            Assert.Equal((5f, 0f, 5), With(one).AxisX());
            one.DataPoints[0].X = -3;
            Assert.Equal((-3f, -4f, 1), With(one).AxisX());
        }

        [Fact]
        public void CreateYAxis_LabelsFromMaxDownToMin_WithDefaultFormat()
        {
            var probe = With();
            var axis = probe.LabelsY(4000, 0, 4, out var padding);
            Assert.Equal(new[] { "4,000", "3,000", "2,000", "1,000", "0" }, axis.Select(a => a.Label));
            Assert.Equal(new[] { 4000.0, 3000, 2000, 1000, 0 }, axis.Select(a => a.Value));
            Assert.True(padding >= 46);

            probe.Data.YAxisFormat = "{0:0.0}%";
            Assert.Equal("2.5%", probe.LabelsY(5, 0, 2, out padding)[1].Label);
        }
    }
}
