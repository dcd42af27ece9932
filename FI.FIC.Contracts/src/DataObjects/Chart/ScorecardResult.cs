using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a scorecard (free) chart: its columns and rows.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScorecardResult : ChartResultBase
    {
        [DataMember]
        public FreeChartColumn[] Columns { get; set; }
        [DataMember]
        public FreeChartRow[] Rows { get; set; }
    }
}
