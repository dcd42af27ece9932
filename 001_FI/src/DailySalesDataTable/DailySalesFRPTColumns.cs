using System;
using System.Collections.Generic;

namespace DailySalesDataTable
{
    /// <summary>
    /// Definition of a daily sales extended data table: the data connection of the equipment
    /// database and the output columns, each read from report cells.
    /// </summary>
    public class DailySalesFRPTColumns
    {
        public Guid EQPConnection { get; set; }

        public List<DailySalesFRPTColumn> Columns { get; set; } = new List<DailySalesFRPTColumn>();
    }
}
