using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Name of a budget in one language (table BudgetLanguage).
    /// </summary>
    [Serializable]
    public class BudgetLanguage
    {
        public Guid IID { get; set; }
        public Guid BudgetIID { get; set; }
        public string LanguageCode { get; set; }
        public string BudgetName { get; set; }
        public string Description { get; set; }
    }
}
