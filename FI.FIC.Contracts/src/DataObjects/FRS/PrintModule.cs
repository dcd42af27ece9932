/*
 * Holds one print module of a module file: its name, file, description and the class to run, each
 * mapped by FIDatatableColumnMapping to a column of the same name, plus its report relations.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A print module offered by a print module file (table PrintModule).
    /// </summary>
    [Serializable]
    public class PrintModule
    {
        [FIDatatableColumnMapping("ModuleName")]
        public string ModuleName { get; set; }
        [FIDatatableColumnMapping("FileName")]
        public string FileName { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
        [FIDatatableColumnMapping("RunDLL")]
        public string RunDLL { get; set; }
        [FIDatatableColumnMapping("RunDLLClassFullName")]
        public string RunDLLClassFullName { get; set; }
        /// <summary>
        /// Relations has no mapping attribute, unlike the other properties, and starts as an empty
        /// list rather than null.
        /// </summary>
        public List<ReportPrintRelation> Relations { get; set; } = new List<ReportPrintRelation>();
    }
}
