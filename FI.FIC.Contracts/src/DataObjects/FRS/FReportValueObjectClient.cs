/*
 * Carries a financial report's identity, name, group, type and feature flags to clients as flat
 * settable properties, with no link to the report's content.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Brief information of a financial report for clients.
    /// </summary>
    [Serializable]
    public class FReportValueObjectClient
    {
        public Guid InnerID { get; set; }
        public string Name { get; set; }
        public string GroupID { get; set; }
        /// <summary>
        /// RptType is a plain int, not one of the enums shown here.
        /// </summary>
        public int RptType { get; set; }
        public bool CanSelectMutilDepartment { get; set; }
        public bool CanSelectMutilLocation { get; set; }
        public bool CanBeDataSource { get; set; }
        public bool CanUsePreformation { get; set; }
    }
}
