using System;
using System.Collections.Generic;

namespace DailySalesDataTable
{
    /// <summary>
    /// One output column (given as ColumnName_Today, _MTD and _YTD): the report and its
    /// month-to-date and year-to-date columns, the report rows that are read, and the formula
    /// that combines the row values.
    /// </summary>
    public class DailySalesFRPTColumn
    {
        public string ColumnName { get; set; }

        public string Formula { get; set; }

        public Guid ReportNO { get; set; }

        public Guid MTDIID { get; set; }

        public Guid YTDIID { get; set; }

        public List<DailySalesFRPTRow> Rows { get; set; } = new List<DailySalesFRPTRow>();
    }
}
