using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// A column of a period data table: report cells, a formula over them, or a constant with conditions.
    /// </summary>
    [Serializable]
    public class FRPTColumn : FICDataTransferObject
    {
        public string ColumnName { get; set; }
        public string Formula { get; set; }
        /// <summary>The column holds a constant (text) and no report cells.</summary>
        public bool IsConst { get; set; }
        public string Const { get; set; }
        public List<FRPTCell> Cells { get; set; } = new List<FRPTCell>();
        public List<FRPTConstFilter> ConstFilters { get; set; } = new List<FRPTConstFilter>();
    }
}
