using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// What a report cell is: its row and column, whether it holds an account value, and its description.
    /// </summary>
    [Serializable]
    public class ECellData
    {
        public Guid RowInnerID { get; set; }
        public Guid ColInnerID { get; set; }
        public int RowOrderID { get; set; }
        public int ColOrderID { get; set; }
        public bool IsNumericValueCell { get; set; }
        public bool IsAccountCell { get; set; }
        public string Description { get; set; }
    }
}
