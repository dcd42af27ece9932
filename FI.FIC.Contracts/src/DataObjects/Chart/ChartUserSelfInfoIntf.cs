using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// The user's own filters of a chart, returned with its result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChartUserSelfInfoIntf : FICDataTransferObject
    {
        [DataMember]
        public ChartFilter[] UserChartFilter { get; set; }
    }
}
