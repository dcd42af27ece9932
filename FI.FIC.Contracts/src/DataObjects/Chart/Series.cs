/*
 * Carries one series of a chart result: its axis role, whether it is drawn as columns or lines and
 * against which Y axis, its colour, and its displayed values.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A series of a chart result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Series : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public ChartXYZFlag Type { get; set; }
        [DataMember]
        public FigureType ColumnOrLine { get; set; }
        /// <summary>
        /// YAxisType holds a YAxis value as an int, so 1 puts the series on the right axis.
        /// </summary>
        [DataMember]
        public int YAxisType { get; set; }
        [DataMember]
        public bool IsTarget { get; set; }
        [DataMember]
        public bool Visible { get; set; }
        [DataMember]
        public bool MultipleColors { get; set; }
        [DataMember]
        public string Color { get; set; }
        [DataMember]
        public DisplayData[] Values { get; set; }
    }
}
