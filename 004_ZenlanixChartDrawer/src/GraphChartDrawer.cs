/*
 * Base for drawers that paint a chart from the shared Data property onto a GDI+ image; each
 * subclass supplies DrawChart(Image) and calls the protected helpers. GetMaxAxisY and GetMaxAxisX
 * turn the data into rounded axis bounds plus a division count. CreateYAxis and CreateXAxis turn
 * those into labels and report how much space the labels need, and the Draw helpers paint them.
 * The Y-axis drawers expect the origin at the bottom-left corner of the plot. DrawTitle, DrawXAxis
 * and DrawRotateString move the Graphics origin, so the order of calls and the transform each one
 * leaves behind matter to whatever draws next.
 */
using Zenlanix.Chart.Drawer.Contracts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;

namespace Zenlanix.Chart.Drawer
{
    public abstract class GraphChartDrawer
    {
        private const int DECIMAL_LENGTH = 6;

        public abstract bool DrawChart(Image image);

        /// <summary>
        /// Shared input for every helper that is not static; it must be set before drawing, because
        /// CreateYAxis, CreateXAxis, GetMaxAxisY/X and the legend code all read it.
        /// </summary>
        public ChartData Data { get; set; }

        /// <summary>
        /// Changes how CreateXAxis measures unrotated labels: their width, capped at 200, is used
        /// instead of their height.
        /// </summary>
        protected virtual bool IsBar { get { return false; } }

        /// <summary>
        /// Returns the bitmap whatever the outcome, so the caller owns it and must dispose it;
        /// result carries the subclass's success flag.
        /// </summary>
        public virtual Image DrawChart(out bool result, int width = 0, int height = 0)
        {
            // Sizes below the A4 constants, including the default 0, are raised to them, so this
            // overload never produces a smaller canvas.
            if (width < Definitions.A4_WIDTH) width = Definitions.A4_WIDTH;
            if (height < Definitions.A4_HEIGHT) height = Definitions.A4_HEIGHT;
            var bmp = new Bitmap(width, height);
            result = DrawChart(bmp);
            return bmp;
        }

        /// <summary>
        /// Returns a Graphics that the caller must dispose; the canvas is already cleared to white
        /// so each draw starts from a blank image.
        /// </summary>
        protected static Graphics CreateGraphics(Image image)
        {
            var g = Graphics.FromImage(image);
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            g.Clear(Color.White);
            return g;
        }

        /// <summary>
        /// Returns the height used so the caller can shrink its drawing area by the same amount.
        /// With no title nothing moves and 0 comes back.
        /// </summary>
        protected static float DrawTitle(Graphics g, string title)
        {
            var sf = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Near
            };

            var font = new Font(Definitions.DEFAULT_FONT, Definitions.TITLE_FONT_SIZE);
            if (!String.IsNullOrEmpty(title))
            {
                g.DrawString(title, font, Brushes.Black, g.VisibleClipBounds.Width / 2, 0, sf);

                var height = g.MeasureString(title, font).Height;
                // Moves the origin below the title so every later coordinate is measured from
                // there; this shift stays in effect for the rest of the drawing.
                g.TranslateTransform(0, height);

                return height;
            }
            return 0;
        }

        /// <summary>
        /// Expects the origin at the bottom-left corner of the plot, so row tops run from
        /// -rect.Height for axis[0] up to 0 for the last item, matching CreateYAxis's order from
        /// max down to min. The rotated caption sits rect.X to the left of the origin.
        /// </summary>
        protected static void DrawYAxis(Graphics g, Font font, string label, AxisItem[] axis, RectangleF rect)
        {
            var sf = new StringFormat
            {
                Alignment = StringAlignment.Center
            };
            if (!String.IsNullOrEmpty(label))
            {
                DrawRotateString(g, label, font, Brushes.Black, -rect.X, -rect.Height / 2, -90, sf, true);
            }

            var sf2 = new StringFormat
            {
                Alignment = StringAlignment.Far,
                LineAlignment = StringAlignment.Center
            };

            var padding = 5;
            // Needs at least two items for a finite spacing. For example, 5 items on a
            // 400-pixel-high plot give a spacing of 100 and tops at -400, -300, -200, -100 and 0.
            var unit = rect.Height / (axis.Length - 1);

            for (var i = 0; i < axis.Length; i++)
            {
                // A 5-pixel tick to the left of the axis plus a light grid line across the full
                // plot width.
                var top = (i - axis.Length + 1) * unit;
                g.DrawString(axis[i].Label, font, Brushes.Black, -padding, top, sf2);
                g.DrawLine(Pens.Black, -padding, top, 0, top);
                g.DrawLine(Pens.LightGray, 0, top, rect.Width, top);
            }
        }

        /// <summary>
        /// The right-hand mirror of DrawYAxis: labels are left-aligned just past rect.Width and no
        /// grid lines are drawn, so it can be layered over the primary axis. The caption is rotated
        /// +90 and placed ypadding beyond the right edge.
        /// </summary>
        protected static void DrawSecondYAxis(Graphics g, Font font, string label, AxisItem[] axis, RectangleF rect, float ypadding)
        {
            var sf = new StringFormat
            {
                Alignment = StringAlignment.Center,
            };
            if (!String.IsNullOrEmpty(label))
            {
                DrawRotateString(g, label, font, Brushes.Black, rect.Width + ypadding, -rect.Height / 2, 90, sf, true);
            }

            var sf2 = new StringFormat
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center
            };

            var padding = 5;
            var unit = rect.Height / (axis.Length - 1);

            for (var i = 0; i < axis.Length; i++)
            {
                var top = (i - axis.Length + 1) * unit;
                g.DrawString(axis[i].Label, font, Brushes.Black, rect.Width + padding, top, sf2);
                g.DrawLine(Pens.Black, rect.Width + padding, top, rect.Width, top);
            }
        }

        /// <summary>
        /// Draws the caption with its bottom at xpadding below the origin, then one label per slot,
        /// and returns the slot width. An empty axis still draws the caption but returns 0.
        /// </summary>
        protected static float DrawXAxis(Graphics g, Font font, string label, AxisItem[] axis, RectangleF rect, float xpadding, float angle, float rightpadding = 0)
        {
            //x축 라벨
            var sf = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Far
            };
            g.DrawString(label, font, Brushes.Black, rect.Width / 2, xpadding, sf);

            //x축 좌표
            if (axis == null || axis.Length == 0) return 0;
            var sf2 = new StringFormat
            {
                Alignment = StringAlignment.Far,
                LineAlignment = StringAlignment.Center
            };
            // A positive angle starts the text at the tick point, a negative angle ends it there,
            // and an angle of 0 centres the text horizontally below the tick.
            if (angle > 0)
            {
                sf2.Alignment = StringAlignment.Near;
            }
            else if (angle == 0)
            {
                sf2.LineAlignment = StringAlignment.Near;
                sf2.Alignment = StringAlignment.Center;
            }

            var padding = 5;
            // rightpadding adds extra empty slots to the divisor; for example, a width of 600 with
            // 6 items and no right padding gives unit 100.
            var unit = rect.Width / (axis.Length + rightpadding);
            // Starts half a slot early, and 10 pixels down, because each DrawRotateString call
            // below advances the origin by one unit. With rightpadding 0 the labels therefore land
            // at slot centres 50, 150, …, 550.
            g.TranslateTransform(-unit * (0.5f - rightpadding), 10);
            for (var i = 0; i < axis.Length; i++)
            {
                // No reset here: the translation builds up across iterations, so each tick is
                // drawn at the current label's x, spanning from the axis line down to 5 pixels
                // below it.
                DrawRotateString(g, axis[i].Label, font, Brushes.Black, unit, 0, angle, sf2);
                g.DrawLine(Pens.Black, 0, -padding, 0, -10);
            }
            // Undoes the accumulated x shift and the 10-pixel drop, returning the origin to where
            // the caller had it.
            g.TranslateTransform(-unit * (axis.Length - (0.5f - rightpadding)), -10);

            return unit;
        }

        /// <summary>
        /// Builds count+1 labels running from max down to min, so axis[0] is the top value. For
        /// example, max 100, min 0 and count 5 give 100, 80, 60, 40, 20, 0. The padding output is
        /// the widest label's horizontal extent, raised to at least 18, plus 28.
        /// </summary>
        protected AxisItem[] CreateYAxis(Graphics g, Font font, double max, double min, int count, out float padding, float angle = 0, string format = null, bool isBar = false)
        {
            var arr = new AxisItem[count + 1];
            padding = 0;
            var unit = (max - min) / count;

            // A null format falls back to Data.YAxisFormat, and an empty result falls back to the
            // grouped two-decimal default.
            if (format == null) format = Data.YAxisFormat;
            if (String.IsNullOrEmpty(format)) format = "{0:#,##0.##}";

            for (var i = 0; i < arr.Length; i++)
            {
                var label = new AxisItem
                {
                    Value = max - unit * i
                };

                label.Label = String.Format(format, label.Value);

                arr[i] = label;

                var size = g.MeasureString(label.Label, font);
                float height = size.Width;
                // For rotated text, width × cos(90° − |angle|) is the horizontal share of the
                // label; a bar layout measures unrotated labels by height instead.
                if (angle != 0) height *= (float)Math.Cos(Radians(90 - Math.Abs(angle)));
                else if (isBar) height = size.Height;

                if (height > padding) padding = height;
            }

            if (padding < 18) padding = 18;
            padding = padding + 28;

            return arr;
        }

        /// <summary>
        /// Without a generator, label i comes from Data.XAxis[i], so Data.XAxis must hold at least
        /// count entries. The padding output is the tallest label's vertical extent, floored at 18,
        /// plus 28.
        /// </summary>
        protected AxisItem[] CreateXAxis(Graphics g, Font font, int count, out float padding, float angle = 0, Func<int, AxisItem> generator = null)
        {
            var arr = new AxisItem[count];
            padding = 0;
            for (var i = 0; i < arr.Length; i++)
            {
                AxisItem label;
                if (generator == null)
                {
                    label = new AxisItem
                    {
                        Value = Data.XAxis[i].Value ?? i,
                        Label = Data.XAxis[i].Label
                    };
                }
                else
                {
                    label = generator(i);
                }

                arr[i] = label;

                float height;

                // Rotated labels count only their vertical share of the width, and bar labels
                // count their full width, capped at 200 pixels.
                if (angle != 0)
                {
                    height = g.MeasureString(label.Label, font).Width;
                    height *= (float)Math.Cos(Radians(90 - Math.Abs(angle)));
                }
                else if (IsBar)
                {
                    height = g.MeasureString(label.Label, font).Width;
                    if (height > 200) height = 200;
                }
                else
                {
                    height = g.MeasureString(label.Label, font).Height;
                }

                if (height > padding) padding = height;
            }

            if (padding < 18) padding = 18;
            padding = padding + 28;

            return arr;
        }

        /// <summary>
        /// Rotation is applied about the translated point. Unless resetTranslate is set, the
        /// translation is left in place, which DrawXAxis relies on to step along the axis.
        /// </summary>
        protected static void DrawRotateString(Graphics g, string text, Font font, Brush brush, float dx, float dy, float angle, StringFormat format = null, bool resetTranslate = false)
        {
            g.TranslateTransform(dx, dy);
            g.RotateTransform(angle);
            g.DrawString(text, font, brush, 0, 0, format);
            g.RotateTransform(-angle);
            if (resetTranslate)
                g.TranslateTransform(-dx, -dy);
        }

        /// <summary>
        /// Builds an outline of the text inside rect, using the font's family, style and size; the
        /// caller owns the returned path.
        /// </summary>
        protected static GraphicsPath GetStringPath(string s, Font font, RectangleF rect, StringFormat format)
        {
            var p = new GraphicsPath();
            p.AddString(s, font.FontFamily, (int)font.Style, font.Size, rect, format);
            return p;
        }

        /// <summary>
        /// Unlike DrawRotateString, this always restores both the rotation and the translation.
        /// </summary>
        protected static void DrawRotatePath(Graphics g, GraphicsPath path, Pen pen, Brush brush, float dx, float dy, float angle)
        {
            g.TranslateTransform(dx, dy);
            g.RotateTransform(angle);
            g.DrawPath(pen, path);
            g.FillPath(brush, path);
            g.RotateTransform(-angle);
            g.TranslateTransform(-dx, -dy);
        }

        /// <summary>
        /// Splits value into a mantissa and a power of ten (value = result × 10^n) with |result| in
        /// [1, 10) for any non-zero input. Example: 0.25 scales up to 25 with n = -2, then back to
        /// 2.5 with n = -1; 3400 becomes 3.4 with n = 3. An input of 0 returns 0 with n = 0.
        /// </summary>
        private static float GetCappedValue(float value, out int n)
        {
            n = 0;

            while (value != Math.Round(value))
            {
                value *= 10;
                n--;
            }

            while (true)
            {
                float cappedValue = value / 10;

                if (Math.Abs(cappedValue) < 1)
                {
                    break;
                }

                value = cappedValue;
                n++;
            }
            return value;
        }

        /// <summary>
        /// Steps value up by interval until it reaches max, then rounds its leading digit; if that
        /// falls below max, the digit is bumped by one. Example: start 0, max 87, interval 21.75
        /// reaches 87, which is 8.7×10¹ rounded to 90. interval must be positive whenever value
        /// starts below max, or the stepping does not end.
        /// </summary>
        private static float GetCappedMaxValue(float value, float max, float interval)
        {
            for (; value < max; value += interval) ;
            int n;
            value = GetCappedValue(value, out n);
            var cvalue = (float)(Math.Round(value) * Math.Pow(10, n));
            if (cvalue < max)
            {
                value = (float)(Math.Round(value + 1f) * Math.Pow(10, n));
            }
            else
            {
                value = cvalue;
            }

            return value;
        }

        /// <summary>
        /// Mirror of GetCappedMaxValue that steps down to min and rounds. Example: -34 is -3.4×10¹,
        /// which rounds to -30; that is still above -34, so the digit moves to -4, giving -40.
        /// </summary>
        private static float GetCappedMinValue(float value, float min, float interval)
        {
            for (; value > min; value -= interval) ;
            int n;
            value = GetCappedValue(value, out n);
            var cvalue = (float)(Math.Round(value) * Math.Pow(10, n));
            if (cvalue > min)
            {
                value = (float)(Math.Round(value - 1f) * Math.Pow(10, n));
            }
            else
            {
                value = cvalue;
            }

            return value;
        }

        /// <summary>
        /// Produces rounded Y bounds and returns a division count that splits the range evenly. The
        /// result falls back to 0..1 with 1 division when there are no matching series or no
        /// non-null values. The bounds come from the data, from Y-axis targets, and from a rule
        /// that puts zero on a grid line when the range crosses it.
        /// </summary>
        protected int GetMaxAxisY(out float ymax, out float ymin, bool noZero = false, SeriesType? type = null, DataTarget[] targets = null)
        {
            var maxValue = double.MinValue;
            var minValue = double.MaxValue;
            var isStackType = false;
            List<DataSeries> series;
            // With a type given, Line selects the series flagged for the second axis and any other
            // type selects the rest. Stacking is only considered when no type is given.
            if (type.HasValue)
            {
                var second = type == SeriesType.Line;
                series = Data.Series.Where(s => s.IsSecondAxis == second).ToList();
            }
            else
            {
                series = Data.Series.ToList();
                isStackType = series.Any(s => s.SeriesType == SeriesType.Stack);
            }
            if (series.Count == 0)
            {
                ymax = 1;
                ymin = 0;
                return 1;
            }

            // Per-index running totals sized to the longest series; positive and negative values
            // are stacked separately.
            var length = series.Max(s => s.DataPoints.Length);
            var values = new double?[length];
            var nvalues = new double?[length];
            for (var i = 0; i < series.Count; i++)
            {
                for (int j = series[i].DataPoints.Length, k = 0; k < j; k++)
                {
                    var p = series[i].DataPoints[k];
                    if (p.Y != null)
                    {
                        var value = p.Y.Value;

                        // Example: at one index, stacked values 3, 5 and -2 give a positive total
                        // of 8 and a negative total of -2, and the range spans those totals rather
                        // than the single values.
                        if (isStackType)
                        {
                            if (value >= 0)
                            {
                                if (!values[k].HasValue)
                                {
                                    values[k] = value;
                                }
                                else
                                {
                                    values[k] += value;
                                }
                            }
                            else
                            {
                                if (!nvalues[k].HasValue)
                                {
                                    nvalues[k] = value;
                                }
                                else
                                {
                                    nvalues[k] += value;
                                }
                            }
                        }
                        else
                        {
                            if (value > maxValue)
                            {
                                maxValue = value;
                            }
                            if (value < minValue)
                            {
                                minValue = value;
                            }
                        }
                    }
                }
            }

            if (isStackType)
            {
                // Nullable Max/Min skip nulls and return null when every slot is null; this is
                // what the following checks rely on.
                var vmax = values.Max();
                var vmin = values.Min();
                var nmax = nvalues.Max();
                var nmin = nvalues.Min();

                if (!vmax.HasValue && !nmax.HasValue || !vmin.HasValue && !nmin.HasValue)
                {
                    ymax = 1;
                    ymin = 0;
                    return 1;
                }

                // When there are no positives, the negative total's max becomes the top, and when
                // there are no negatives, the positive total's min becomes the bottom.
                maxValue = !vmax.HasValue ? nmax.Value : vmax.Value;
                minValue = !nmin.HasValue ? vmin.Value : nmin.Value;
            }

            if (targets != null)
            {
                foreach (var t in targets)
                {
                    if (t.AxisType == AxisType.AxisY)
                    {
                        if (t.Value > maxValue)
                        {
                            maxValue = t.Value;
                        }
                        if (t.Value < minValue)
                        {
                            minValue = t.Value;
                        }
                    }
                }
            }

            // The sentinels survive only if no value and no Y target was seen.
            if (maxValue == double.MinValue || minValue == double.MaxValue)
            {
                ymax = 1;
                ymin = 0;
                return 1;
            }

            double interval;
            // The step used for rounding is a quarter of the dominant side. An all-negative range
            // is pinned to a top of 0 unless noZero is set.
            if (maxValue <= 0)
            {
                interval = (-minValue) / 4;
                if (noZero == false)
                {
                    maxValue = 0;
                }
            }
            else
            {
                interval = maxValue / 4;
            }

            if (noZero == false && maxValue == 0)
            {
                ymax = 0;
            }
            else
            {
                ymax = GetCappedMaxValue((float)minValue, (float)maxValue, (float)interval);
            }

            // With noZero, the minimum search starts from the data maximum rather than 0, so the
            // axis need not include zero.
            if (noZero)
            {
                ymin = (float)maxValue;
            }
            else
            {
                ymin = 0;
            }

            if (minValue < ymin)
            {
                ymin = GetCappedMinValue(ymin, (float)minValue, (float)interval);
                // Snaps float residue from the stepping loop back to 0.
                if (ymin > 0 && ymin < 0.000001) ymin = 0;

                if (ymax > 0 && ymin < 0 || noZero == false)
                {
                    bool changed = false;
                    // Tries bottoms of ymax scaled by -1/5, -1/2, -1, -2 and -5, taking the first
                    // one that reaches ymin. This keeps the positive-to-negative ratio a simple
                    // fraction. Example: ymax 100 and ymin -30 give -50. If ymin lies beyond
                    // -5×ymax, the loop after this one grows ymax by the same ratios instead.
                    for (int i = 5; i > 0; i--)
                    {
                        var yn = -ymax / i * (6 - i);
                        if (yn <= ymin)
                        {
                            ymin = yn;
                            changed = true;
                            break;
                        }
                    }
                    if (changed == false && ymax != 0)
                    {
                        for (int i = 5; i > 0; i--)
                        {
                            var yn = -ymin / i * (6 - i);
                            if (yn >= ymax)
                            {
                                ymax = yn;
                                break;
                            }
                        }
                    }
                }
            }

            // Scales the span to an integer and returns the smallest count of 6 or more that
            // divides it, or 5 for spans under 6. Examples: a span of 150 gives 6, a span of 70
            // gives 7, and 0.5 becomes 5, which returns 5.
            var n = 6;
            if (ymax == ymin) ymax = ymin + 1;
            var d = ymax - ymin;
            while (d != Math.Round(d))
            {
                d = d * 10;
            }

            if (d < n) return 5;
            while (d % n != 0)
            {
                n++;
            }

            return n;
        }

        /// <summary>
        /// Same idea as GetMaxAxisY for X values plus X-axis targets, but with no zero rule and
        /// with both bounds rounded outward. Returns the division count.
        /// </summary>
        protected int GetMaxAxisX(out float xmax, out float xmin, DataTarget[] targets = null)
        {
            var maxValue = double.MinValue;
            var minValue = double.MaxValue;

            if (Data.Series.Length == 0)
            {
                xmax = 1;
                xmin = 0;
                return 1;
            }

            for (var i = 0; i < Data.Series.Length; i++)
            {
                var sum = 0.0;
                for (int j = Data.Series[i].DataPoints.Length, k = 0; k < j; k++)
                {
                    var x = Data.Series[i].DataPoints[k].X;

                    if (x > maxValue)
                    {
                        maxValue = x;
                    }
                    if (x < minValue)
                    {
                        minValue = x;
                    }
                    sum += Math.Abs(x);
                }
            }
            if (targets != null)
            {
                foreach (var t in targets)
                {
                    if (t.AxisType == AxisType.AxisX)
                    {
                        if (t.Value > maxValue)
                        {
                            maxValue = t.Value;
                        }
                        if (t.Value < minValue)
                        {
                            minValue = t.Value;
                        }
                    }
                }
            }

            if (maxValue == double.MinValue || minValue == double.MaxValue)
            {
                xmax = 1;
                xmin = 0;
                return 1;
            }

            // A single distinct X is widened so the range is not empty: x = 5 gives 0..5, x = 0
            // gives -1..0, and x = -3 gives -4..-3.
            if (maxValue == minValue)
            {
                if (minValue > 0)
                {
                    minValue = 0;
                }
                else
                {
                    minValue = maxValue - 1;
                }
            }
            // Example: X values from 2 to 47 give an interval of 22.5; the max rounds to 50, the
            // min stays 2, and the span 48 divides into 6.
            var interval = (maxValue - minValue) / 2;
            xmax = GetCappedMaxValue((float)minValue, (float)maxValue, (float)interval);
            xmin = GetCappedMinValue((float)maxValue, (float)minValue, (float)interval);

            var n = 6;
            var d = xmax - xmin;
            while (d != Math.Round(d))
            {
                d = d * 10;
            }

            // Spans under 6 return the span itself as the count.
            if (d < n) return (int)d;
            while (d % n != 0)
            {
                n++;
            }

            return n;
        }

        /// <summary>
        /// Flows entries left to right and wraps when a row would exceed width. Returns a rectangle
        /// whose width is the widest row, whose height is the row count times the text height, and
        /// whose X centres it; Y is left at 0.
        /// </summary>
        protected RectangleF CalculateLegend(Graphics g, Font font, float width)
        {
            var x = 0f;
            var height = 0f;
            var size = default(RectangleF);

            for (var i = 0; i < Data.Series.Length; i++)
            {
                var series = Data.Series[i];
                var sf = g.MeasureString(series.Name, font);

                if (height == 0)
                {
                    height = sf.Height;
                }

                // 16-pixel swatch, a 4-pixel gap, the text, then 10 pixels before the next entry;
                // DrawLegend must use the same widths so both wrap at the same entries.
                var textWidth = 16 + 4 + sf.Width + 10;
                if (x + textWidth > width)
                {
                    if (x > size.Width)
                    {
                        size.Width = x;
                    }
                    height += sf.Height;
                    x = 0;
                }

                x += textWidth;
            }

            if (x > size.Width)
            {
                size.Width = x;
            }

            size.Height = height;
            size.X = (width - size.Width) / 2;

            return size;
        }

        /// <summary>
        /// Places the legend 4 pixels above the bottom edge given by height and returns its height,
        /// so the caller can reserve that space for the plot.
        /// </summary>
        protected float DrawLegend(Graphics g, Font font, float width, float height, Action<Graphics, Brush, float, float> drawer = null)
        {
            var size = CalculateLegend(g, font, width);
            var x = size.X;
            var y = height - size.Height - 4;
            var sf = new StringFormat
            {
                LineAlignment = StringAlignment.Center
            };

            for (var i = 0; i < Data.Series.Length; i++)
            {
                var series = Data.Series[i];
                // A series without its own colour takes a palette colour by index, wrapping around
                // the palette.
                var brush = new SolidBrush(series.Color == default(Color) ? Definitions.COLORS[i % Definitions.COLORS.Length] : series.Color);
                var sf2 = g.MeasureString(series.Name, font);
                var textWidth = 16 + 4 + sf2.Width + 10;

                // The extra pixel absorbs float differences, so rows break where CalculateLegend
                // broke them.
                if (x + textWidth > size.Width + size.X + 1)
                {
                    x = size.X;
                    y += sf2.Height;
                }


                // Column and stack series always get a square swatch; the other series types use
                // the custom drawer when one is given.
                if (drawer != null && series.SeriesType != SeriesType.Column && series.SeriesType != SeriesType.Stack)
                {
                    drawer(g, brush, x, y);
                }
                else
                {
                    g.FillRectangle(brush, x, y, 16, 16);
                }
                x += 20;

                // x was advanced past the swatch and gap; y + 8 centres the text on the 16-pixel
                // swatch.
                g.DrawString(series.Name, font, Brushes.Black, x, y + 8, sf);
                x += sf2.Width + 10;
            }

            return size.Height;
        }

        /// <summary>
        /// Reports whether rect overlaps any rectangle in the list. top and bottom return the
        /// smallest and largest Y across the whole list, whether or not anything overlaps; an empty
        /// list gives false, float.MaxValue and float.MinValue.
        /// </summary>
        protected static bool IsIntersects(List<RectangleF> rects, RectangleF rect, out float top, out float bottom)
        {
            var ret = false;
            var topValue = float.MaxValue;
            var bottomValue = float.MinValue;

            for (int i = rects.Count - 1; i >= 0; i--)
            {
                var r = rects[i];
                if (!ret && r.IntersectsWith(rect))
                {
                    ret = true;
                }

                if (r.Y < topValue)
                {
                    topValue = r.Y;
                }
                if (r.Y > bottomValue)
                {
                    bottomValue = r.Y;
                }
            }

            top = topValue;
            bottom = bottomValue;
            return ret;
        }

        protected static float Round(float value)
        {
            return (float)Math.Round(value);
        }

        /// <summary>
        /// Degrees to radians for Math.Cos/Math.Sin.
        /// </summary>
        protected static double Radians(float degree)
        {
            return degree * Math.PI / 180.0;
        }
    }
}
