using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Brief information of a financial report or budget in a report list.
    /// </summary>
    [Serializable]
    public class ReportSummary
    {
        public string IID { get; set; }
        public string TableName { get; set; }
        public string LedgerID { get; set; }
        public string Version { get; set; }
        public bool IsLocked { get; set; }
        public string LastModifyTime { get; set; }
        /// <summary>0 for a plain budget, 1 for a budget with a forecast ledger.</summary>
        public int ReportType { get; set; }
        /// <summary>The user may enter data into it.</summary>
        public bool CanEntry { get; set; }
    }
}
