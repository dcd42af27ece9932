/*
 * Draws a line chart onto a given image, using base-class helpers for the title, axes and legend.
 * It shrinks the available height band by band and moves the origin to the plot's bottom-left
 * corner. It then draws each series as connected runs of points, breaking the line wherever a
 * value is missing, with optional dot markers. Each series' colour comes from its position in
 * Data.Series.
 */
using Zenlanix.Chart.Drawer.Contracts;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Zenlanix.Chart.Drawer
{
    public class LineChartDrawer : GraphChartDrawer
    {
        public override bool DrawChart(Image image)
        {
            float width = image.Width;
            float height = image.Height;
            using (var g = CreateGraphics(image))
            {
                height -= DrawTitle(g, Data.Title);
                g.TranslateTransform(0, Definitions.PADDING_BORDER);
                height -= Definitions.PADDING_BORDER;
                var font = new Font(Definitions.DEFAULT_FONT, Definitions.AXIS_FONT_SIZE);
                // max is the returned count handed to CreateYAxis; the value range comes back
                // through minAxis and maxAxis.
                var max = GetMaxAxisY(out var minAxis, out var maxAxis);
                var yAxis = CreateYAxis(g, font, minAxis, maxAxis, max, out var yLabelWidth, 0f);

                var xAxis = CreateXAxis(g, font, Data.XAxis.Length, out var xAxisHeight, Data.XInclinedValue);

                // The x axis band is used uncapped here, and no right margin is reserved for a
                // second axis.
                var innerHeight = height - xAxisHeight - Definitions.PADDING_BORDER;

                if (Data.ShowLegend && Data.Series.Length > 1)
                {
                    innerHeight -= DrawLegend(g, font, width, height, (g2, brush, x, y) =>
                    {
                        var pen = new Pen(brush, Definitions.PEN_WIDTH);
                        y += Definitions.LEGEND_SIZE / 2;
                        g2.DrawLine(pen, x, y, x + Definitions.LEGEND_SIZE, y);
                        x += Definitions.LEGEND_SIZE / 2;
                        g2.FillEllipse(pen.Brush, x - 3, y - 3, 6, 6);
                    });
                }

                // The plot starts right of the y labels. The translate below puts its bottom-left
                // at the origin, so plotted y values are negative going up.
                var innerRect = new RectangleF(yLabelWidth, 0, width - yLabelWidth - Definitions.PADDING_BORDER, innerHeight);
                g.TranslateTransform(innerRect.X, innerRect.Height);

                DrawYAxis(g, font, Data.YLabel, yAxis, innerRect);
                var columnWidth = DrawXAxis(g, font, Data.XLabel, xAxis, innerRect, xAxisHeight, Data.XInclinedValue);

                g.DrawLines(Pens.Black, new[]
                {
                    new PointF(0, -innerRect.Height),
                    new PointF(0, 0),
                    new PointF(innerRect.Width, 0),
                });

                for (var pos = 0; pos < Data.Series.Length; pos++)
                {
                    var points = new List<PointF>();
                    var linePoints = new List<PointF>();
                    var color = Definitions.COLORS[pos % Definitions.COLORS.Length];
                    var brush = new SolidBrush(color);
                    var pen = new Pen(color, Definitions.PEN_WIDTH);
                    var serie = Data.Series[pos];
                    for (var xPos = 0; xPos < serie.DataPoints.Length; xPos++)
                    {
                        var point = serie.DataPoints[xPos];

                        // A null Y closes the current run. Runs of two or more points are drawn,
                        // while all points go to points, so isolated ones still get a marker when
                        // DisplayDataPoints is set.
                        if (!point.Y.HasValue)
                        {
                            points.AddRange(linePoints);
                            if (linePoints.Count > 1)
                            {
                                DrawPoints(g, pen, linePoints, serie.SeriesType== SeriesType.SmoothLine);
                            }
                            linePoints.Clear();
                        }
                        else
                        {
                            // x is the slot centre. y maps maxAxis to the x axis and minAxis to
                            // the plot top, e.g. minAxis 100, maxAxis 0, height 300: Y 50 is drawn
                            // at −150.
                            var x = columnWidth * (xPos + 0.5f);
                            var yMultiplier = innerRect.Height / (minAxis - maxAxis);
                            var y = (point.Y.Value - maxAxis) * yMultiplier;
                            linePoints.Add(new PointF(x, (float)-y));

                        }


                    }

                    // Flushes the last run, which no null value closed.
                    points.AddRange(linePoints);
                    if (linePoints.Count > 1)
                    {
                        DrawPoints(g, pen, linePoints, serie.SeriesType == SeriesType.SmoothLine);
                    }

                    if (Data.DisplayDataPoints)
                    {
                        foreach (var point in points)
                        {
                            g.FillEllipse(pen.Brush, point.X - 4, point.Y - 4, 8, 8);
                        }
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Draws the run as a cardinal spline for smooth lines or as straight segments, then clears
        /// the list for the next run.
        /// </summary>
        private void DrawPoints(Graphics g, Pen pen, List<PointF> points, bool curve)
        {
            if (curve)
            {
                g.DrawCurve(pen, points.ToArray());
            }
            else
            {
                g.DrawLines(pen, points.ToArray());
            }
            points.Clear();
        }
    }
}
