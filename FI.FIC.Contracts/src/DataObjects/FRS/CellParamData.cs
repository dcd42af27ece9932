/*
 * Carries the inputs of one report cell drill-down as plain settable properties: which report and
 * calculation, the user, the period, departments and locations, and the clicked cell by RowID and
 * ColID.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Parameters of a report cell drill-down: report, period, departments, locations and the cell clicked.
    /// </summary>
    [Serializable]
    public class CellParamData
    {
        public string RptID { get; set; }
        public string CalcID { get; set; }
        public string LgID { get; set; }
        public string UserID { get; set; }
        /// <summary>
        /// The period is split into separate year and month ints; nothing here checks that From
        /// comes before To or that months lie in 1 to 12.
        /// </summary>
        public int FromYear { get; set; }
        public int FromMonth { get; set; }
        public int ToYear { get; set; }
        public int ToMonth { get; set; }
        public string Department { get; set; }
        public string Location { get; set; }
        public bool IsDisplayPermissions { get; set; }
        public string DrillBy { get; set; }
        public string DrillID { get; set; }
        public int RowID { get; set; }
        public int ColID { get; set; }
        public string AdlDepartments { get; set; }
        public string AdlLocations { get; set; }
        /// <summary>
        /// The cell's own period is held as strings, apart from the int period fields above.
        /// </summary>
        public string CellFromYM { get; set; }
        public string CellToYM { get; set; }
        public int ValueType { get; set; }
    }
}
