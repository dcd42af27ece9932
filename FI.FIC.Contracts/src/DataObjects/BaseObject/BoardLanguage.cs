/*
 * Holds the name and description of a board in one language, keyed by LanguageCode and the board's
 * IID. Each property is tagged with a column attribute of the same name.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class BoardLanguage : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("BoardIID")]
        public string BoardIID { get; set; }
        [FIDatatableColumnMapping("BoardName")]
        public string BoardName { get; set; }
        [FIDatatableColumnMapping("BoardDescription")]
        public string BoardDescription { get; set; }
        [FIDatatableColumnMapping("LanguageCode")]
        public string LanguageCode { get; set; }
    }
}
