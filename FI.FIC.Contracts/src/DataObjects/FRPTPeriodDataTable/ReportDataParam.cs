using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// Parameters of a report cell value query: the cell (Key), period and departments/locations.
    /// </summary>
    [Serializable]
    public class ReportDataParam
    {
        public Guid Key { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int FromYear { get; set; }
        public int FromMonth { get; set; }
        public int ToYear { get; set; }
        public int ToMonth { get; set; }
        public string Department { get; set; }
        public string Location { get; set; }
    }
}
