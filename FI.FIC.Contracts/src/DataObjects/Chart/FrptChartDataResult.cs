using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a financial report chart.
    /// </summary>
    [Serializable]
    public class FrptChartDataResult : ChartResultBase
    {
        public FIFRSResultData FrptData { get; set; }
        public bool HeaderChanged { get; set; }
        /// <summary>Which title the report shows (0: the report name, 1: the report title).</summary>
        public int ShowTitleType { get; set; }
        /// <summary>Rows whose values are all zero are shown too.</summary>
        public bool ShowAllZeroData { get; set; }
    }
}
