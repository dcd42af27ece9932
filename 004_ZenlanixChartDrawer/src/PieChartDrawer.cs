/*
 * Draws a pie, or a doughnut when Data.Doughnut is 1, from the first series: each non-null point
 * becomes a slice sized by |Y| over the sum of all |Y|, placed clockwise from 3 o'clock. Each
 * labelled slice gets a leader line and a "name: value" label on the right or left side of the
 * pie. Labels on each side are kept in their own list and shifted vertically when they would
 * overlap. A slice whose mid-angle lies within 2 degrees of the last labelled one gets no label,
 * and the method then returns false.
 */
using Zenlanix.Chart.Drawer.Contracts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace Zenlanix.Chart.Drawer
{
    public class PieChartDrawer : GraphChartDrawer
    {
        /// <summary>
        /// Space kept between the pie and the image edge for leader lines; half of it is the extra
        /// reach of each label anchor beyond the rim.
        /// </summary>
        private const int LINE_PADDING = 80;

        public override bool DrawChart(Image image)
        {
            //pie
            float width = image.Width;
            float height = image.Height;

            using (var g = CreateGraphics(image))
            {
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                // DrawTitle has already moved the origin below the title, so centring uses only
                // the remaining height.
                height -= DrawTitle(g, Data.Title);

                var cx = Round(width / 2);
                var cy = Round(height / 2);
                // Example: an 800×600 area gives a radius of 300 − 80 = 220.
                var radius = Math.Min(width, height) / 2 - LINE_PADDING;

                // From here on, coordinates are relative to the pie centre, with y increasing
                // downward.
                g.TranslateTransform(cx, cy);

                double sum = 0;
                for (int i = 0; i < Data.Series[0].DataPoints.Length; i++)
                {
                    var p = Data.Series[0].DataPoints[i];
                    if (p.Y != null)
                    {
                        sum += Math.Abs(p.Y.Value);
                    }
                }

                var start = 0f;
                var font = new Font(Definitions.DEFAULT_FONT, 11f);
                var r1 = new List<RectangleF>();
                var r2 = new List<RectangleF>();
                float prev = 0;
                bool isFind = false;
                for (var i = 0; i < Data.Series[0].DataPoints.Length; i++)
                {
                    var p = Data.Series[0].DataPoints[i];
                    if (p.Y != null)
                    {
                        SolidBrush brush;
                        if (p.Color != default(Color))
                        {
                            brush = new SolidBrush(p.Color);
                        }
                        else
                        {
                            brush = new SolidBrush(Definitions.COLORS[i % Definitions.COLORS.Length]);
                        }

                        // The sum includes only non-null points, so the slices fill exactly 360
                        // degrees.
                        var angle = (float)(Math.Abs(p.Y.Value) * 360.0 / sum);
                        g.FillPie(brush, -radius, -radius, radius * 2, radius * 2, start, angle);

                        // The mid-angle of the slice, in GDI+ degrees clockwise from the positive
                        // x axis; 0–90 is the lower right and 270–360 the upper right.
                        var offset = start + angle / 2;
                        // Example: slices of 1% (3.6°) have mid-angles 3.6 apart and are all
                        // labelled, while 0.5% slices sit 1.8 apart, so every other one is
                        // skipped.
                        if (prev == 0 || offset - prev > 2)
                        {
                            prev = offset;
                            var rads = Radians(offset);
                            // The anchor lies radius + 40 out along the mid-angle.
                            var cos = Round((radius + LINE_PADDING / 2) * (float)Math.Cos(rads));
                            var sin = Round((radius + LINE_PADDING / 2) * (float)Math.Sin(rads));

                            var pen = new Pen(brush);
                            var format = new StringFormat
                            {
                                LineAlignment = StringAlignment.Center
                            };
                            var label = p.Name + ": " + p.DisplayValue;

                            // b0 is positive when the anchor comes within 20 pixels of the top or
                            // bottom edge of the area. Example: with cy 300 and sin 290, b0 = 10.
                            var b0 = (Math.Abs(sin) - cy + 20);
                            // The right half (mid-angle below 90 or above 270) gets left-aligned
                            // labels 40 pixels right of the anchor.
                            if (offset < 90 || offset > 270)
                            {
                                // Near an edge, the anchor is pushed outward horizontally and
                                // inward vertically by b0, and the line starts at the rim.
                                // Otherwise it runs from the centre, where it lies over the
                                // slice's own colour.
                                if (b0 > 0)
                                {
                                    cos += b0;
                                    sin = sin > 0 ? (sin - b0) : (sin + b0);
                                    g.DrawLine(pen, Round(radius * (float)Math.Cos(rads)), Round(radius * (float)Math.Sin(rads)), cos, sin);
                                }
                                else
                                    g.DrawLine(pen, 0, 0, cos, sin);
                                format.Alignment = StringAlignment.Near;
                                var sf = new RectangleF(new PointF(cos + LINE_PADDING / 2, sin), g.MeasureString(label, font));
                                float top;
                                float bottom;
                                // Only labels on the same side are checked, so right and left
                                // labels never push each other.
                                if (IsIntersects(r1, sf, out top, out bottom))
                                {
                                    // In the lower-right quadrant the label drops 18 pixels below
                                    // the lowest placed label, clamped to 9 pixels above the
                                    // bottom edge. In the upper-right quadrant it rises 18 pixels
                                    // above the highest one, clamped to the top edge.
                                    if (offset < 90)
                                    {
                                        sf.Y = bottom + 18;
                                        if (sf.Y > cy - 9)
                                        {
                                            sf.Y = cy - 9;
                                        }
                                    }
                                    else
                                    {
                                        sf.Y = top - 18;
                                        if (sf.Y < -cy)
                                        {
                                            sf.Y = -cy;
                                        }
                                    }
                                }
                                r1.Add(sf);
                                g.DrawLine(pen, cos, sin, sf.X, sf.Y);
                                g.DrawString(label, font, Brushes.Black, sf.Location, format);
                            }
                            else
                            {
                                if (b0 > 0)
                                {
                                    cos -= b0;
                                    sin = sin > 0 ? (sin - b0) : (sin + b0);
                                    g.DrawLine(pen, Round(radius * (float)Math.Cos(rads)), Round(radius * (float)Math.Sin(rads)), cos, sin);
                                }
                                else
                                    g.DrawLine(pen, 0, 0, cos, sin);
                                // The left half mirrors the right: labels are right-aligned and
                                // end 40 pixels left of the anchor.
                                format.Alignment = StringAlignment.Far;
                                var sf = new RectangleF(new PointF(cos - LINE_PADDING / 2, sin), g.MeasureString(label, font));
                                float top;
                                float bottom;
                                if (IsIntersects(r2, sf, out top, out bottom))
                                {
                                    // From 90 to 180 (lower left) labels are pushed down, and from
                                    // 180 to 270 (upper left) they are pushed up, with the same
                                    // edge clamps as on the right.
                                    if (offset < 180)
                                    {
                                        sf.Y = bottom + 18;
                                        if (sf.Y > cy - 9)
                                        {
                                            sf.Y = cy - 9;
                                        }
                                    }
                                    else
                                    {
                                        sf.Y = top - 18;
                                        if (sf.Y < -cy)
                                        {
                                            sf.Y = -cy;
                                        }
                                    }
                                }
                                r2.Add(sf);
                                g.DrawLine(pen, cos, sin, sf.X, sf.Y);
                                g.DrawString(label, font, Brushes.Black, sf.Location, format);
                            }
                        }
                        else
                        {
                            // This slice has no label, so the chart is reported as incomplete;
                            // start still advances so the following slices stay in place.
                            isFind = true;
                        }

                        start += angle;
                    }
                }

                // Painting white over the centre after all slices and leader lines are drawn also
                // hides any part of the lines that lies inside the hole.
                if (Data.Doughnut == 1)
                {
                    var rr = radius * 0.8f;
                    g.FillEllipse(Brushes.White, -rr, -rr, rr * 2, rr * 2);
                }

                // True only when every non-null point got a label.
                return !isFind;
            }
        }
    }
}
