using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// One entered or calculated budget value of a line and column for a department, location and month.
    /// </summary>
    [Serializable]
    public class BudgetDataEntry
    {
        public Guid IID { get; set; }
        public Guid BudgetIID { get; set; }
        public Guid BudgetCellIID { get; set; }
        public Guid BudgetColumnIID { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public int BudgetYear { get; set; }
        public int BudgetMonth { get; set; }
        public string BudgetDepartment { get; set; }
        public string BudgetLocation { get; set; }
        public decimal BudgetData { get; set; }
        public bool CanEdit { get; set; }
        public bool CanSave { get; set; }
        public bool IsNegative { get; set; }
    }
}
