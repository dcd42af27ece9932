/*
 * Describes one pivot of a workspace: its caption, default, order, value and input modes, data
 * source and flags. Its language and relation lists sit alongside as untagged nested lists.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class WorkspacePivotStructure : FICDataTransferObject
    {
        /// <summary>
        /// Languages and WorkspacePivotRelations have no column attribute and no initializer, so
        /// they are null until assigned.
        /// </summary>
        public List<WorkspacePivotLanguage> Languages { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        public List<WorkspacePivotRelation> WorkspacePivotRelations { get; set; }
        [FIDatatableColumnMapping("WorkspaceIID")]
        public string WorkspaceIID { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("Caption")]
        public string Caption { get; set; }
        [FIDatatableColumnMapping("DefaultValue")]
        public string DefaultValue { get; set; }
        [FIDatatableColumnMapping("Flags")]
        public int Flags { get; set; }
        [FIDatatableColumnMapping("ValueMode")]
        public ChartPivotValueMode ValueMode { get; set; }
        /// <summary>
        /// The attribute string DataSoruceIID matches the property name letter for letter, so
        /// renaming one without the other leaves them different.
        /// </summary>
        [FIDatatableColumnMapping("DataSoruceIID")]
        public string DataSoruceIID { get; set; }
        [FIDatatableColumnMapping("InputType")]
        public int InputType { get; set; }
        /// <summary>
        /// IsMutiSelect and IsAll are bools, while ShowIDValue and UseGlobalFilter beside them are
        /// ints.
        /// </summary>
        [FIDatatableColumnMapping("IsMutiSelect")]
        public bool IsMutiSelect { get; set; }
        [FIDatatableColumnMapping("IsAll")]
        public bool IsAll { get; set; }
        [FIDatatableColumnMapping("ShowIDValue")]
        public int ShowIDValue { get; set; }
        [FIDatatableColumnMapping("UseGlobalFilter")]
        public int UseGlobalFilter { get; set; }
    }
}
