/*
 * Holds one cell of a free chart grid: its RowIndex and ColumnIndex, spans, content kind, how its
 * value is calculated, and styling. The scalar fields map to columns. Languages and DataFilters
 * are lists with no mapping and stay null until assigned.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class FreeChartCell : FICDataTransferObject
    {
        [FIDatatableColumnMapping("CellType")]
        public FreeChartCellType CellType { get; set; }
        /// <summary>
        /// Holds per-language variants of CellValue; each FreeChartCellLanguage repeats the cell
        /// and chart IIDs.
        /// </summary>
        public List<FreeChartCellLanguage> Languages { get; set; }
        [FIDatatableColumnMapping("CellValue")]
        public string CellValue { get; set; }
        /// <summary>
        /// ColumnIndex and RowIndex are plain integers. Nothing here checks them against ColSpan,
        /// RowSpan or the chart's row and column counts.
        /// </summary>
        [FIDatatableColumnMapping("ColumnIndex")]
        public int ColumnIndex { get; set; }
        [FIDatatableColumnMapping("RowIndex")]
        public int RowIndex { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        /// <summary>
        /// Takes one of the six FreeChartCellCalcType values; a cell never set reads as Sum, value
        /// 0.
        /// </summary>
        [FIDatatableColumnMapping("CellCalcType")]
        public FreeChartCellCalcType CellCalcType { get; set; }
        [FIDatatableColumnMapping("BackColor")]
        public string BackColor { get; set; }
        [FIDatatableColumnMapping("Border")]
        public string Border { get; set; }
        [FIDatatableColumnMapping("BorderColor")]
        public string BorderColor { get; set; }
        [FIDatatableColumnMapping("FontColor")]
        public string FontColor { get; set; }
        [FIDatatableColumnMapping("Format")]
        public string Format { get; set; }
        [FIDatatableColumnMapping("ColSpan")]
        public int ColSpan { get; set; }
        [FIDatatableColumnMapping("RowSpan")]
        public int RowSpan { get; set; }
        [FIDatatableColumnMapping("HAlign")]
        public HAlignment HAlign { get; set; }
        [FIDatatableColumnMapping("VAlign")]
        public VAlignment VAlign { get; set; }
        [FIDatatableColumnMapping("Indent")]
        public int Indent { get; set; }
        /// <summary>
        /// Bold, Italic and UnderLine are integers rather than bools, and a new instance holds 0
        /// for each.
        /// </summary>
        [FIDatatableColumnMapping("Bold")]
        public int Bold { get; set; }
        [FIDatatableColumnMapping("Italic")]
        public int Italic { get; set; }
        [FIDatatableColumnMapping("UnderLine")]
        public int UnderLine { get; set; }
        [FIDatatableColumnMapping("FontSize")]
        public int FontSize { get; set; }
        /// <summary>
        /// ValueType is free text rather than an enum, so nothing here limits its values.
        /// </summary>
        [FIDatatableColumnMapping("ValueType")]
        public string ValueType { get; set; }
        /// <summary>
        /// The cell's data filters (the FreeChartCellDataFilter rows): normal and group filters applied to its data table.
        /// </summary>
        public List<ChartFilter> DataFilters { get; set; }
    }
}
