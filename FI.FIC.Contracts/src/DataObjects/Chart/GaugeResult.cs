using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a gauge chart.
    /// </summary>
    [Serializable]
    public class GaugeResult : ChartResultBase
    {
        public DisplayData Value { get; set; }
        public decimal MaxValue { get; set; }
        public decimal MinValue { get; set; }
        public decimal[] SegmentValue { get; set; }
        public string[] Colors { get; set; }
        public DisplayData[] Labels { get; set; }
        public string UnitLabel { get; set; }
        public string DefaultY { get; set; }
        public FICColor GaugeColor { get; set; }
    }
}
