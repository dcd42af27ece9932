/*
 * Extends ChartResultBase with the X items and series of an X/Y chart and display formats for two
 * Y axes. It also carries an identifier for fetching a background result. ChartQueryResult.Data
 * can hold it as a ChartResultBase.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of an X/Y chart: X values and series.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChartResult : ChartResultBase
    {
        /// <summary>
        /// Mirrors ChartQueryParam.SecondGetIdentitifer. A caller sends it back on a second call to
        /// fetch a result still being calculated.
        /// </summary>
        [DataMember]
        public string SecondGetIdentitifer { get; set; }
        [DataMember]
        public string YAxisFormat { get; set; }
        [DataMember]
        public string SecondYAxisFormat { get; set; }
        [DataMember]
        public ChartResultX[] XValues { get; set; }
        [DataMember]
        public Series[] Series { get; set; }
    }
}
