/*
 * Extends the shared chart settings with a label tilt and with reference targets that GetMaxAxisY
 * and GetMaxAxisX fold into the axis ranges.
 */
namespace Zenlanix.Chart.Drawer.Contracts
{
    public class ScatterChartData : ChartData
    {
        /// <summary>
        /// Xlable 倾斜值
        /// </summary>
        public float LabelInclinedValue { get; set; }
        public DataTarget[] Targets { get; set; }
    }
}
