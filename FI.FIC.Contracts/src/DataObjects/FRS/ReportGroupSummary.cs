using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A group of financial reports with brief information of each.
    /// </summary>
    [Serializable]
    public class ReportGroupSummary
    {
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public ReportSummary[] Reports { get; set; }
    }
}
