using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Year-to-date share of a budget line and column for one department and location.
    /// </summary>
    [Serializable]
    public class BudgetDepAndLocYTDConfig
    {
        public Guid IID { get; set; }
        public Guid BudgetIID { get; set; }
        public Guid BudgetCellIID { get; set; }
        public Guid BudgetColumnIID { get; set; }
        public string Percentages { get; set; }
        public string DepartmentID { get; set; }
        public string LocationID { get; set; }
    }
}
