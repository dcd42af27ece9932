using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A budget (table Budget): its settings, columns, cells (lines), translations and entered data.
    /// </summary>
    [Serializable]
    public class BudgetInfo
    {
        public Guid IID { get; set; }
        public string BudgetName { get; set; }
        public int BudgetVersion { get; set; }
        public string LedgerID { get; set; }
        public string ActualGL { get; set; }
        public string ForecastGL { get; set; }
        public int FixedColumns { get; set; }
        public int FixedRows { get; set; }
        public int UseABS { get; set; }
        public int Locked { get; set; }
        public string LockPassword { get; set; }
        public DateTime? LockTime { get; set; }
        public string LockUser { get; set; }
        public DateTime CreateTime { get; set; }
        public string CreateUser { get; set; }
        public DateTime ModifyTime { get; set; }
        public string ModifyUser { get; set; }
        public List<BudgetColumn> Columns { get; set; } = new List<BudgetColumn>();
        public List<BudgetCell> Cells { get; set; } = new List<BudgetCell>();
        public List<BudgetLanguage> Languages { get; set; } = new List<BudgetLanguage>();
        public List<BudgetDataEntry> DataEntries { get; set; } = new List<BudgetDataEntry>();
        /// <summary>Numeric entries cached while the budget is calculated, keyed by a hash of cell and column.</summary>
        public Dictionary<long, Dictionary<string, decimal>> CacheNumberDataEntrys { get; set; }
    }
}
