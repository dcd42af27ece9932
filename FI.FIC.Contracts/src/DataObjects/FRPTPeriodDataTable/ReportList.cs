using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// A list of reports, serialized (XML) for the period data table designer.
    /// </summary>
    [Serializable]
    public class ReportList : FICDataTransferObject
    {
        public List<ReportInfo> Reports { get; set; } = new List<ReportInfo>();
    }
}
