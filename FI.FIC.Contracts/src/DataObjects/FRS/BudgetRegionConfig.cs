/*
 * Maps one row of the BudgetRegionConfig table to an object. Each property carries an
 * FIDatatableColumnMapping attribute that names its column, here always the same as the property
 * name. Unlike BudgetDepAndLocAccount, the IDs are strings, not Guids.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Share of a budget line for a department and location in a month (table BudgetRegionConfig).
    /// </summary>
    [Serializable]
    public class BudgetRegionConfig
    {
        /// <summary>
        /// The column name is a string literal in the attribute, so renaming a property leaves its
        /// mapping unchanged.
        /// </summary>
        [FIDatatableColumnMapping("BudgetIID")]
        public string BudgetIID { get; set; }
        [FIDatatableColumnMapping("BudgetCellIID")]
        public string BudgetCellIID { get; set; }
        [FIDatatableColumnMapping("DepartmentID")]
        public string DepartmentID { get; set; }
        [FIDatatableColumnMapping("LocationID")]
        public string LocationID { get; set; }
        [FIDatatableColumnMapping("ParentID")]
        public string ParentID { get; set; }
        [FIDatatableColumnMapping("Percentages")]
        public string Percentages { get; set; }
        [FIDatatableColumnMapping("AYM")]
        public string AYM { get; set; }
    }
}
