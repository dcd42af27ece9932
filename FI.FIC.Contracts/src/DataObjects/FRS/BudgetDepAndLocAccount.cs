using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// An account of a budget line for one department and location and month (AYM).
    /// </summary>
    [Serializable]
    public class BudgetDepAndLocAccount
    {
        public Guid BudgetIID { get; set; }
        public Guid BudgetCellIID { get; set; }
        public string DepartmentID { get; set; }
        public string LocationID { get; set; }
        public string Account { get; set; }
        public string SubAccount { get; set; }
        public string FullAccount { get; set; }
        public string Percentages { get; set; }
        public string AYM { get; set; }
    }
}
