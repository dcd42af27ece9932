/*
 * Renders a column chart, optionally with line series drawn over it, onto a GDI+ image. The sizing
 * overload measures on a throwaway bitmap and widens the canvas until each column slot reaches a
 * minimum width. It then creates the final bitmap and passes it to the image overload. That
 * overload lays out the title, axes, legend and plot area, and moves the origin to the plot's
 * bottom-left corner. It draws column and stack series as rectangles and, when IsColumnLine is
 * set, line series on top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Zenlanix.Chart.Drawer.Contracts;

namespace Zenlanix.Chart.Drawer
{
    public class ColumnChartDrawer : GraphChartDrawer
    {
        /// <summary>
        /// When true, Line and SmoothLine series are drawn after the columns, and IsSecondAxis
        /// series can get their own axis on the right.
        /// </summary>
        public bool IsColumnLine { get; set; }

        /// <summary>
        /// Widths and heights below the A4 constants, including the default 0, are raised to them.
        /// Only the width can grow further. The returned bitmap belongs to the caller, and result
        /// carries DrawChart(Image)'s bool.
        /// </summary>
        public override Image DrawChart(out bool result, int width = 0, int height = 0)
		{
			if (width < Definitions.A4_WIDTH)
			{
				width = Definitions.A4_WIDTH;
			}

			if (height < Definitions.A4_HEIGHT)
			{
				height = Definitions.A4_HEIGHT;
			}

			using(var image = new Bitmap(width, height))
			{
				using(var g = Graphics.FromImage(image))
				{
					// Largest Y over all series, skipping nulls. Its formatted text stands in for
					// the widest y label when estimating the plot width.
					var max = double.MinValue;
					for (var pos = 0; pos < Data.Series.Length; pos++)
					{
						var serie = Data.Series[pos];
						for (var xPos = 0; xPos < serie.DataPoints.Length; xPos++)
						{
							var point = serie.DataPoints[xPos];
							if(point.Y.HasValue)
							{
								if(point.Y.Value > max)
								{
									max = point.Y.Value;
								}
							}
						}
					}
					var yLabel = string.Format(Data.YAxisFormat ?? "{0:#,##0.##}", max);
					var font = new Font(Definitions.DEFAULT_FONT, Definitions.AXIS_FONT_SIZE);
					var yLabelSize = g.MeasureString(yLabel, font);
					var chartWidth = width - 18 - yLabelSize.Width - 20;
					// Each x value gets one slot per series plus a spare gap slot. Example: 30 x
					// values and 2 series give 90 slots. With width 842 and a 40 px label, the
					// plot is 842 − 18 − 40 − 20 = 764, and 764 / 90 ≈ 8.5 is below
					// MINIMUM_SERIES_WIDTH 10, so width becomes 10 × 90 + 18 + 40 + 20 = 978.
					var totalColumnsCount = Data.XAxis.Length*(Data.Series.Length + 1);
					if(chartWidth / totalColumnsCount < Definitions.MINIMUM_SERIES_WIDTH)
                    {
						width = (int)(Definitions.MINIMUM_SERIES_WIDTH * totalColumnsCount + 18 + yLabelSize.Width + 20);
                    }
				}
			}
			var result2 = new Bitmap(width, height);
			result = DrawChart(result2);
			return result2;
		}

		/// <summary>
		/// Shrinks height by each band it draws (title, padding, x axis, legend), then draws inside
		/// innerRect with the origin at its bottom-left, so plotted y values are negative going up.
		/// </summary>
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
                var secondYAxisCount = 0;
                var yMin2 = 0.0f;
                var yMax2 = 0.0f;
                var yAxis2LabelWidth = 0.0f;
                var secondYAxis = new AxisItem[0];

                var hasSecondYAxis = Data.Series.Any(s => s.IsSecondAxis);
                var hasSecondYAxisLabel = !string.IsNullOrEmpty(Data.SecondYLabel);
                var hasYAxisZero = false;

                // SeriesType.Column is passed only when some series sits on the second axis;
                // otherwise null is passed.
                var yAxisCount = GetMaxAxisY(out var yMin, out var yMax, hasYAxisZero, hasSecondYAxis ? SeriesType.Column : (SeriesType?)null);
                var yAxis = CreateYAxis(g, font, yMin, yMax, yAxisCount, out var yAxisWidth, 0f);
                // A separate second range exists only with IsColumnLine and a second-axis series.
                // Otherwise second-axis series reuse the primary range copied below.
                if (IsColumnLine && hasSecondYAxis)
                {
                    secondYAxisCount = GetMaxAxisY(out yMin2, out yMax2, false, SeriesType.Line);
                    secondYAxis = CreateYAxis(g, font, yMin2, yMax2, secondYAxisCount, out yAxis2LabelWidth, 0f, Data.SecondYAxisFormat);
                }
                else
                {
                    yMin2 = yMin;
                    yMax2 = yMax;
                }

                var xAxis = CreateXAxis(g, font, Data.XAxis.Length, out var xAxisHeight, Data.XInclinedValue);
                // Caps the x axis band at a quarter of the remaining height, e.g. 125 when 500
                // remain.
                if(xAxisHeight > height / 4)
                {
                    xAxisHeight = height /4;
                }

                var innerHeight = height - xAxisHeight - Definitions.PADDING_BORDER ;
                // A legend is drawn only for more than one series. Its marker is a short line with
                // a dot, and its height comes off the plot.
                if(Data.ShowLegend && Data.Series.Length > 1)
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

                // Right margin: the measured second-axis label width plus padding, or 30 when only
                // a second-axis title is set, otherwise nothing.
                if (yAxis2LabelWidth > 0)
                {
                    yAxis2LabelWidth += Definitions.PADDING_BORDER;
                }
                else if (hasSecondYAxisLabel)
                {
                    yAxis2LabelWidth += 30;
                }

                var innerRect = new RectangleF(yAxisWidth, 0, width - yAxisWidth - Definitions.PADDING_BORDER - yAxis2LabelWidth, innerHeight);
                g.TranslateTransform(innerRect.X, innerRect.Height);

                // Primary y labels appear only if some primary-axis series has a value; otherwise
                // the axis is drawn without items.
                if (Data.Series.Any(s => !s.IsSecondAxis && s.DataPoints != null && s.DataPoints.Any(dp => dp.Y.HasValue)))
                {
                    DrawYAxis(g, font, Data.YLabel, yAxis, innerRect);
                }
                else
                {
                    DrawYAxis(g, font, Data.YLabel, new AxisItem[0], innerRect);
                }

                if (IsColumnLine)
                {
                    if(hasSecondYAxis)
                    {
                        DrawSecondYAxis(g, font, Data.SecondYLabel, secondYAxis, innerRect, yAxis2LabelWidth);
                    }
                    else if(hasSecondYAxisLabel)
                    {
                        DrawSecondYAxis(g, font, Data.SecondYLabel, new AxisItem[0], innerRect, yAxis2LabelWidth);
                    }
                }
                
                // The returned width of one x slot positions every column and line point below.
                var columnWidth = DrawXAxis(g, font, Data.XLabel, xAxis, innerRect, xAxisHeight, Data.XInclinedValue);
                g.DrawLines(Pens.Black, new[]
                {
                    new PointF(0, -innerRect.Height),
                    new PointF(0, 0),
                    new PointF(innerRect.Width, 0),
                });

                if (IsColumnLine && (hasSecondYAxis || hasSecondYAxisLabel))
                {
                    g.DrawLine(Pens.Black, innerRect.Width, 0, innerRect.Width, -innerRect.Height);
                }

                // columnPos counts series drawn so far. It keeps counting through the line series,
                // so their colours follow the columns'.
                var columns = Data.Series.Where(s => s.SeriesType == SeriesType.Column || s.SeriesType == SeriesType.Stack);
                var columnPos = 0;
                // Stacking needs more than one Stack series. Then seriesCount is 1, and every
                // column series, Column type included, piles into one centred column per x value.
                var hasStacked = columns.Count(c => c.SeriesType == SeriesType.Stack) > 1;
                var seriesCount = hasStacked ? 1 : columns.Count();
                float singleColumnWidth;
                // Several side-by-side series split the slot into seriesCount + 1 parts, e.g. a 60
                // px slot and 3 series give 15 px columns. A lone series takes 80% of the slot,
                // and any width is capped at 100.
                if(seriesCount > 1)
                {
                    singleColumnWidth = columnWidth / (seriesCount + 1);// extra padding
                }
                else
                {
                    singleColumnWidth = columnWidth * 0.8f;
                }

                if(singleColumnWidth > 100)
                {
                    singleColumnWidth = 100;
                }
                var halfCount = (float)seriesCount/ 2;
                // Running stack heights per x index, kept separately for negative and other
                // values. They are sized by the longest column series so every xPos is in range.
                var yMaxStackLines = columns.Select(s => s.DataPoints.Length).DefaultIfEmpty(0).Max();
                double?[] minStackedLines = new double?[yMaxStackLines];
                double?[] maxStackedLines = new double?[yMaxStackLines];
                Font stackedFont;
                StringFormat stringFormat;
                if (Data.DisplayIndividualValues)
				{
                    stackedFont = new Font(Definitions.DEFAULT_FONT, Math.Max(singleColumnWidth / 3, 16f));
                    stringFormat = new StringFormat
                    {
                        Alignment = StringAlignment.Near,
                        LineAlignment = StringAlignment.Center
                    };
                }
				else
				{
                    stackedFont = null;
                    stringFormat = null;
                }
                

                foreach (var serie in columns)
                {
                    for (var xPos = 0; xPos < serie.DataPoints.Length; xPos++)
                    {
                        var point = serie.DataPoints[xPos];
                        if (point.Y.HasValue)
                        {
                            // Left edge = slot centre + singleColumnWidth × (columnPos −
                            // seriesCount/2). With 3 series of 15 px, the offsets are −22.5, −7.5
                            // and 7.5, so the group is centred. A stacked column just shifts left
                            // by half its width.
                            var columnX = columnWidth * (xPos + 0.5f) + (hasStacked ? -singleColumnWidth*0.5f : singleColumnWidth * (columnPos - halfCount));
                            float yMultiplier;
                            double columnY;
                            double realY;
                            double zeroY = 0;
                            // columnY is the bar top's height above the x axis and realY the bar
                            // height; the primary branch below works the same way. When yMax is
                            // below zero, zeroY is the height of value zero. E.g. yMin 100, yMax
                            // −50 and height 300 give a multiplier of 2 and zeroY 100. Then Y 40
                            // yields top 180 and height 80, ending on zero. Y −20 yields top 60
                            // and realY −40, flipped to top 100 and height 40 hanging below zero.
                            // Otherwise bars rise from the axis by Y × multiplier.
                            if (serie.IsSecondAxis)
                            {
                                yMultiplier = innerRect.Height / (yMin2 - yMax2);
                                if (yMax2 < 0)
                                {
                                    columnY = point.Y.Value - yMax2;
                                    zeroY = -yMax2 * yMultiplier;
                                    columnY *= yMultiplier;

                                    realY = columnY - zeroY;
                                    if(realY < 0)
									{
										columnY = zeroY;
										realY = -realY;
                                    }
                                }
                                else
                                {
                                    columnY = realY = (point.Y.Value * yMultiplier);
                                }
                            }
                            else
                            {
                                yMultiplier = innerRect.Height / (yMin - yMax);
                                if (yMax < 0)
                                {
                                    columnY = point.Y.Value - yMax;
                                    zeroY = -yMax * yMultiplier;
                                    columnY *= yMultiplier;

                                    realY = columnY - zeroY;
                                    if (realY < 0)
                                    {
                                        columnY = zeroY;
                                        realY = -realY;
                                    }
                                }
                                else
                                {
                                    columnY = realY = (point.Y.Value * yMultiplier);
                                }
                            }

                            // Keeps bars at least 2 tall so zero or tiny values stay visible. A
                            // bar at or above zero keeps its bottom and grows up, e.g. realY 0.5
                            // raises columnY by 1.5.
                            if(realY < 2)
                            {
                                if(columnY >= zeroY)
								{
                                    columnY += 2 - realY;
								}
                                realY = 2; 
                            }
                            // With a single series each x value gets its own colour; otherwise the
                            // colour follows series order.
                            var color = Definitions.COLORS[(Data.Series.Length == 1 ? xPos : columnPos) % Definitions.COLORS.Length];
                            // Each bar is lifted (or, below zero, lowered) by the height already
                            // stacked at its x index on its side, then adds its own. E.g. bars of
                            // 50 and 30 put the second top at 80.
                            if (hasStacked)
                            {
                                var lines = point.Y.Value < 0 ? minStackedLines : maxStackedLines;
                                if(!lines[xPos].HasValue)
								{
                                    lines[xPos] = 0;
								}
                                if (point.Y.Value < 0)
                                {
                                    columnY -= lines[xPos].Value;
                                }
                                else
                                {
                                    columnY += lines[xPos].Value;
                                }
                                lines[xPos] += realY;
                            }
                            var rectangle = new RectangleF(columnX, (float)-columnY, singleColumnWidth, (float)realY);
                            g.FillRectangle(new SolidBrush(color), rectangle);

                            // The "name: value" path is laid out in a box as long as the text and
                            // as tall as the column width. It is drawn at −90° anchored at the
                            // column's left edge, 10 above the bar's bottom, with the column
                            // colour as pen and white as brush.
                            if(Data.DisplayIndividualValues)
							{
                                var stackedText = serie.Name + ": " + point.DisplayValue;
                                var stackedDimensions = g.MeasureString(stackedText, stackedFont);
                                rectangle = new RectangleF(0, 0, stackedDimensions.Width, rectangle.Width);
                                using (var path = GetStringPath(stackedText, stackedFont, rectangle, stringFormat))
                                {
                                    DrawRotatePath(g, path, new Pen(color, Definitions.PEN_WIDTH), Brushes.White, columnX, (float)(-columnY + realY) - 10, -90f);
                                }
                            }
                        }
                    }
                    columnPos++;
                }

                //---DRAW LINE SERIES---
                if (!IsColumnLine)
                {
                    return true;
                }
                // Reached only when IsColumnLine is set; only Line and SmoothLine series are drawn
                // here.
                var lineSeries = Data.Series.Where(s => s.SeriesType == SeriesType.Line || s.SeriesType == SeriesType.SmoothLine);
                if (lineSeries.Count() <= 0)
                {
                    return true;
                }

                foreach (var serie in lineSeries)
                {
                    var points = new List<PointF>();
                    var linePoints = new List<PointF>();
                    var color = Definitions.COLORS[columnPos % Definitions.COLORS.Length];
                    var brush = new SolidBrush(color);
                    var pen = new Pen(color, Definitions.PEN_WIDTH);
                    for (var xPos = 0; xPos < serie.DataPoints.Length; xPos++)
                    {
                        var point = serie.DataPoints[xPos];

                        // A null Y closes the current run. Runs of two or more points are drawn,
                        // and every point is kept in points, so a lone point shows only as a
                        // marker.
                        if (!point.Y.HasValue)
                        {
                            points.AddRange(linePoints);
                            if (linePoints.Count > 1)
                            {
                                DrawPoints(g, pen, linePoints, serie.SeriesType == SeriesType.SmoothLine);
                            }
                            linePoints.Clear();
                        }
                        else
                        {
                            // Points sit at slot centres. A value equal to yMax lands on the x
                            // axis and yMin at the top, e.g. yMin 100, yMax 0, height 300: Y 50 →
                            // −150.
                            var x = columnWidth * (xPos + 0.5f);
                            float yMultiplier;
                            double y;
                            if (serie.IsSecondAxis)
                            {
                                yMultiplier = innerRect.Height / (yMin2 - yMax2);
                                y = (point.Y.Value - yMax2) * yMultiplier;
                            }
                            else
                            {
                                yMultiplier = innerRect.Height / (yMin - yMax);
                                y = (point.Y.Value - yMax) * yMultiplier;
                            }
                            linePoints.Add(new PointF(x, (float)-y));

                        }


                    }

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

                    columnPos++;
                }
            }
            return true;
        }

        /// <summary>
        /// Draws a cardinal spline for smooth lines or straight segments otherwise, then empties
        /// the list for the caller's next run.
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
