using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a grid chart: columns, rows and the total row.
    /// </summary>
    [Serializable]
    public class GridResult : ChartResultBase
    {
        public ChartGridColumn[] Columns { get; set; }
        public ChartGridRow[] Rows { get; set; }
        public ChartGridRow TotalRow { get; set; }
        public int DefaultFixedColumns { get; set; }
        /// <summary>Non-zero: the grid shows the creation time.</summary>
        public int DisplayCreateTime { get; set; }
        /// <summary>The saved column layout of the user no longer matched the columns.</summary>
        public bool HeaderChanged { get; set; }
    }
}
