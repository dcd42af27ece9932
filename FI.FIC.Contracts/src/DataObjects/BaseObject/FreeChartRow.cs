/*
 * Holds one free chart row as mapped columns. These are its IID, owning chart, order, height
 * values and format, plus the styling fields shared with FreeChartColumn and FreeChartCell.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A stored row of a free chart's layout (the FreeChartRow table).
    /// </summary>
    public class FreeChartRow : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        /// <summary>
        /// RowHeight maps to its own column, separate from RowHight further down. Setting one
        /// leaves the other unchanged.
        /// </summary>
        [FIDatatableColumnMapping("RowHeight")]
        public int RowHeight { get; set; }
        /// <summary>
        /// Nothing here keeps OrderIndex unique among a chart's rows.
        /// </summary>
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("Format")]
        public string Format { get; set; }
        [FIDatatableColumnMapping("BackColor")]
        public string BackColor { get; set; }
        [FIDatatableColumnMapping("Border")]
        public string Border { get; set; }
        [FIDatatableColumnMapping("BorderColor")]
        public string BorderColor { get; set; }
        [FIDatatableColumnMapping("FontColor")]
        public string FontColor { get; set; }
        [FIDatatableColumnMapping("RowHight")]
        public int RowHight { get; set; }
        /// <summary>
        /// HAlign and VAlign take HAlignment and VAlignment values; when unset, each holds its
        /// enum's zero value.
        /// </summary>
        [FIDatatableColumnMapping("HAlign")]
        public HAlignment HAlign { get; set; }
        [FIDatatableColumnMapping("VAlign")]
        public VAlignment VAlign { get; set; }
        [FIDatatableColumnMapping("Indent")]
        public int Indent { get; set; }
        /// <summary>
        /// Bold, Italic, UnderLine, FontSize and Visible are integers that start at 0 on a new
        /// instance.
        /// </summary>
        [FIDatatableColumnMapping("Bold")]
        public int Bold { get; set; }
        [FIDatatableColumnMapping("Italic")]
        public int Italic { get; set; }
        [FIDatatableColumnMapping("UnderLine")]
        public int UnderLine { get; set; }
        [FIDatatableColumnMapping("FontSize")]
        public int FontSize { get; set; }
        [FIDatatableColumnMapping("Visible")]
        public int Visible { get; set; }
    }
}
