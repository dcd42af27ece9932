/*
 * Holds the header and title of one extension column in one language, chosen by LanguageCode;
 * ChartExtensionColumn keeps these rows in its ColumnLanguage list beside its own ColumnHeader and
 * ColumnTitle.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartExtensionColumnLanguage : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("LanguageCode")]
        public string LanguageCode { get; set; }
        [FIDatatableColumnMapping("ColumnHeader")]
        public string ColumnHeader { get; set; }
        [FIDatatableColumnMapping("ColumnTitle")]
        public string ColumnTitle { get; set; }
    }
}
