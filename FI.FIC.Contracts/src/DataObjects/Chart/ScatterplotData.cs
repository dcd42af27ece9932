/*
 * Carries one point of a scatter plot: its X and Y values, the series it belongs to as value and
 * text, and how it is drawn.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A point of a scatter plot result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScatterplotData : FICDataTransferObject
    {
        [DataMember]
        public DisplayDecimalData XValue { get; set; }
        [DataMember]
        public DisplayDecimalData YValue { get; set; }
        [DataMember]
        public object SeriesValue { get; set; }
        [DataMember]
        public string SeriesText { get; set; }
        /// <summary>
        /// Shape is a bare int; no enum in this code names its values.
        /// </summary>
        [DataMember]
        public int Shape { get; set; }
        [DataMember]
        public string Color { get; set; }
    }
}
