/*
 * Describes one cell of a free chart result: where it sits through its row and column indexes and
 * spans, how it is formatted, and the calculated display data it shows. Rows hold these cells in
 * FreeChartRow.FCells.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A cell of a free chart result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FreeChartCell : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        /// <summary>
        /// ChartIID ties the cell to its chart, the same field FreeChartColumn and FreeChartRow
        /// carry.
        /// </summary>
        [DataMember]
        public string ChartIID { get; set; }
        [DataMember]
        public int RowIndex { get; set; }
        [DataMember]
        public int ColumnIndex { get; set; }
        [DataMember]
        public int RowSpan { get; set; }
        [DataMember]
        public int ColSpan { get; set; }
        [DataMember]
        public FreeChartCellType CellType { get; set; }
        [DataMember]
        public FreeChartCellCalcType CellCalcType { get; set; }
        [DataMember]
        public string CellValue { get; set; }
        [DataMember]
        public string ValueType { get; set; }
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
        [DataMember]
        public HAlignment HAlign { get; set; }
        [DataMember]
        public VAlignment VAlign { get; set; }
        [DataMember]
        public int Indent { get; set; }
        /// <summary>
        /// Bold, Italic and UnderLine are ints rather than bools, as on FreeChartColumn and
        /// FreeChartRow.
        /// </summary>
        [DataMember]
        public int Bold { get; set; }
        [DataMember]
        public int Italic { get; set; }
        [DataMember]
        public int UnderLine { get; set; }
        [DataMember]
        public int FontSize { get; set; }
        /// <summary>
        /// The display data has a cell IID and row and column indexes of its own; nothing here
        /// keeps them in step with this cell, so code that builds one sets both.
        /// </summary>
        [DataMember]
        public FreeChartDisplayData Data { get; set; }
    }
}
