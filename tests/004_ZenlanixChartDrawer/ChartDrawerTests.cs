/*
 * Draws small charts with each drawer into bitmaps and checks what was painted using ChartImage's
 * helpers: exact-colour counts, bounding boxes, solid blocks and mean rows. Each test builds its
 * chart data directly and draws at a fixed size. Shapes are compared relatively, as length ratios
 * within tolerances or as positions of one shape against another, rather than as exact pixel
 * coordinates. Series and category colours are expected to come from the first entries of
 * Definitions.COLORS in index order. Only pixels matching a colour exactly are counted, so
 * antialiased edges are left out.
 */
using System.Drawing;
using System.Linq;
using Xunit;
using Zenlanix.Chart.Drawer;
using Zenlanix.Chart.Drawer.Contracts;
using static Tests.ChartDrawer.ChartImage;

namespace Tests.ChartDrawer
{
    public class ChartDrawerTests
    {
        /// <summary>
        /// The first three palette colours, which the tests need to differ from each other and from
        /// the other colours used.
        /// </summary>
        private static readonly Color C0 = Definitions.COLORS[0], C1 = Definitions.COLORS[1], C2 = Definitions.COLORS[2];

        /// <summary>
        /// Draws onto a blank bitmap of the given size and fails the test if DrawChart returns
        /// false.
        /// </summary>
        private static Bitmap Draw(GraphChartDrawer drawer, int width, int height)
        {
            var bmp = new Bitmap(width, height);
            Assert.True(drawer.DrawChart(bmp));
            return bmp;
        }

        [Fact]
        public void BarChart_DrawsOneBarPerValue_ColouredBySeries_LengthByValue()
        {
            var drawer = new BarChartDrawer
            {
                Data = new ChartData
                {
                    Title = "Bars",
                    XAxis = Categories("a", "b", "c"),
                    Series = new[] { Series("s0", 10, 20, 30), Series("s1", 30, null, 10) },
                }
            };
            var bmp = Draw(drawer, 600, 400);

            // DrawChart(Image) draws into the given bitmap and should leave its size unchanged.
            Assert.Equal(new Size(600, 400), bmp.Size);
            // Several series: every bar takes its series' colour, none the third palette colour.
            Assert.Equal(0, Count(bmp, C2));
            var s0 = Blocks(bmp, C0, byRow: true);
            var s1 = Blocks(bmp, C1, byRow: true);
            // Categories run bottom-up, so the blocks read top-down are c, b, a.
            Assert.Equal(3, s0.Count);
            Assert.Equal(2, s1.Count); // the missing value draws no bar
            // Bar length follows the value. s0's blocks read c(30), b(20), a(10), giving ratios of
            // 3 and 2. s1 has c(10) and a(30), so s1[1] matches s0[0] at 30.
            Assert.InRange(s0[0].Length / (double)s0[2].Length, 2.9, 3.1);
            Assert.InRange(s0[1].Length / (double)s0[2].Length, 1.9, 2.1);
            Assert.InRange(s1[1].Length / (double)s0[0].Length, 0.95, 1.05);
            // Series 0 sits above series 1 within a category.
            Assert.True(s0[0].Start < s1[0].Start);
        }

        [Fact]
        public void ColumnChart_SingleSeries_ColoursEachCategory_HeightByValue_NegativeBelowZero()
        {
            var drawer = new ColumnChartDrawer
            {
                Data = new ChartData
                {
                    XAxis = Categories("a", "b", "c"),
                    Series = new[] { Series("s0", 20, 40, -20) },
                }
            };
            var bmp = Draw(drawer, 600, 400);

            // With a single series each category takes its own palette colour: a C0, b C1, c C2.
            var a = Bounds(bmp, C0);
            var b = Bounds(bmp, C1);
            var c = Bounds(bmp, C2);
            Assert.True(a.Right < b.Left && b.Right < c.Left);
            // b is 40 against a's 20, a ratio of 2. c is -20, the same height as a, a ratio of 1.
            Assert.InRange(b.Height / (double)a.Height, 1.9, 2.1);
            Assert.InRange(c.Height / (double)a.Height, 0.9, 1.1);
            // Positive columns stand on the zero line, the negative one hangs from it.
            Assert.InRange(c.Top - a.Bottom, -1, 1);
            // c's top meets a's bottom, and b's bottom matches a's, within a pixel of the zero
            // line.
            Assert.InRange(b.Bottom - a.Bottom, -1, 1);
        }

        [Fact]
        public void LineChart_DrawsEachSeriesInItsColour_BreaksLineAtMissingValue()
        {
            var drawer = new LineChartDrawer
            {
                Data = new ChartData
                {
                    XAxis = Categories("a", "b", "c"),
                    Series = new[] { Series("up", 10, 20, 30), Series("down", 30, 20, 10), Series("gaps", 5, null, 25) },
                    DisplayDataPoints = true,
                }
            };
            var bmp = Draw(drawer, 600, 400);

            Assert.Equal(new Size(600, 400), bmp.Size);
            var up = Bounds(bmp, C0);
            var down = Bounds(bmp, C1);
            var gaps = Bounds(bmp, C2);
            Assert.True(up.Width > 300 && up.Height > 100);
            // Same categories and value span: the two lines cover the same box.
            Assert.Equal(up, down);
            // MeanY is sampled a few pixels inside each end so the five-column window stays on the
            // line. Screen y grows downward, so a rising line has a larger mean row on the left.
            Assert.True(MeanY(bmp, C0, up.Left + 4) > MeanY(bmp, C0, up.Right - 5));
            Assert.True(MeanY(bmp, C1, up.Left + 4) < MeanY(bmp, C1, up.Right - 5));
            // Values 5 and 25 sit lower than 10 and 30 on the same axis.
            Assert.True(gaps.Bottom > up.Bottom && gaps.Top > up.Top);
            // The gap at b leaves only the two end markers, no line between them.
            Assert.Equal(up.Left, gaps.Left);
            Assert.Equal(up.Right, gaps.Right);
            // No C2 pixel midway means no segment was drawn across the missing middle value.
            Assert.True(double.IsNaN(MeanY(bmp, C2, (up.Left + up.Right) / 2)));
        }

        [Fact]
        public void PieChart_DrawsSlicesClockwiseFromRight_DoughnutLeavesCentreWhite()
        {
            var series = Series("p", 1, 1, 2);
            // A point's own Color replaces the palette colour for its slice, which is why no C2
            // pixel should appear.
            series.DataPoints[2].Color = Color.Purple;
            var drawer = new PieChartDrawer { Data = new ChartData { Series = new[] { series }, Doughnut = 1 } };
            var bmp = Draw(drawer, 600, 400);

            // Centre (300, 200), radius min(600, 400) / 2 - 80 = 120; the hole is 80% of it.
            Assert.True(Is(bmp.GetPixel(376, 276), C0));          // 0..90 degrees, lower right
            // The values 1, 1, 2 make slices of 90, 90 and 180 degrees. Each probe lies between
            // the hole edge (0.8 × 120 = 96 px) and the rim; for example (376, 276) is about 107.5
            // px from the centre at 45 degrees.
            Assert.True(Is(bmp.GetPixel(224, 276), C1));          // 90..180, lower left
            Assert.True(Is(bmp.GetPixel(300, 92), Color.Purple)); // 180..360, upper half, own colour
            Assert.True(Is(bmp.GetPixel(300, 200), Color.White));
            Assert.True(Is(bmp.GetPixel(360, 200), Color.White));
            Assert.Equal(0, Count(bmp, C2));
        }

        [Fact]
        public void PieChart_SliceTooCloseToLastLabel_GetsNoLabel_AndDrawReturnsFalse()
        {
            // Each 0.1 slice is about 0.1 / 100.2 × 360 ≈ 0.36 degrees wide, so neighbouring
            // labels would almost coincide. The test expects DrawChart to return false.
            var drawer = new PieChartDrawer { Data = new ChartData { Series = new[] { Series("p", 100, 0.1, 0.1) } } };
            Assert.False(drawer.DrawChart(new Bitmap(600, 400)));
        }

        [Fact]
        public void GaugeChart_DrawsSegments_PointerTakesColourOfSegmentHoldingValue()
        {
            GaugeChartData Gauge(double value) => new GaugeChartData
            {
                Title = "Gauge",
                UnitLabel = "%",
                Value = value,
                DisplayValue = value + "%",
                GaugeColor = Color.Blue,
                MinValue = 0,
                MaxValue = 100,
                SegmentValue = new double[] { 30, 70 },
                Colors = new[] { Color.Green, Color.Yellow, Color.Red },
                Labels = new[] { "0", "20", "40", "60", "80", "100" },
            };
            // With segments at 30 and 70, the value 10 falls in the green segment and 50 in the
            // yellow one.
            var low = Draw(new GaugeChartDrawer { Data = Gauge(10) }, 640, 420);
            var mid = Draw(new GaugeChartDrawer { Data = Gauge(50) }, 640, 420);

            Assert.Equal(new Size(640, 420), low.Size);
            // The three arcs: green 0..30 on the left, yellow 30..70 on top, red 70..100 on the right.
            var green = Bounds(mid, Color.Green);
            var yellow = Bounds(mid, Color.Yellow);
            var red = Bounds(mid, Color.Red);
            // The 2 px slack allows the arcs to touch or overlap slightly where they meet.
            Assert.True(green.Right <= yellow.Left + 2 && yellow.Right <= red.Left + 2);
            Assert.True(yellow.Top < green.Top && yellow.Top < red.Top);
            // The pointer adds its colour: green at 10, yellow at 50; red is the same in both.
            Assert.True(Count(low, Color.Green) > Count(mid, Color.Green) + 200);
            // The pointer must add over 200 pixels of its segment's colour. Red, which holds
            // neither value, may differ by only 20 pixels.
            Assert.True(Count(mid, Color.Yellow) > Count(low, Color.Yellow) + 200);
            Assert.InRange(Count(low, Color.Red) - Count(mid, Color.Red), -20, 20);
        }

        [Fact]
        public void ScatterChart_PlacesPointsByXAndY_DrawsTargetLine()
        {
            var drawer = new ScatterChartDrawer
            {
                Data = new ScatterChartData
                {
                    Series = new[]
                    {
                        new DataSeries { Name = "lo", Color = Color.Green, SeriesShape = SeriesShape.Square, DataPoints = new[] { new DataPoint { X = 1, Y = 1 } } },
                        new DataSeries { Name = "hi", Color = Color.Blue, DataPoints = new[] { new DataPoint { X = 9, Y = 9 }, new DataPoint { X = 5, Y = 3 } } },
                    },
                    Targets = new[] { new DataTarget { AxisType = AxisType.AxisY, Value = 5, Visible = true, Color = Color.Magenta, Caption = "t", DisplayValue = "5" } },
                }
            };
            var bmp = Draw(drawer, 600, 400);

            var lo = Bounds(bmp, Color.Green);
            var hi = Bounds(bmp, Color.Blue);
            // Magenta is read as bands of rows, which isolates the horizontal target line.
            var target = Blocks(bmp, Color.Magenta, byRow: true);
            // The square marker is 8x8; the two circles span x 5..9 and y 3..9.
            Assert.InRange(lo.Width, 8, 9);
            // The lo marker is 8 px wide, with one pixel allowed for rounding. It sits left of hi
            // and, with y growing downward, below it.
            Assert.True(lo.Right < hi.Left && lo.Top > hi.Bottom);
            Assert.True(hi.Width > 200 && hi.Height > 150);
            // The target at y = 5 runs across the plot between the points at 3 and 9.
            Assert.Single(target);
            // One magenta band longer than 500 of the 600 px means the line crosses almost the
            // whole width.
            Assert.True(target[0].Length > 500);
            // Its row lies between the rows of y = 9 and y = 3, as y = 5 should.
            Assert.InRange(target[0].Start, hi.Top, hi.Bottom);
        }

        [Fact]
        public void ColumnChart_TwoStackSeries_ShareOneColumnPerCategory()
        {
            var a = Series("a", 10);
            var b = Series("b", 20);
            a.SeriesType = b.SeriesType = SeriesType.Stack;
            var drawer = new ColumnChartDrawer { Data = new ChartData { XAxis = Categories("x"), Series = new[] { a, b } } };
            var bmp = Draw(drawer, 600, 400);

            var lower = Bounds(bmp, C0);
            var upper = Bounds(bmp, C1);
            // Both stacked parts share the same x extent. The lower part's top meets the upper
            // part's bottom. The upper part is twice the height (20 against 10).
            Assert.Equal(lower.Left, upper.Left);
            Assert.Equal(lower.Right, upper.Right);
            Assert.InRange(lower.Top - upper.Bottom, -1, 1);
            Assert.InRange(upper.Height / (double)lower.Height, 1.9, 2.1);
        }

        [Fact]
        public void ColumnChart_ColumnLine_DrawsSecondAxisLineOnItsOwnScale_OtherwiseNoLine()
        {
            ChartData Data()
            {
                var line = Series("l", 100, 200);
                line.SeriesType = SeriesType.Line;
                line.IsSecondAxis = true;
                return new ChartData { XAxis = Categories("a", "b"), Series = new[] { Series("c", 10, 20), line } };
            }
            // IsColumnLine draws the Line-typed, second-axis series as a line in the next palette
            // colour.
            var bmp = Draw(new ColumnChartDrawer { Data = Data(), IsColumnLine = true }, 600, 400);

            // The line takes the colour after the columns'; 200 tops its own axis as 20 tops the
            // columns' axis.
            var columns = Blocks(bmp, C0, byRow: false);
            var line = Bounds(bmp, C1);
            Assert.Equal(2, columns.Count);
            // 200 on the line's own axis reaches the same height as 20 on the columns' axis,
            // within 3 px.
            Assert.InRange(line.Top - Bounds(bmp, C0).Top, -3, 3);
            // 100 then 200 rises, so the left end's mean row is the larger.
            Assert.True(MeanY(bmp, C1, line.Left + 4) > MeanY(bmp, C1, line.Right - 5));

            bmp = Draw(new ColumnChartDrawer { Data = Data() }, 600, 400);
            // Without IsColumnLine, no C1 pixel appears, so the line series is drawn in no form.
            Assert.Equal(0, Count(bmp, C1));
        }

        [Fact]
        public void ColumnChart_SizesCanvas_AtLeastA4_WiderWhenColumnsWouldBeThin()
        {
            var drawer = new ColumnChartDrawer { Data = new ChartData { XAxis = Categories("a"), Series = new[] { Series("s", 1) } } };
            // Even when asked for 100x100, the drawer returns an A4-sized canvas and sets ok.
            var image = drawer.DrawChart(out var ok, 100, 100);
            Assert.True(ok);
            Assert.Equal(new Size(Definitions.A4_WIDTH, Definitions.A4_HEIGHT), image.Size);

            // 60 categories x (3 series + 1 gap) = 240 slots of at least 10 px, plus the y labels.
            var labels = Enumerable.Range(0, 60).Select(i => "c" + i).ToArray();
            var values = Enumerable.Range(0, 60).Select(i => (double?)i).ToArray();
            // 60 categories with three series each need 240 slots of at least 10 px, which is more
            // than 1000 px.
            drawer.Data = new ChartData { XAxis = Categories(labels), Series = new[] { Series("a", values), Series("b", values), Series("c", values) } };
            image = drawer.DrawChart(out ok, 1000, 700);
            Assert.True(ok);
            Assert.Equal(700, image.Height);
            // Only the width grows: 2400 px of slots plus 38 to 98 px for the y-axis labels. The
            // height stays at the requested 700.
            Assert.InRange(image.Width, 2400 + 38, 2400 + 38 + 60);
        }
    }
}
