/*
 * One entry of DailySalesReportList: a financial report's ID and its name.
 */
namespace DailySalesDataTable
{
    public class DailySalesReport
    {
        public string IID { get; set; }

        public string ReportName { get; set; }
    }
}
