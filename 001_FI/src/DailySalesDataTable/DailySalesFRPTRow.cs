using System;

namespace DailySalesDataTable
{
    /// <summary>
    /// One report row read by a daily sales column, with the IIDs of its month-to-date and
    /// year-to-date cells.
    /// </summary>
    public class DailySalesFRPTRow
    {
        public string RowName { get; set; }

        public Guid RowIID { get; set; }

        public Guid MTDCellIID { get; set; }

        public Guid YTDCellIID { get; set; }
    }
}
