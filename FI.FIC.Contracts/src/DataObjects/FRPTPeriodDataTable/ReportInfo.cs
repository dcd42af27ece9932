using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// A report of a report list.
    /// </summary>
    [Serializable]
    public class ReportInfo : FICDataTransferObject
    {
        public string IID { get; set; }
        public string ReportName { get; set; }
    }
}
