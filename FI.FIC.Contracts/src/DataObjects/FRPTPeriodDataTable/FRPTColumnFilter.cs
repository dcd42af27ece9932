using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// A condition on a column of a period data table row (column, operator, value).
    /// </summary>
    [Serializable]
    public class FRPTColumnFilter : FICDataTransferObject
    {
        public string ColumnName { get; set; }
        public string Condition { get; set; }
        public string Value { get; set; }
    }
}
