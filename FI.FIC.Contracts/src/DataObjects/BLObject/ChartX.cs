/*
 * Adds to ChartXYZ the settings of an X column: ID and name display, key caption, option mode,
 * show flags, language captions, alignment, width and filtering.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartX : ChartXYZ
    {
        [FIDatatableColumnMapping("DisplayName")]
        public bool DisplayName { get; set; }
        [FIDatatableColumnMapping("DisplayID")]
        public bool DisplayID { get; set; }
        [FIDatatableColumnMapping("KeyCaption")]
        public string KeyCaption { get; set; }
        [FIDatatableColumnMapping("FieldType")]
        public int FieldType { get; set; }
        [FIDatatableColumnMapping("OptionMode")]
        public EOptionMode OptionMode { get; set; }
        [FIDatatableColumnMapping("ShowFlags")]
        public EShowFlags ShowFlags { get; set; }
        public List<ChartXYLanguage> XLanguages { get; set; }
        /// <summary>
        /// This is a separate column from the inherited CaptionbyLanguage; the two names differ by
        /// more than case.
        /// </summary>
        [FIDatatableColumnMapping("CaptionForLanguage")]
        public string CaptionForLanguage { get; set; }
        [FIDatatableColumnMapping("Alignment")]
        public FI.FIC.Contracts.DataObjects.Chart.ColumnHorizontalAlignment Alignment { get; set; }
        /// <summary>
        /// An int here but a decimal in ChartY, so a width such as 120.5 fits only a Y column.
        /// </summary>
        [FIDatatableColumnMapping("ColumnWidth")]
        public int ColumnWidth { get; set; }
        [FIDatatableColumnMapping("CanFilter")]
        public int CanFilter { get; set; }
    }
}
