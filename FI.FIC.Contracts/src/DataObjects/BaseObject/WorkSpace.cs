/*
 * Carries a workspace: IID, level, name, description, creator ID and name, secret type and
 * creation time. It also has IsMyCreate and IsFavorite flags and the user's pinned-board data. It
 * has no column mappings.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class WorkSpace : FICDataTransferObject
    {
        public string IID { get; set; }
        public int Level { get; set; }
        public string WSPName { get; set; }
        public string WSPDescription { get; set; }
        public string Creater { get; set; }
        public int SecretType { get; set; }
        public DateTime CreateTime { get; set; }
        public bool IsMyCreate { get; set; }
        public string CreaterName { get; set; }
        /// <summary>
        /// Is a WorkSpacePinBoards, whose XML form holds only the PinWorkSpaceBoard integer, read
        /// back as 0 when absent.
        /// </summary>
        public WorkSpacePinBoards PersonalData { get; set; }
        public bool IsFavorite { get; set; }
    }
}
