using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a financial report (FIFRS) chart: the displayed report or the error code of its calculation.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FIFRSResultData : FICDataTransferObject
    {
        [DataMember]
        public uint ErrorCode { get; set; }
        /// <summary>The displayed report (an FRS.EReportDisplayData) or other report data.</summary>
        [DataMember]
        public object FIFRSData { get; set; }
    }
}
