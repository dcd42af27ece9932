/*
 * One report cell used by a period data table column. Its numbers, positions and period bounds are
 * all plain strings, so nothing here parses them or checks their range.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// A report cell used by a period data table column.
    /// </summary>
    [Serializable]
    public class FRPTCell : FICDataTransferObject
    {
        public Guid CellIID { get; set; }
        public string CellName { get; set; }
        public string ReportNO { get; set; }
        public string RowNO { get; set; }
        public string ColumnNO { get; set; }
        public string Row { get; set; }
        public string Column { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// PeriodFrom and PeriodTo are free text; nothing here checks that the start comes before
        /// the end.
        /// </summary>
        public string PeriodFrom { get; set; }
        public string PeriodTo { get; set; }
    }
}
