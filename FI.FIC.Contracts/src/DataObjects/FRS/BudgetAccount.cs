/*
 * Holds one account row of a budget line, linked to its budget and line by BudgetIID and
 * BudgetCellIID; BudgetCell gathers these rows in its Accounts list.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// An account a budget line sums (table BudgetAccount).
    /// </summary>
    [Serializable]
    public class BudgetAccount
    {
        public Guid IID { get; set; }
        public Guid BudgetIID { get; set; }
        public Guid BudgetCellIID { get; set; }
        public string Account { get; set; }
        public string SubAccount { get; set; }
        public string FullAccount { get; set; }
        /// <summary>
        /// Percentages is kept as text, and nothing here parses or checks it.
        /// </summary>
        public string Percentages { get; set; }
    }
}
