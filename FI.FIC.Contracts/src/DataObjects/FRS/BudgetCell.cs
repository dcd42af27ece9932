/*
 * Describes one budget line: its position, kind, display settings and filters, plus lists of
 * accounts, per department and location accounts, year-to-date shares and translations. Each list
 * starts empty rather than null, and CellIsFixedDepAndLoc decides the line's mode from
 * DepAndLocAccounts alone.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A line (row cell) of a budget (table BudgetCell).
    /// </summary>
    [Serializable]
    public class BudgetCell
    {
        public Guid IID { get; set; }
        public Guid BudgetIID { get; set; }
        public int OrderIndex { get; set; }
        public BudgetCellType CellType { get; set; }
        public int Level { get; set; }
        public string Description { get; set; }
        public string EnterText { get; set; }
        public string Formula { get; set; }
        public string Ratio { get; set; }
        public string DepartmentFilter { get; set; }
        public string BranchFilter { get; set; }
        public string FixedFilter { get; set; }
        public DigitalFormat DisplayFormat { get; set; }
        public int Bold { get; set; }
        public int Indent { get; set; }
        public int Visible { get; set; }
        public int IsNegative { get; set; }
        public int ShowMoneySymbol { get; set; }
        public UnderlineType UnderLine { get; set; }
        public bool CanEdit { get; set; }
        /// <summary>
        /// Each list starts as an empty instance, so a new cell can be filled with Add without a
        /// null check, though a setter can still assign null.
        /// </summary>
        public List<BudgetAccount> Accounts { get; set; } = new List<BudgetAccount>();
        public List<BudgetDepAndLocAccount> DepAndLocAccounts { get; set; } = new List<BudgetDepAndLocAccount>();
        public List<BudgetDepAndLocYTDConfig> DepAndLocYTD { get; set; } = new List<BudgetDepAndLocYTDConfig>();
        public List<BudgetCellLanguage> Languages { get; set; } = new List<BudgetCellLanguage>();

        /// <summary>
        /// The line is bound to fixed departments and locations: its accounts are given per department and location.
        /// </summary>
        public bool CellIsFixedDepAndLoc()
        {
        // The null check is needed because the setter can replace the list; null and empty both
        // give false, so a single entry makes the line fixed.
        return DepAndLocAccounts != null && DepAndLocAccounts.Count > 0;
        }
    }
}
