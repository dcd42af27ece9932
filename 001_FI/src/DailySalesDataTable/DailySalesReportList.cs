using System.Collections.Generic;

namespace DailySalesDataTable
{
    /// <summary>
    /// The financial reports that a daily sales extended data table can read from, sent to the
    /// client as XML.
    /// </summary>
    public class DailySalesReportList
    {
        public List<DailySalesReport> Reports { get; set; } = new List<DailySalesReport>();
    }
}
