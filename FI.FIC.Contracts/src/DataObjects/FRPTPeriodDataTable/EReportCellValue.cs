using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// A report cell value for one department, location and month.
    /// </summary>
    [Serializable]
    public class EReportCellValue
    {
        public Guid Key { get; set; }
        public string DepartmentID { get; set; }
        public string LocationID { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public decimal FValue { get; set; }
    }
}
