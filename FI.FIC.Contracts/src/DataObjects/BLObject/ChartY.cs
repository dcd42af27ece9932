/*
 * Adds to ChartXYZ the settings of a Y value column. These cover its calculation and type, cell
 * expression, units and measure category, and axis format and type. They also cover the
 * column-or-line figure, colors, alignment, width, clock format and URL handling.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartY : ChartXYZ
    {
        [FIDatatableColumnMapping("CalcYType")]
        public CalcYTypeOption CalcYType { get; set; }
        [FIDatatableColumnMapping("YType")]
        public ChartYType YType { get; set; }
        [FIDatatableColumnMapping("CellExpression")]
        public string CellExpression { get; set; }
        [FIDatatableColumnMapping("Unit")]
        public int Unit { get; set; }
        /// <summary>
        /// A plain int with no ordering enforced; unset values are 0.
        /// </summary>
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("FieldType")]
        public int FieldType { get; set; }
        /// <summary>
        /// Like ColorSettings below, an unmapped list that starts null.
        /// </summary>
        public List<ChartXYLanguage> YLanguages { get; set; }
        [FIDatatableColumnMapping("AxisFormat")]
        public string AxisFormat { get; set; }
        [FIDatatableColumnMapping("ColumnOrLine")]
        public FigureType ColumnOrLine { get; set; }
        /// <summary>
        /// ShowFlags, KeyCaption, Alignment, CanFilter, CaptionForLanguage and FieldType are
        /// declared again in ChartX rather than in ChartXYZ. Code holding only a ChartXYZ therefore
        /// cannot reach them.
        /// </summary>
        [FIDatatableColumnMapping("ShowFlags")]
        public EShowFlags ShowFlags { get; set; }
        [FIDatatableColumnMapping("KeyCaption")]
        public string KeyCaption { get; set; }
        [FIDatatableColumnMapping("YAxisType")]
        public int YAxisType { get; set; }
        [FIDatatableColumnMapping("XYZFlag")]
        public FI.FIC.Contracts.DataObjects.Chart.ChartXYZFlag XYZFlag { get; set; }
        [FIDatatableColumnMapping("MultipleColors")]
        public bool MultipleColors { get; set; }
        [FIDatatableColumnMapping("MeasureCategory")]
        public int MeasureCategory { get; set; }
        /// <summary>
        /// Unit, OriginalUnit and DestinationUnit are three independent ints, and nothing here
        /// keeps them consistent.
        /// </summary>
        [FIDatatableColumnMapping("OriginalUnit")]
        public int OriginalUnit { get; set; }
        [FIDatatableColumnMapping("DestinationUnit")]
        public int DestinationUnit { get; set; }
        [FIDatatableColumnMapping("CaptionForLanguage")]
        public string CaptionForLanguage { get; set; }
        public List<ColumnColorSetting> ColorSettings { get; set; }
        [FIDatatableColumnMapping("Alignment")]
        public FI.FIC.Contracts.DataObjects.Chart.ColumnHorizontalAlignment Alignment { get; set; }
        [FIDatatableColumnMapping("ColumnWidth")]
        public decimal ColumnWidth { get; set; }
        [FIDatatableColumnMapping("ClockFormat")]
        public int ClockFormat { get; set; }
        [FIDatatableColumnMapping("ColumnBackColor")]
        public string ColumnBackColor { get; set; }
        [FIDatatableColumnMapping("CanFilter")]
        public int CanFilter { get; set; }
        /// <summary>
        /// CanFilter and IsURL are ints rather than bools, so any int value reaches them.
        /// </summary>
        [FIDatatableColumnMapping("IsURL")]
        public int IsURL { get; set; }
    }
}
