using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result of a chart data query: the chart data or the error.
    /// </summary>
    [Serializable]
    public class ChartQueryResult : FICDataTransferObject
    {
        public uint ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>A ChartResultBase, or other data for charts of special classes (RSS text ...).</summary>
        public object Data { get; set; }
    }
}
