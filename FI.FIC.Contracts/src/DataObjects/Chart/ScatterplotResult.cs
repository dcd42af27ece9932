/*
 * Carries a scatter plot result: the point list, the target lines, and for each axis its item IID,
 * caption, format and optional bounds.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a scatter plot chart.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScatterplotResult : ChartResultBase
    {
        [DataMember]
        public string SeriesName { get; set; }
        [DataMember]
        public bool HideLabels { get; set; }
        [DataMember]
        public string XIID { get; set; }
        [DataMember]
        public string YIID { get; set; }
        [DataMember]
        public string XCaption { get; set; }
        [DataMember]
        public string YCaption { get; set; }
        [DataMember]
        public string XAxisFormat { get; set; }
        [DataMember]
        public string YAxisFormat { get; set; }
        /// <summary>
        /// The four bounds are nullable, so a null bound can be told apart from a bound of zero.
        /// </summary>
        [DataMember]
        public decimal? XMax { get; set; }
        [DataMember]
        public decimal? XMin { get; set; }
        [DataMember]
        public decimal? YMax { get; set; }
        [DataMember]
        public decimal? YMin { get; set; }
        [DataMember]
        public ScatterplotData[] Data { get; set; }
        /// <summary>
        /// Each target's TargetType picks its axis, 0 for X and 1 for Y, so this one array holds
        /// the targets of both axes.
        /// </summary>
        [DataMember]
        public ScatterplotTarget[] Target { get; set; }
    }
}
