/*
 * Plain serializable summary of a financial report. Its properties are set and read with no
 * checks.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// Brief information of a financial report.
    /// </summary>
    [Serializable]
    public class EReportData
    {
        /// <summary>
        /// [Serializable] stores the hidden backing fields by name, so renaming an auto-property
        /// here breaks data already serialized with the old name.
        /// </summary>
        public Guid InnerID { get; set; }
        public string ReportName { get; set; }
        public string GroupID { get; set; }
        public int ReportType { get; set; }
        public bool CanSelectMutilDepartment { get; set; }
        public bool CanSelectMutilLocation { get; set; }
        public bool CanBeDataSource { get; set; }
    }
}
