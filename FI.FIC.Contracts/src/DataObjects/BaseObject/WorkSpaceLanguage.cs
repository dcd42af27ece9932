/*
 * Maps one row giving a workspace's name and description in one language. The row is keyed by its
 * own IID, linked to the workspace by WorkSpaceIID, and LanguageCode selects the language.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class WorkSpaceLanguage : FICDataTransferObject
    {
        [FIDatatableColumnMapping("LanguageCode")]
        public string LanguageCode { get; set; }
        [FIDatatableColumnMapping("WorkSpaceName")]
        public string WorkSpaceName { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("WorkSpaceDescription")]
        public string WorkSpaceDescription { get; set; }
        /// <summary>
        /// Refers to the workspace these texts belong to, while IID above is this language row's
        /// own key.
        /// </summary>
        [FIDatatableColumnMapping("WorkSpaceIID")]
        public string WorkSpaceIID { get; set; }
    }
}
