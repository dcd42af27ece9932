using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.ServiceModel;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Parameters of a chart data query: the chart, chosen pivots and filters, drill-down and refresh flags.
    /// </summary>
    [Serializable]
    public class ChartQueryParam : FICDataTransferObject
    {
        public string ChartIID { get; set; }
        public bool Preview { get; set; }
        public bool IsFirstLoad { get; set; }
        public bool ForceRefresh { get; set; }
        public bool IsDrilldownRefresh { get; set; }
        public bool PivotOrSelectedYChanged { get; set; }
        public ChartQueryPivot[] Pivots { get; set; }
        public ChartFilter[] Filters { get; set; }
        public DrilldownParameter DrilldownParameter { get; set; }
        public List<StringKeyValue> Params { get; set; }
        /// <summary>Identifies a result being calculated in the background, fetched by a second call.</summary>
        public string SecondGetIdentitifer { get; set; }
    }
}
