/*
 * Common base of ChartX, ChartY and ChartZ. It holds the caption, format, field name, visibility
 * and owning chart that each of them inherits. Every property is marked with a column mapping of
 * the same name.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartXYZ : FICDataTransferObject
    {
        [FIDatatableColumnMapping("Caption")]
        public string Caption { get; set; }
        [FIDatatableColumnMapping("CaptionbyLanguage")]
        public string CaptionbyLanguage { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
        [FIDatatableColumnMapping("FieldName")]
        public string FieldName { get; set; }
        [FIDatatableColumnMapping("Format")]
        public string Format { get; set; }
        [FIDatatableColumnMapping("HyperlinkDisplayText")]
        public string HyperlinkDisplayText { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        /// <summary>
        /// An int rather than a bool, so values beyond 0 and 1 pass through unchanged.
        /// </summary>
        [FIDatatableColumnMapping("UseDataSource")]
        public int UseDataSource { get; set; }
        /// <summary>
        /// Held as a string rather than a time zone type, so its format is not checked here.
        /// </summary>
        [FIDatatableColumnMapping("UseTimeZone")]
        public string UseTimeZone { get; set; }
        [FIDatatableColumnMapping("Visible")]
        public bool Visible { get; set; }
    }
}
