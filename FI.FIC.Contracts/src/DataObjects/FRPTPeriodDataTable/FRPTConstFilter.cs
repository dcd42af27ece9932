using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// A conditional value of a constant column: the value given when the row meets the conditions.
    /// </summary>
    [Serializable]
    public class FRPTConstFilter : FICDataTransferObject
    {
        public string ConstValue { get; set; }
        public List<FRPTColumnFilter> ColumnFilter { get; set; } = new List<FRPTColumnFilter>();
    }
}
