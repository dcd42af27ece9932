using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// Identifies a report cell to query: report, row and column.
    /// </summary>
    [Serializable]
    public class EQueryCellParam
    {
        public Guid ReportInnerID { get; set; }
        public Guid RowInnerID { get; set; }
        public Guid ColInnerID { get; set; }
    }
}
