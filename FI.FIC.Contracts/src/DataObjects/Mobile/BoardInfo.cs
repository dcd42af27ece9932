/*
 * Summarizes a board for the mobile client; FICDataTransferObject sends each property by name, and
 * the receiver skips names it lacks, leaving those properties at their defaults.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Mobile
{
    /// <summary>
    /// Brief information of a board for the mobile client.
    /// </summary>
    [Serializable]
    public class BoardInfo : FICDataTransferObject
    {
        public string IID { get; set; }
        public string BoardName { get; set; }
        public string Description { get; set; }
        public string Creater { get; set; }
        /// <summary>
        /// CreateTime is text here, but a DateTime in WorkspaceInfo.
        /// </summary>
        public string CreateTime { get; set; }
        public string Level { get; set; }
        public bool IsPersonal { get; set; }
    }
}
