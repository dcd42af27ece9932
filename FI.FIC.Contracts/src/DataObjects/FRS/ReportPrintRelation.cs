/*
 * Holds one ReportPrintRelation table row: which file and module print the report with the given
 * inner ID and name.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Which print module prints a report (table ReportPrintRelation).
    /// </summary>
    [Serializable]
    public class ReportPrintRelation
    {
        /// <summary>
        /// Each mapping names a column equal to the property's own name, so renaming a property
        /// leaves its mapped column unchanged.
        /// </summary>
        [FIDatatableColumnMapping("RptInnerID")]
        public Guid RptInnerID { get; set; }
        [FIDatatableColumnMapping("FileName")]
        public string FileName { get; set; }
        [FIDatatableColumnMapping("ModuleName")]
        public string ModuleName { get; set; }
        [FIDatatableColumnMapping("RptName")]
        public string RptName { get; set; }
    }
}
