using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a scorecard (free) chart: its columns and rows.
    /// </summary>
    [Serializable]
    public class ScorecardResult : ChartResultBase
    {
        public FreeChartColumn[] Columns { get; set; }
        public FreeChartRow[] Rows { get; set; }
    }
}
