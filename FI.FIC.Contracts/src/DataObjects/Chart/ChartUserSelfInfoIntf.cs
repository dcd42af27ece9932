using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// The user's own filters of a chart, returned with its result.
    /// </summary>
    [Serializable]
    public class ChartUserSelfInfoIntf
    {
        public ChartFilter[] UserChartFilter { get; set; }
    }
}
