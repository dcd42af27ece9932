using System;
using System.Collections.Generic;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// State of the extension of a business-line report: the rows and columns after extension
    /// with the rows and columns each was made from (same positions), the cells made for them,
    /// and the cell formulas of the report before extension (by row and column order index - 1).
    /// </summary>
    [Serializable]
    public class ExtendParameter
    {
        /// <summary>
        /// The report has been extended; it is not extended twice.
        /// </summary>
        public bool Completed { get; set; }

        public List<ReportRow> Rows { get; set; } = new List<ReportRow>();
        public List<ReportRow> SrcRows { get; set; } = new List<ReportRow>();
        public List<ReportColumn> Columns { get; set; } = new List<ReportColumn>();
        public List<ReportColumn> SrcColumns { get; set; } = new List<ReportColumn>();
        public List<ReportCell> Cells { get; set; } = new List<ReportCell>();

        /// <summary>
        /// string[rows, columns] of formulas.
        /// </summary>
        public Array Formulas { get; set; }
    }
}
