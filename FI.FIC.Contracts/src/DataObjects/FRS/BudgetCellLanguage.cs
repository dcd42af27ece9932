using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Texts of a budget line in one language (table BudgetCellLanguage).
    /// </summary>
    [Serializable]
    public class BudgetCellLanguage
    {
        public Guid IID { get; set; }
        public Guid BudgetIID { get; set; }
        public Guid BudgetCellIID { get; set; }
        public string LanguageCode { get; set; }
        public string Description { get; set; }
        public string EnterText { get; set; }
    }
}
