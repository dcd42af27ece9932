/*
 * Holds the titles and description of one budget column in one language, keyed by LanguageCode and
 * linked to its budget and column by BudgetIID and BudgetColumnIID.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Titles of a budget column in one language (table BudgetColumnLanguage).
    /// </summary>
    [Serializable]
    public class BudgetColumnLanguage
    {
        public Guid IID { get; set; }
        public Guid BudgetIID { get; set; }
        public Guid BudgetColumnIID { get; set; }
        /// <summary>
        /// Nothing here checks that a column has only one row per code.
        /// </summary>
        public string LanguageCode { get; set; }
        public string Title { get; set; }
        public string Title1 { get; set; }
        public string Title2 { get; set; }
        public string Title3 { get; set; }
        public string Description { get; set; }
    }
}
