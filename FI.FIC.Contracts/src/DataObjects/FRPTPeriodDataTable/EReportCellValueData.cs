using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// Report cell values returned by a query, or the error of the query.
    /// </summary>
    [Serializable]
    public class EReportCellValueData
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public EReportCellValue[] CellValues { get; set; }
    }
}
