/*
 * Adds a single gauge reading with its display text and colour, a min–max range, and per-segment
 * values, colours and labels to the shared chart settings.
 */
using System.Drawing;

namespace Zenlanix.Chart.Drawer.Contracts
{
    public class GaugeChartData : ChartData
    {
        public double Value { get; set; }
        public string DisplayValue { get; set; }
        public Color GaugeColor { get; set; }

        public Color[] Colors { get; set; }
        public string[] Labels { get; set; }
        public string UnitLabel { get; set; }

        public double[] SegmentValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }
}
