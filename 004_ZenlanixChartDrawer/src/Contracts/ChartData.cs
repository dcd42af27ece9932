/*
 * Plain data carriers that a drawer reads through its Data property: chart-wide settings, the
 * series, the X-axis entries, and reference targets whose values can widen an axis range. They
 * hold no logic; every rule about these values lives in the drawing code that reads them.
 */
using System.Drawing;

namespace Zenlanix.Chart.Drawer.Contracts
{
    public class DataTarget
    {
        public string Caption { get; set; }
        public AxisType AxisType { get; set; }
        public bool Visible { get; set; }
        public System.Drawing.Drawing2D.DashStyle DashStyle { get; set; }
        public Color Color { get; set; }
        public double Value { get; set; }
        public string DisplayValue { get; set; }
    }

    public class AxisItem
    {
        public double Value { get; set; }
        public string Label { get; set; }
        public float Angle { get; set; }
    }

    public class ChartData
    {
        public string Title { get; set; }
        public DataSeries[] Series { get; set; }
        /// <summary>
        /// The pie drawer compares this to exactly 1: that value punches a white hole at 80% of the
        /// radius, and any other value draws a full pie.
        /// </summary>
        public int Doughnut { get; set; }
        public string YLabel { get; set; }
        public string SecondYLabel { get; set; }
        public string XAxisFormat { get; set; }
        public string YAxisFormat { get; set; }
        public string SecondYAxisFormat { get; set; }
        public bool ShowLegend { get; set; }
        public XValue[] XAxis { get; set; }
        public string XLabel { get; set; }
        public float XInclinedValue { get; set; }
        public bool DisplayIndividualValues { get; set; }
        public bool DisplayDataPoints { get; set; }
    }

    public class XValue
    {
        /// <summary>
        /// When this is null, CreateXAxis uses the entry's index as its value.
        /// </summary>
        public double? Value { get; set; }
        public string Label { get; set; }
    }
}
