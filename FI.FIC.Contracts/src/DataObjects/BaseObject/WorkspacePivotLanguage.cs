/*
 * Maps one row giving a workspace pivot's caption in one language. The row is keyed by its own IID
 * and linked to the pivot by WorkspacePivotIID. WorkSpacePivotInfo.Languages holds a list of
 * these.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class WorkspacePivotLanguage : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("WorkspacePivotIID")]
        public string WorkspacePivotIID { get; set; }
        [FIDatatableColumnMapping("LanguageCode")]
        public string LanguageCode { get; set; }
        [FIDatatableColumnMapping("WorkspacePivotCaption")]
        public string WorkspacePivotCaption { get; set; }
    }
}
