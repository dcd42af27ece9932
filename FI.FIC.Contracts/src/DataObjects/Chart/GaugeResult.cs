/*
 * Carries the result of a gauge chart: the current value with its text and colour, the scale
 * bounds, segment values with colours, labels and a unit label.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a gauge chart.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GaugeResult : ChartResultBase
    {
        [DataMember]
        public DisplayData Value { get; set; }
        /// <summary>
        /// MaxValue and MinValue are plain decimals, so unset bounds arrive as zero, unlike the
        /// nullable bounds of ScatterplotResult.
        /// </summary>
        [DataMember]
        public decimal MaxValue { get; set; }
        [DataMember]
        public decimal MinValue { get; set; }
        [DataMember]
        public decimal[] SegmentValue { get; set; }
        [DataMember]
        public string[] Colors { get; set; }
        [DataMember]
        public DisplayData[] Labels { get; set; }
        [DataMember]
        public string UnitLabel { get; set; }
        [DataMember]
        public string DefaultY { get; set; }
        [DataMember]
        public FICColor GaugeColor { get; set; }
    }
}
