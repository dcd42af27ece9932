using System.Collections.Generic;

namespace DailySalesDataTable
{
    /// <summary>
    /// The rows or the columns of one financial report, sent to the client as XML.
    /// </summary>
    public class DailySalesRowColList
    {
        public List<DailySalesRowCol> RCs { get; set; } = new List<DailySalesRowCol>();
    }
}
