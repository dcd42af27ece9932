/*
 * Draws a semicircular dial: a shaded double backdrop, coloured value bands along an arc, tick
 * marks, up to six scale labels, a needle coloured by the band the value falls in, a centre hub
 * and the displayed value. DrawChart scales every size by a factor relative to a 640-pixel
 * reference. It moves the origin to the dial centre and relies on rotations that cancel out:
 * DrawNums turns the canvas 36 degrees per call, and the needle rotation is undone right after the
 * needle is filled. Band arcs run in GDI+ angles from 180 degrees (MinValue, left) to 360
 * (MaxValue, right). Without SegmentValue only the backdrop, title and unit are drawn.
 */
using Zenlanix.Chart.Drawer.Contracts;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zenlanix.Chart.Drawer
{
    public class GaugeChartDrawer : GraphChartDrawer
    {
        private static readonly Color DEFAULT_COLOR = Color.FromArgb(67, 134, 216);
        /// <summary>
        /// Colour of the last band when either the colour list or the boundary list is empty.
        /// </summary>
        private static readonly Color DEFAULT_SEGMENT_COLOR = Color.Gray;

        private const int SEG_BEGIN = 10;
        /// <summary>
        /// Inset of the band arc and the tick ring from the dial radius, before scaling by ratio.
        /// </summary>
        private const int SEG_PADDING = 90;
        /// <summary>
        /// Length and thickness of a major tick before scaling; minor ticks are half as long.
        /// </summary>
        private const int SEG_LENGTH = 20;
        private const int SEG_HEIGHT = 10;
        /// <summary>
        /// Pen width of the band arcs before scaling.
        /// </summary>
        private const int DEFAULT_LINE_WIDTH = 8;

        private GaugeChartData _gauge;

        /// <summary>
        /// 显示数据
        /// </summary>
        protected GaugeChartData Gauge
        {
            get
            {
                // Data is cast once and the result is cached; if Data is not GaugeChartData, the
                // cast throws InvalidCastException.
                if (_gauge == null)
                {
                    _gauge = (GaugeChartData)Data;
                }

                return _gauge;
            }
        }

        /// <summary>
        /// Returns true on both exits.
        /// </summary>
        public override bool DrawChart(Image image)
        {
            float width = image.Width;
            float height = image.Height;
            // ratio scales the fixed sizes to the image. The usable width is capped at 1.5 times
            // the height, so an 800x400 image gives min(800, 600)/640 = 0.9375.
            float ratio = Math.Min(width, height * 1.5f) / 640;

            double val = Gauge.Value;
            Color valueColor;
            // An unset colour falls back to a fixed yellow, and white is replaced by light gray;
            // the result tints the backdrop gradient and the hub.
            if (Gauge.GaugeColor != default(Color))
            {
                if (Gauge.GaugeColor == Color.White)
                {
                    valueColor = Color.FromArgb(189, 189, 189);
                }
                else
                {
                    valueColor = Gauge.GaugeColor;
                }
            }
            else
            {
                valueColor = Color.FromArgb(222, 200, 0);
            }

            Color[] segColors = Gauge.Colors;

            using (Graphics g = CreateGraphics(image))
            {
                float radius;
                // The radius is half the limiting dimension less a 40-pixel margin: 800x400 gives
                // 400*1.5/2 - 40 = 260.
                if (width > height * 1.5f)
                {
                    radius = height * 1.5f / 2 - 40;
                }
                else
                {
                    radius = width / 2 - 40;
                }

                Font font = new Font(Definitions.DEFAULT_FONT, 12f);
                // Only the first and last labels are measured, and a fifth of the wider width
                // comes off the radius.
                if (Gauge.Labels != null && Gauge.Labels.Length != 0)
                {
                    float w1 = g.MeasureString(Gauge.Labels[Gauge.Labels.Length - 1], font).Width;
                    float w2 = g.MeasureString(Gauge.Labels[0], font).Width;
                    radius -= Math.Max(w1, w2) / 5;
                }

                float centerX = Round(width / 2), centerY = Round(height / 2);
                //label 的偏移
                int labelOffset = 35;

                float titleWidth = 0, unitWidth = 0;
                Font unitFont = new Font(Definitions.DEFAULT_FONT, 14);
                Font titleFont = new Font(Definitions.DEFAULT_FONT, Definitions.TITLE_FONT_SIZE, FontStyle.Bold);
                if (!string.IsNullOrEmpty(Gauge.Title))
                {
                    titleWidth = g.MeasureString(Gauge.Title, titleFont).Width;
                }
                if (!string.IsNullOrEmpty(Gauge.UnitLabel))
                {
                    unitWidth = g.MeasureString(Gauge.UnitLabel, unitFont).Width;
                }

                StringFormat format = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

                bool topWordExist = false;
                if (!string.IsNullOrEmpty(Gauge.Title))
                {
                    // Title and unit share one line: each is shifted from the centre by two thirds
                    // of the other's width, so the pair sits side by side.
                    g.DrawString(Gauge.Title, titleFont, SystemBrushes.WindowText, centerX - (unitWidth * 2.0f / 3), Round(30 * ratio), format);
                    topWordExist = true;
                }
                if (!string.IsNullOrEmpty(Gauge.UnitLabel))
                {
                    g.DrawString(Gauge.UnitLabel, unitFont, SystemBrushes.WindowText, centerX + titleWidth * 2.0f / 3, Round(30 * ratio), format);
                    topWordExist = true;
                }
                // With a title or unit present, the offset drops from 35 to 10, so the translation
                // below moves the dial further down beneath them.
                if (topWordExist)
                {
                    labelOffset -= 25;
                }

                //移动坐标原点到下方
                g.TranslateTransform(0, Round(radius / 2 - labelOffset * ratio));

                Pen pen = new Pen(Color.FromArgb(204, 204, 204), Round(2 * ratio));

                // The outer backdrop is the upper half circle of radius+20*ratio, closed
                // underneath by three curves that dip to 70*ratio below the centre. It gets a gray
                // outline and a 30-degree gradient from faint to stronger valueColor. Math.Max
                // keeps the radius from going negative on small images.
                float r1 = Round(Math.Max(radius + 20 * ratio, 0));

                GraphicsPath sector = new GraphicsPath();
                sector.AddArc(centerX - r1, centerY - r1, r1 * 2, r1 * 2, 0, -180f);
                sector.AddCurve(new PointF[] { new PointF(centerX - r1, centerY), new PointF(centerX - r1 + 5 * ratio, centerY + 20 * ratio), new PointF(centerX - r1 + 20 * ratio, centerY + 30 * ratio) });
                sector.AddCurve(new PointF[] { new PointF(centerX - r1 + 20 * ratio, centerY + 30 * ratio), new PointF(centerX, centerY + 70 * ratio), new PointF(centerX + r1 - 20 * ratio, centerY + 30 * ratio) });
                sector.AddCurve(new PointF[] { new PointF(centerX + r1 - 20 * ratio, centerY + 30 * ratio), new PointF(centerX + r1 - 5 * ratio, centerY + 20 * ratio), new PointF(centerX + r1, centerY) });
                g.DrawPath(pen, sector);

                Brush brush = new LinearGradientBrush(new RectangleF(0, 0, width, height), Color.FromArgb(25, valueColor), Color.FromArgb(102, valueColor), 30f);
                g.FillPath(brush, sector);

                // The inner backdrop repeats the shape 15*ratio inside the radius, with a
                // shallower bottom made of curves and straight lines, and uses the same brush.
                r1 = Round(Math.Max(radius - 15 * ratio, 0));
                sector = new GraphicsPath();
                sector.AddArc((centerX - r1), (centerY - r1), r1 * 2, r1 * 2, 0f, -180f);
                sector.AddCurve(new PointF[] { new PointF(centerX - r1, centerY), new PointF(centerX - r1 + 5 * ratio, centerY + 15 * ratio), new PointF(centerX - r1 + 30 * ratio, centerY + 20 * ratio) });
                sector.AddLine(centerX - r1 + 30 * ratio, centerY + 20 * ratio, centerX - 35 * ratio, centerY + 35 * ratio);
                sector.AddCurve(new PointF[] { new PointF(centerX - 35 * ratio, centerY + 35 * ratio), new PointF(centerX, centerY + 50 * ratio), new PointF(centerX + 35 * ratio, centerY + 35 * ratio) });
                sector.AddLine(centerX + 35 * ratio, centerY + 35 * ratio, centerX + r1 - 30 * ratio, centerY + 20 * ratio);
                sector.AddCurve(new PointF[] { new PointF(centerX + r1 - 30 * ratio, centerY + 20 * ratio), new PointF(centerX + r1 - 5 * ratio, centerY + 15 * ratio), new PointF(centerX + r1, centerY) });
                g.DrawPath(pen, sector);
                g.FillPath(brush, sector);

                // The same pen is reused for the band arcs, now thicker and recoloured per band.
                pen.Width = Round(DEFAULT_LINE_WIDTH * ratio);

                Color onColor = DEFAULT_COLOR;
                float angle = 180f;
                // When there are no boundaries, the else branch returns right after the backdrops,
                // so no bands, ticks, labels, needle or value are drawn.
                if (Gauge.SegmentValue != null)
                {
                    double min = Gauge.MinValue;
                    bool found = false;
                    Color col;
                    float r = Round(Math.Max(radius - 90 * ratio, 0));
                    for (int i = 0; i < Gauge.SegmentValue.Length; i++)
                    {
                        double seg = Gauge.SegmentValue[i];
                        // Each band sweeps its share of 180 degrees, starting from the previous
                        // boundary. With MinValue 0, MaxValue 100 and boundaries 30 and 70, the
                        // sweeps are 54 and 72 degrees, so angle moves 180, 234, 306. segColors is
                        // indexed by boundary, so it needs at least one colour per boundary.
                        float tmp = (float)((seg - min) * 180.0 / (Gauge.MaxValue - Gauge.MinValue));
                        col = segColors[i];
                        // The needle takes the colour of the first band whose upper boundary lies
                        // above the value.
                        if (!found)
                        {
                            if (val < seg)
                            {
                                onColor = col;
                                found = true;
                            }
                        }
                        pen.Color = col;
                        g.DrawArc(pen, centerX - r, centerY - r, r * 2, r * 2, angle, tmp);
                        angle += tmp;
                        min = seg;
                    }
                    Color lastCol;
                    // The final band uses the colour after the last boundary if there is one, the
                    // gray default if either array is empty, or else the last band's colour again.
                    // It always sweeps up to 360 degrees, which is 54 degrees in the example
                    // above. A value not below any boundary takes this colour.
                    if (segColors.Length > Gauge.SegmentValue.Length)
                    {
                        lastCol = segColors[Gauge.SegmentValue.Length];
                    }
                    else if (segColors.Length == 0 || Gauge.SegmentValue.Length == 0)
                    {
                        lastCol = DEFAULT_SEGMENT_COLOR;
                    }
                    else
                    {
                        lastCol = segColors[Gauge.SegmentValue.Length - 1];
                    }
                    if (!found)
                    {
                        onColor = lastCol;
                    }
                    pen.Color = lastCol;
                    g.DrawArc(pen, centerX - r, centerY - r, r * 2, r * 2, angle, 360 - angle);

                    //移坐标原点 
                    g.TranslateTransform(centerX, centerY);
                    brush = new SolidBrush(Color.FromArgb(80, 80, 80));

                    // Each DrawNums call turns the canvas by -36 degrees, so five calls cover the
                    // half circle from the right end, over the top, to the left. The rectangle
                    // after the loop adds the sixth major tick at the left end, at the same
                    // radius-80*ratio that DrawNums uses.
                    for (int i = 0; i < 5; i++)
                    {
                        DrawNums(g, brush, radius, ratio);
                    }
                    g.FillRectangle(brush, Round(radius + -80 * ratio), Round(-SEG_HEIGHT * ratio / 2), Round(SEG_LENGTH * ratio), Round(SEG_HEIGHT * ratio));
                    // Turning by 180 cancels the -180 degrees from the five calls and leaves the
                    // canvas unrotated for the labels.
                    g.RotateTransform(180f);
                    brush = Brushes.Black;
                    //绘制表盘文字                   
                    for (int i = 0; i < 6 && Gauge.Labels != null && i < Gauge.Labels.Length; i++)
                    {
                        // Up to six labels are read here, one every 36 degrees; missing labels
                        // are not drawn.
                        string s = Gauge.Labels[i];
                        // Label 0 sits at the left (MinValue) end and later labels run over the
                        // top toward the right, 50*ratio inside the radius. The first three are
                        // right-aligned and the rest left-aligned so the text extends outward, and
                        // all of them sit above their point.
                        double rad = Radians(i * 36);
                        float px = Round(-(radius + -50 * ratio) * (float)Math.Cos(rad));
                        float py = Round(-(radius + -50 * ratio) * (float)Math.Sin(rad));
                        StringFormat sf = new StringFormat() { Alignment = (i < 3) ? StringAlignment.Far : StringAlignment.Near, LineAlignment = StringAlignment.Far };
                        g.DrawString(s, font, brush, px, py, sf);
                    }
                }
                else
                {
                    return true;
                }

                // The needle angle is measured counterclockwise from the right. MinValue 0,
                // MaxValue 100 and value 25 give 135. A value above the maximum points right at 0;
                // a value below the minimum points to 180.2, just past the left end.
                angle = 180f;
                if (val > Gauge.MaxValue)
                {
                    angle = 0f;
                }
                else if (val > Gauge.MinValue)
                {
                    angle -= (float)((val - Gauge.MinValue) * 180.0 / (Gauge.MaxValue - Gauge.MinValue));
                }
                else if (val < Gauge.MinValue)
                {
                    angle = 180.2f;
                }

                //绘指针       
                g.RotateTransform(360 - angle);
                // After the rotation by 360 - angle (225 degrees in the example), the needle lies
                // along the positive x axis. It has a tail 60*ratio behind the centre and a narrow
                // shaft that widens to 10*ratio. Its tip is at radius-97*ratio, just inside the
                // band arc at radius-90*ratio.
                float ptrBeginX = Round(-60 * ratio);
                float ptrEndX = Round(radius - 180 * ratio);
                float ptrEndXUpper = Round(radius - 160 * ratio);
                float ptrEndX2 = Round(radius - SEG_PADDING * ratio - 7 * ratio);
                float ptrHalfHei = Round(2 * ratio);
                float ptrHupperHei = Round(5 * ratio);
                float ptrUpperHei = Round(10 * ratio);

                GraphicsPath ptrShape = new GraphicsPath();
                ptrShape.AddLines(new PointF[] { new PointF(ptrBeginX, 0), new PointF(ptrBeginX, -ptrHalfHei), new PointF(ptrEndX, -ptrHupperHei), new PointF(ptrEndXUpper, -ptrUpperHei), new PointF(ptrEndX2, 0), new PointF(ptrEndXUpper, ptrUpperHei), new PointF(ptrEndX, ptrHupperHei), new PointF(ptrBeginX, ptrHalfHei) });
                brush = new SolidBrush(onColor);
                g.FillPath(brush, ptrShape);
                // Rotating by angle restores the original orientation before the hub and value are
                // drawn.
                g.RotateTransform(angle);

                //绘表中间      
                float ballR = Round(20 * ratio);
                // The hub is a white disc under a half-transparent valueColor disc, topped by a
                // brown cap as wide as the needle's widest part.
                g.FillEllipse(Brushes.White, -ballR, -ballR, ballR * 2, ballR * 2);
                brush = new SolidBrush(Color.FromArgb(128, valueColor));
                g.FillEllipse(brush, -ballR, -ballR, ballR * 2, ballR * 2);
                brush = new SolidBrush(Color.FromArgb(165, 42, 42));
                g.FillEllipse(brush, -ptrUpperHei, -ptrUpperHei, ptrUpperHei * 2, ptrUpperHei * 2);

                //绘值       
                string valstr = Gauge.DisplayValue;
                // xx is half the width of the value text padded with two underscores on each side.
                float xx = g.MeasureString("__" + valstr + "__", font).Width / 2;

                // The value is drawn centerY/3 above the hub. For angles over 90 the needle
                // crosses that height d = tan(angle-90)*centerY/3 left of centre, otherwise
                // tan(90-angle)*centerY/3 right of it. If xx exceeds d, the text moves away until
                // its padded edge meets the needle; otherwise it stays centred. With centerY/3 =
                // 60 and angle 135, d is 60, so text with xx 40 stays centred.
                if (angle > 90f)
                {
                    if (angle > 180f)
                    {
                        angle = 180f;
                    }
                    float lastValX = (float)(Math.Tan(Radians(angle - 90)) * (centerY / 3));
                    if (xx > lastValX)
                    {
                        lastValX = xx - lastValX;
                    }
                    else
                    {
                        lastValX = 0;
                    }
                    g.DrawString(valstr, font, Brushes.Black, lastValX, Round(-centerY / 3), format);
                }
                else
                {
                    float lastValX = (float)(Math.Tan(Radians(90 - angle)) * (centerY / 3));
                    if (xx > lastValX)
                    {
                        lastValX -= xx;
                    }
                    else
                    {
                        lastValX = 0;
                    }
                    g.DrawString(valstr, font, Brushes.Black, lastValX, Round(-centerY / 3), format);
                }
            }
            return true;
        }

        /// <summary>
        /// Draws one major tick spanning radius-80*ratio to radius-60*ratio, then four half-length
        /// minor ticks in its outer half. The canvas turns -7.2 degrees before each minor tick and
        /// once more at the end. DrawChart relies on this net -36 degrees per call to spread five
        /// calls across the half circle.
        /// </summary>
        private void DrawNums(Graphics g, Brush brush, float radius, float ratio)
        {
            float len = SEG_LENGTH * ratio, hei = SEG_HEIGHT * ratio, seg = SEG_PADDING * ratio;

            radius -= seg;
            g.FillRectangle(brush, Round(radius + hei), Round(-hei / 2), Round(len), Round(hei));

            g.RotateTransform(-7.2f);

            float f = Round(len / 2);
            float r = Round(radius + hei + f);
            g.FillRectangle(brush, r, -1, f, 2);

            g.RotateTransform(-7.2f);

            g.FillRectangle(brush, r, -1, f, 2);

            g.RotateTransform(-7.2f);

            g.FillRectangle(brush, r, -1, f, 2);

            g.RotateTransform(-7.2f);

            g.FillRectangle(brush, r, -1, f, 2);

            g.RotateTransform(-7.2f);
        }
    }
}
