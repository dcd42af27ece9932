/*
 * Holds the formatting and width of one free chart column; it carries the same colour, border,
 * font and alignment set as FreeChartRow and FreeChartCell, and is tied to its chart by ChartIID.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A column of a free chart result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FreeChartColumn : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        [DataMember]
        public string ChartIID { get; set; }
        [DataMember]
        public string BackColor { get; set; }
        [DataMember]
        public string Border { get; set; }
        [DataMember]
        public string BorderColor { get; set; }
        [DataMember]
        public string FontColor { get; set; }
        [DataMember]
        public string Format { get; set; }
        /// <summary>
        /// ColumnWidth is an int, whereas ExtensionColumn.Width is a decimal.
        /// </summary>
        [DataMember]
        public int ColumnWidth { get; set; }
        [DataMember]
        public HAlignment HAlign { get; set; }
        [DataMember]
        public VAlignment VAlign { get; set; }
        [DataMember]
        public int Indent { get; set; }
        [DataMember]
        public int Bold { get; set; }
        [DataMember]
        public int Italic { get; set; }
        [DataMember]
        public int UnderLine { get; set; }
        [DataMember]
        public int FontSize { get; set; }
        /// <summary>
        /// LinkPath is a plain string; no check of its form is made here.
        /// </summary>
        [DataMember]
        public string LinkPath { get; set; }
        [DataMember]
        public int OrderIndex { get; set; }
        /// <summary>
        /// Visible is an int here, while PivotItem, Pivot and Series use a bool under the same
        /// name.
        /// </summary>
        [DataMember]
        public int Visible { get; set; }
    }
}
