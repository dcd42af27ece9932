using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of an X/Y chart: X values and series.
    /// </summary>
    [Serializable]
    public class ChartResult : ChartResultBase
    {
        public string SecondGetIdentitifer { get; set; }
        public string YAxisFormat { get; set; }
        public string SecondYAxisFormat { get; set; }
        public ChartResultX[] XValues { get; set; }
        public Series[] Series { get; set; }
    }
}
