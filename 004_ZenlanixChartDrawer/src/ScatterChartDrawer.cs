/*
 * Plots each series as markers placed by their X and Y values on two numeric axes, with target
 * lines in their own colours and dash styles. DrawChart reserves space for the title and padding,
 * computes both value ranges and builds evenly spaced X tick labels. It then moves the origin to
 * the plot's bottom-left corner, so heights are negative y. Both ranges become pixels-per-unit
 * factors that the target lines and the markers share, and each marker is labelled with its series
 * name. DrawPoint draws the marker shape.
 */
using Zenlanix.Chart.Drawer.Contracts;
using System.Collections.Generic;
using System.Drawing;

namespace Zenlanix.Chart.Drawer
{
    public class ScatterChartDrawer : GraphChartDrawer
    {
        private ScatterChartData _scatter;

        /// <summary>
        /// 显示数据
        /// </summary>
        protected ScatterChartData Scatter
        {
            get
            {
                // Data is cast once and the result is cached; if Data is not ScatterChartData, the
                // cast throws InvalidCastException.
                if (_scatter == null)
                {
                    _scatter = (ScatterChartData)Data;
                }

                return _scatter;
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public override bool DrawChart(Image image)
        {
            float width = image.Width;
            float height = image.Height;

            using (Graphics g = CreateGraphics(image))
            {
                //绘标题
                height -= DrawTitle(g, Scatter.Title);
                g.TranslateTransform(0, Definitions.PADDING_BORDER);
                height -= Definitions.PADDING_BORDER;

                Font font = new Font(Definitions.DEFAULT_FONT, Definitions.AXIS_FONT_SIZE);
                bool displayValue = true;

                //生成坐标

                int count;
                float minY, maxY;
                DataTarget[] targets = Scatter.Targets;
                count = GetMaxAxisY(out maxY, out minY, displayValue, null, targets);
                float yAxisHeight;
                AxisItem[] yAxis = CreateYAxis(g, font, maxY, minY, count, out yAxisHeight, 0, null, false);

                float maxX, minX;
                count = GetMaxAxisX(out maxX, out minX, Scatter.Targets);
                // interval is the X step, and tick i holds minX + interval*(i+1). The ticks
                // therefore start one step past minX and the last lands on maxX: minX 0, maxX 100
                // and 5 steps give 20, 40, 60, 80, 100.
                float interval = (maxX - minX) / count;
                string format = Scatter.XAxisFormat;
                // Without a format, values get thousands separators and up to two decimals, so
                // 1234.5 shows as 1,234.5.
                if (string.IsNullOrEmpty(format))
                {
                    format = "{0:#,##0.##}";
                }
                float xAxisWidth;
                AxisItem[] xAxis = CreateXAxis(g, font, count, out xAxisWidth, Scatter.XInclinedValue, (i) =>
                {
                    AxisItem item = new AxisItem { Value = minX + interval * (i + 1) };
                    item.Label = string.Format(format, item.Value);
                    return item;
                });

                //计算表格位置
                RectangleF rect = new RectangleF(yAxisHeight, 0, width - yAxisHeight - 10, height - xAxisWidth - 10);
                // The plot starts right of the value labels and keeps 10 pixels on the right.
                // Below it sits the X label strip plus 10 pixels, and the origin moves to the
                // plot's bottom-left corner.
                g.TranslateTransform(rect.X, rect.Height);

                //绘标签及坐标线，返回宽高
                DrawYAxis(g, font, Scatter.YLabel, yAxis, rect);
                // DrawXAxis returns a per-tick width; multiplying by the tick count gives the X
                // span used for scaling.
                float toDrawX = DrawXAxis(g, font, Scatter.XLabel, xAxis, rect, xAxisWidth, Scatter.XInclinedValue, 0.5f) * xAxis.Length;
                g.DrawLines(Pens.Black, new PointF[] { new PointF(0, -rect.Height), new PointF(0, 0), new PointF(rect.Width, 0) });

                //计算X Y单位长度
                float cellWidthEachNumX = toDrawX / (maxX - minX);
                // Pixels per unit on each axis: a 500-pixel span over 0 to 100 gives 5 per X unit.
                // A value v lands at (v - min) times the factor.
                float cellWidthEachNumY = rect.Height / (maxY - minY);

                //绘辅助线
                StringFormat sf = new StringFormat() { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far };
                Font smallFont = new Font(font.FontFamily, Definitions.TARGET_FONT_SIZE);
                SolidBrush brush = new SolidBrush(Definitions.TARGET_COLOR);
                for (int i = 0; i < Scatter.Targets.Length; i++)
                {
                    DataTarget target = Scatter.Targets[i];
                    if (target.Visible)
                    {
                        Pen pen = new Pen(target.Color);
                        pen.DashStyle = target.DashStyle;
                        // Y targets become horizontal lines, with the caption right-aligned at the
                        // right edge just above the line. X targets become vertical lines, with
                        // the caption turned -90 degrees at the top. Targets at or below the axis
                        // minimum are not drawn.
                        if (target.AxisType == AxisType.AxisY && target.Value > minY)
                        {
                            float toDrawy = (float)((target.Value - minY) * cellWidthEachNumY);
                            g.DrawLine(pen, 0, -toDrawy, rect.Width, -toDrawy);
                            g.DrawString(target.Caption + ": " + target.DisplayValue, smallFont, brush, rect.Width, -toDrawy, sf);
                        }
                        else if (target.AxisType == AxisType.AxisX && target.Value > minX)
                        {
                            float toDrawy = (float)((target.Value - minX) * cellWidthEachNumX);
                            g.DrawLine(pen, toDrawy, 0, toDrawy, -rect.Height);
                            DrawRotateString(g, target.Caption + ": " + target.DisplayValue, smallFont, brush, toDrawy, -rect.Height, -90, sf, true);
                        }
                    }
                }

                //绘数据线
                sf = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far };
                for (int j = 0; j < Scatter.Series.Length; j++)
                {
                    List<PointF> points = new List<PointF>();
                    DataSeries col = Scatter.Series[j];
                    Color color = col.Color;
                    // A series without its own colour takes one from the palette by series index,
                    // wrapping around.
                    if (color == default(Color))
                        color = Definitions.COLORS[j % Definitions.COLORS.Length];

                    SolidBrush drawBrush = new SolidBrush(color);
                    Pen drawPen = new Pen(color, Definitions.PEN_WIDTH);
                    for (int i = 0; i < col.DataPoints.Length; i++)
                    {
                        DataPoint p = col.DataPoints[i];

                        // Each point is measured from the range minimum on both axes; y is negated
                        // because the origin sits on the baseline.
                        double drawX = (p.X - minX) * cellWidthEachNumX;
                        double toDrawY = (p.Y.Value - minY) * cellWidthEachNumY;

                        points.Add(new PointF((float)drawX, (float)-toDrawY));

                        DrawPoint(g, drawBrush, drawPen, col.SeriesShape, (float)drawX, (float)-toDrawY);

                        // The series name is centred 2 pixels above the marker and is rotated when
                        // LabelInclinedValue is not zero.
                        if (Scatter.LabelInclinedValue != 0)
                        {
                            DrawRotateString(g, col.Name, font, Brushes.Black, (float)drawX, (float)(-toDrawY - 2), Scatter.LabelInclinedValue, sf, true);
                        }
                        else
                        {
                            g.DrawString(col.Name, font, Brushes.Black, (float)drawX, (float)(-toDrawY - 2), sf);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Draws an 8-pixel marker centred on (x, y): a filled square, an upward triangle 10 wide,
        /// or a cross of two diagonals drawn with the pen. Any other shape gets a filled circle.
        /// </summary>
        private void DrawPoint(Graphics g, Brush brush, Pen pen, SeriesShape shape, float x, float y)
        {
            switch (shape)
            {
                case SeriesShape.Square:
                    g.FillRectangle(brush, x - 4, y - 4, 8, 8);
                    break;
                case SeriesShape.Triangle:
                    g.FillPolygon(brush, new PointF[] { new PointF(x, y - 4), new PointF(x - 5, y + 4), new PointF(x + 5, y + 4) });
                    break;
                case SeriesShape.Cross:
                    g.DrawLine(pen, x - 4, y - 4, x + 4, y + 4);
                    g.DrawLine(pen, x - 4, y + 4, x + 4, y - 4);
                    break;
                default:
                    g.FillEllipse(brush, x - 4, y - 4, 8, 8);
                    break;

            }
        }
    }
}
