/*
 * Describes one budget column: its order, kind, titles, layout, number format, ledger and period
 * settings, formula and filters, with its translations kept in Languages. Each column points to
 * its budget through BudgetIID, and BudgetColumnLanguage rows point back to it through
 * BudgetColumnIID.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A column of a budget (table BudgetColumn).
    /// </summary>
    [Serializable]
    public class BudgetColumn
    {
        public Guid IID { get; set; }
        public Guid BudgetIID { get; set; }
        public int OrderIndex { get; set; }
        public BudgetColumnType ColumnType { get; set; }
        public string Title { get; set; }
        public string Title1 { get; set; }
        public string Title2 { get; set; }
        public string Title3 { get; set; }
        public string Description { get; set; }
        public int Width { get; set; }
        /// <summary>
        /// Visible, like IsActual, is an int rather than a bool, and nothing here limits it to 0
        /// and 1.
        /// </summary>
        public int Visible { get; set; }
        public DigitalFormat DisplayFormat { get; set; }
        public int Digits { get; set; }
        public string LedgerID { get; set; }
        public int BaseMonth { get; set; }
        public string Formula { get; set; }
        public string DepartmentFilter { get; set; }
        public string BranchFilter { get; set; }
        public int IsActual { get; set; }
        public bool CanEdit { get; set; }
        public bool IsStaticColumn { get; set; }
        /// <summary>The column takes part in the calculation.</summary>
        public bool NeedCalcColumn { get; set; }
        /// <summary>
        /// Starts as an empty list, not null, so translations can be added with Add right after
        /// construction.
        /// </summary>
        public List<BudgetColumnLanguage> Languages { get; set; } = new List<BudgetColumnLanguage>();
    }
}
