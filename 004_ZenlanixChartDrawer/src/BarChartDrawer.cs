/*
 * Renders a horizontal bar chart onto an existing image: value labels run along the bottom,
 * category labels run up the left side, and each category gets a band holding one bar per series.
 * DrawChart first reserves space for the title, the padding, the axis labels and an optional
 * legend. It then moves the origin to the bottom-left corner of the plot, so heights above the
 * baseline are negative y. Next it draws the axes, gridlines and labels. Last, it places each bar
 * using the value range from GetMaxAxisY and can write an outlined caption over each bar.
 */
using Zenlanix.Chart.Drawer.Contracts;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Zenlanix.Chart.Drawer
{
    public class BarChartDrawer : GraphChartDrawer
    {
        protected override bool IsBar
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns true; no path in the method reports failure.
        /// </summary>
        public override bool DrawChart(Image image)
        {
            float width = image.Width;
            float height = image.Height;

            #region 生成坐标
            using (Graphics g = CreateGraphics(image))
            {
                //绘标题
                height -= DrawTitle(g, Data.Title);
                // After each shift, the title height and the border padding are taken off the
                // usable height, so the layout below works only in the remaining area.
                g.TranslateTransform(0, Definitions.PADDING_BORDER);
                height -= Definitions.PADDING_BORDER;

                Font font = new Font(Definitions.DEFAULT_FONT, Definitions.AXIS_FONT_SIZE);
                int count;
                float minY;
                float maxY;
                count = GetMaxAxisY(out maxY, out minY, false);
                float yAxisHeight;
                AxisItem[] yAxis = CreateYAxis(g, font, maxY, minY, count, out yAxisHeight, Data.XInclinedValue);
                float xAxisWidth;
                AxisItem[] xAxis = CreateXAxis(g, font, Data.XAxis.Length, out xAxisWidth);

                //计算表格位置
                float baseheight = height - yAxisHeight - 10;
                // The plot height leaves room for the value labels plus a 10-pixel gap. A legend
                // is drawn, and its height subtracted, only when there are at least two series.
                if (Data.ShowLegend && Data.Series.Length > 1)
                {
                    baseheight -= DrawLegend(g, font, width, height);
                }
                // The plot starts to the right of the category labels and keeps a 40-pixel right
                // margin; the origin then moves to its bottom-left corner.
                RectangleF rect = new RectangleF(xAxisWidth, 0, width - xAxisWidth - 40, baseheight);
                g.TranslateTransform(rect.X, rect.Height);

                //绘标签
                StringFormat format = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far };
                // The value-axis caption is centred under the plot and bottom-aligned at the foot
                // of the label strip.
                g.DrawString(Data.YLabel, font, Brushes.Black, rect.Width / 2, yAxisHeight, format);

                //绘X轴标签
                StringFormat axisFormat = new StringFormat() { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
                // Label alignment follows the tilt: negative angles end the text at the tick, zero
                // centres it below the tick, and positive angles start it at the tick.
                if (Data.XInclinedValue < 0)
                {
                    axisFormat.Alignment = StringAlignment.Far;
                }
                else if (Data.XInclinedValue == 0)
                {
                    axisFormat.LineAlignment = StringAlignment.Near;
                    axisFormat.Alignment = StringAlignment.Center;
                }
                float arrowHeigh = 5;
                // Value labels are spread evenly, so n labels give n-1 gaps; with 6 labels on a
                // 500-pixel plot each step is 100. Labels are walked from last to first. Each tick
                // and gray gridline is drawn at x = 0 of the current transform, 10 pixels below
                // the baseline, and its label is placed one step to the right.
                float toDrawX = rect.Width / (yAxis.Length - 1);
                g.TranslateTransform(-toDrawX, 10);
                for (int i = (yAxis.Length - 1); i >= 0; i--)
                {
                    DrawRotateString(g, yAxis[i].Label, font, Brushes.Black, toDrawX, 0, Data.XInclinedValue, axisFormat);

                    g.DrawLine(Pens.Black, 0, arrowHeigh - 10, 0, -10);
                    g.DrawLine(Pens.LightGray, 0, -10, 0, 10 - rect.Height);
                }
                // Shifts the origin left by n-1 steps and up by 10, the counterpart of the offsets
                // used for the value labels, before the category axis is drawn.
                g.TranslateTransform(-toDrawX * (yAxis.Length - 1), -10);

                format.LineAlignment = StringAlignment.Near;
                // The category-axis caption is turned -90 degrees and centred vertically at the
                // far left of the label strip.
                DrawRotateString(g, Data.XLabel, font, Brushes.Black, -xAxisWidth, -rect.Height / 2, -90, format, true);

                //绘Y轴标签及辅助线
                float toDrawY = rect.Height / xAxis.Length;
                axisFormat.Alignment = StringAlignment.Far;
                // Each category gets an equal band and is labelled at the band's middle. For a
                // 300-pixel plot with 3 categories, the bands are 100 high and the labels sit 50,
                // 150 and 250 above the baseline.
                for (int i = 0; i < xAxis.Length; i++)
                {
                    float y = (i + 0.5f) * toDrawY;
                    g.DrawString(xAxis[i].Label, font, Brushes.Black, -10, -y, axisFormat);
                    g.DrawLine(Pens.Black, 0, -y, -arrowHeigh, -y);
                }

                g.DrawLines(Pens.Black, new PointF[] { new PointF(0, -rect.Height), new PointF(0, 0), new PointF(rect.Width, 0) });
                #endregion

                #region 绘数据线
                float barWidth;
                // Several series share a band and leave one bar-width spare, so 2 series in a
                // 90-pixel band give 30-pixel bars. A single series fills 80 percent of the band.
                // Bars are never thicker than 100.
                if (Data.Series.Length > 1)
                    barWidth = toDrawY / (Data.Series.Length + 1);
                else
                    barWidth = toDrawY * 0.8f;

                if (barWidth > 100)
                    barWidth = 100;

                // diff centres the group of bars on the band's middle. The bar for series j runs
                // down by barWidth from middle + barWidth*(diff - j). With 2 series in the
                // 90-pixel band above, the bars cover 75 to 45 and 45 to 15 above the baseline.
                float diff = Data.Series.Length / 2.0f;
                Font valueFont;
                StringFormat valueFormat;
                if (Data.DisplayIndividualValues)
                {
                    // The caption font grows with the bar but is never below 16 points.
                    valueFont = new Font(Definitions.DEFAULT_FONT, Math.Max(barWidth / 3, 16f));
                    valueFormat = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                }
                else
                {
                    valueFont = null;
                    valueFormat = null;
                }

                for (int j = 0; j < Data.Series.Length; j++)
                {
                    DataSeries col = Data.Series[j];
                    for (int i = 0; i < col.DataPoints.Length; i++)
                    {
                        DataPoint p = col.DataPoints[i];
                        if (p.Y.HasValue)
                        {
                            float y = toDrawY * (i + 0.5f) + barWidth * (diff - j);
                            double left;    //从左画起
                            double wth;
                            // f converts a value difference to pixels across the full value range.
                            float f = rect.Width / (maxY - minY);

                            //minY大于0，坐标画在最左
                            double x0 = 0;
                            // When the range includes negatives, x0 is the pixel position of zero
                            // and each bar runs between x0 and its value. With minY -50, maxY 150
                            // and a 400-pixel plot, f is 2 and x0 is 100. A value of 30 gives a
                            // bar from 100 to 160. A value of -20 gives a bar from 60 to 100 once
                            // its width is made positive.
                            if (minY < 0)
                            {
                                left = p.Y.Value - minY;

                                x0 = -minY * f;
                                left *= f;

                                wth = left - x0;
                                if (wth < 0)
                                {
                                    left = x0;
                                    wth = -wth;
                                }
                            }
                            else
                            {
                                // When minY is 0 or more, bars are value*f long; subtracting the
                                // width below brings left back to the plot's left edge.
                                wth = left = p.Y.Value * f;
                            }

                            left -= wth;
                            //不能太窄
                            if (wth < 2)
                            {
                                // Bars thinner than 2 pixels are widened to 2. A bar left of zero
                                // also moves its left edge further left so it still ends at x0.
                                if (left < x0)
                                    left -= 2 - wth;

                                wth = 2;
                            }

                            // With one series each category gets its own palette colour; otherwise
                            // each series does. Either way the index wraps around the palette.
                            Color color = Definitions.COLORS[(Data.Series.Length == 1 ? i : j) % Definitions.COLORS.Length];
                            RectangleF rc = new RectangleF((float)left, -y, (float)wth, barWidth);
                            g.FillRectangle(new SolidBrush(color), rc);

                            if (Data.DisplayIndividualValues)
                            {
                                // The caption box starts 10 pixels into the bar and is the wider
                                // of the text and the bar, plus 20. Outlining the path in the bar
                                // colour and then filling it white gives white text with a
                                // coloured edge.
                                string text = col.Name + ": " + p.DisplayValue;
                                SizeF size = g.MeasureString(text, valueFont);
                                rc = new RectangleF(rc.X + 10f, rc.Y, Math.Max(size.Width, rc.Width) + 20, rc.Height);
                                using (GraphicsPath path = GetStringPath(text, valueFont, rc, valueFormat))
                                {
                                    g.DrawPath(new Pen(color, 2), path);

                                    g.FillPath(Brushes.White, path);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            return true;
        }
    }
}
