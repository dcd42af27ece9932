/*
 * Carries a board's IID, name, description, creator, creation time, level and a private flag for
 * callers that need no board structure.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Brief information of a board.
    /// </summary>
    [Serializable]
    public class BoardInfo : FICDataTransferObject
    {
        public string IID { get; set; }
        public string BoardName { get; set; }
        public string BoardDescription { get; set; }
        public string Creater { get; set; }
        /// <summary>
        /// CreateTimeValue holds the creation time as a DateTime, while CreateTime and Level below
        /// are carried as strings.
        /// </summary>
        public DateTime CreateTimeValue { get; set; }
        public string CreateTime { get; set; }
        public string Level { get; set; }
        public bool IsPrivate { get; set; }
    }
}
