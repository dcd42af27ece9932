using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// A report cell referenced by a FIC data table.
    /// </summary>
    [Serializable]
    public class EReferencedCellData
    {
        public Guid InnerID { get; set; }
        public Guid ReportInnerID { get; set; }
        public Guid RowInnerID { get; set; }
        public Guid ColInnerID { get; set; }
        /// <summary>The cell value is precalculated and cached.</summary>
        public bool CalcCache { get; set; }
    }
}
