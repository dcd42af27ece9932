/*
 * Describes a workspace: its name, owner, dates, category and sharing settings, as scalar
 * properties with column attributes. It also holds untagged nested data, namely personal data,
 * languages, boards, a board list and workspace pivots.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class WorkspaceStructure : FICDataTransferObject
    {
        [FIDatatableColumnMapping("WSPName")]
        public string WSPName { get; set; }
        /// <summary>
        /// Level is tagged with column IsPublic, so its column name differs from its property name.
        /// </summary>
        [FIDatatableColumnMapping("IsPublic")]
        public int Level { get; set; }
        [FIDatatableColumnMapping("Creater")]
        public string Creater { get; set; }
        public WorkspacePersonalData PersonalData { get; set; }
        public List<WorkSpaceLanguage> Languages { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        /// <summary>
        /// Boards and BoardList are two separate lists of different types, both untagged and null
        /// until assigned.
        /// </summary>
        public List<WSPBoard> Boards { get; set; }
        [FIDatatableColumnMapping("SelectBoardIID")]
        public string SelectBoardIID { get; set; }
        public List<WorkspacePivotStructure> WorkspacePivots { get; set; }
        /// <summary>
        /// CreateTime and ModifyTime are non-nullable DateTime values, so an unset one reads as
        /// DateTime.MinValue.
        /// </summary>
        [FIDatatableColumnMapping("CreateTime")]
        public DateTime CreateTime { get; set; }
        [FIDatatableColumnMapping("ModifyUser")]
        public string ModifyUser { get; set; }
        [FIDatatableColumnMapping("ModifyTime")]
        public DateTime ModifyTime { get; set; }
        [FIDatatableColumnMapping("WSPDescription")]
        public string WSPDescription { get; set; }
        /// <summary>
        /// CategoryIID is tagged with column CategoryID.
        /// </summary>
        [FIDatatableColumnMapping("CategoryID")]
        public string CategoryIID { get; set; }
        [FIDatatableColumnMapping("SecretType")]
        public int SecretType { get; set; }
        [FIDatatableColumnMapping("PublishType")]
        public int PublishType { get; set; }
        [FIDatatableColumnMapping("IsShare")]
        public int IsShare { get; set; }
        [FIDatatableColumnMapping("IsMyCreate")]
        public bool IsMyCreate { get; set; }
        public List<BoardStructure> BoardList { get; set; }
    }
}
