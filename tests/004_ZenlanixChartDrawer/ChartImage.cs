using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlanix.Chart.Drawer.Contracts;

namespace Tests.ChartDrawer
{
    /// <summary>
    /// Reads back what a drawer painted: pixels of one exact colour, their bounds, and the
    /// solid blocks (bars, columns) they form.
    /// </summary>
    internal static class ChartImage
    {
        public static bool Is(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B;

        public static int Count(Bitmap b, Color c)
        {
            var n = 0;
            for (var y = 0; y < b.Height; y++)
                for (var x = 0; x < b.Width; x++)
                    if (Is(b.GetPixel(x, y), c)) n++;
            return n;
        }

        public static Rectangle Bounds(Bitmap b, Color c)
        {
            int x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
            for (var y = 0; y < b.Height; y++)
                for (var x = 0; x < b.Width; x++)
                    if (Is(b.GetPixel(x, y), c))
                    {
                        if (x < x0) x0 = x;
                        if (y < y0) y0 = y;
                        if (x > x1) x1 = x;
                        if (y > y1) y1 = y;
                    }
            return x1 < 0 ? Rectangle.Empty : Rectangle.FromLTRB(x0, y0, x1 + 1, y1 + 1);
        }

        /// <summary>Mean row of the pixels of colour c in columns x-2..x+2; NaN when there are none.</summary>
        public static double MeanY(Bitmap b, Color c, int x)
        {
            var ys = Enumerable.Range(0, b.Height).Where(y => Enumerable.Range(x - 2, 5).Any(i => Is(b.GetPixel(i, y), c))).ToList();
            return ys.Count == 0 ? double.NaN : ys.Average();
        }

        /// <summary>
        /// Solid blocks of colour c: along rows (bars) or columns (columns). Each block gives its
        /// first row/column and its length across, in order of position.
        /// </summary>
        public static List<(int Start, int Length)> Blocks(Bitmap b, Color c, bool byRow)
        {
            var list = new List<(int, int)>();
            int outer = byRow ? b.Height : b.Width, inner = byRow ? b.Width : b.Height;
            var start = -1;
            var max = 0;
            for (var i = 0; i <= outer; i++)
            {
                var n = 0;
                for (var j = 0; i < outer && j < inner; j++)
                    if (Is(byRow ? b.GetPixel(j, i) : b.GetPixel(i, j), c)) n++;
                if (n > 0)
                {
                    if (start < 0) start = i;
                    if (n > max) max = n;
                }
                else if (start >= 0)
                {
                    list.Add((start, max));
                    start = -1;
                    max = 0;
                }
            }
            return list;
        }

        public static DataSeries Series(string name, params double?[] values) => new DataSeries
        {
            Name = name,
            SeriesType = SeriesType.Column,
            DataPoints = values.Select((v, i) => new DataPoint { X = i, Y = v, DisplayValue = v?.ToString() }).ToArray()
        };

        public static XValue[] Categories(params string[] labels) =>
            labels.Select(l => new XValue { Label = l }).ToArray();
    }
}
