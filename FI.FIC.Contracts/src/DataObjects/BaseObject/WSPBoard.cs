/*
 * Describes a board placed in a workspace. Its mapped columns give the placement's IID, the board
 * and workspace IIDs, the board's index, the Selected and Personal flags and a user IID. Board and
 * PersonalData carry the board's structure and personal data beside the row fields.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class WSPBoard : FICDataTransferObject
    {
        /// <summary>
        /// Has no column mapping attribute, unlike the row fields below, so it is set apart from
        /// the mapped columns.
        /// </summary>
        public BoardStructure Board { get; set; }
        [FIDatatableColumnMapping("BoardID")]
        public string BoardIID { get; set; }
        [FIDatatableColumnMapping("BoardIndex")]
        public int BoardIndex { get; set; }
        [FIDatatableColumnMapping("Selected")]
        public bool Selected { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("WSPID")]
        public string WSPIID { get; set; }
        [FIDatatableColumnMapping("Personal")]
        public bool Personal { get; set; }
        [FIDatatableColumnMapping("UserIID")]
        public string UserIID { get; set; }
        /// <summary>
        /// Also carries no column mapping. It sits beside the mapped fields rather than coming from
        /// one.
        /// </summary>
        public BoardContainerPonseralData PersonalData { get; set; }
    }
}
