using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a financial report chart.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FrptChartDataResult : ChartResultBase
    {
        [DataMember]
        public FIFRSResultData FrptData { get; set; }
        [DataMember]
        public bool HeaderChanged { get; set; }
        /// <summary>Which title the report shows (0: the report name, 1: the report title).</summary>
        [DataMember]
        public int ShowTitleType { get; set; }
        /// <summary>Rows whose values are all zero are shown too.</summary>
        [DataMember]
        public bool ShowAllZeroData { get; set; }
    }
}
