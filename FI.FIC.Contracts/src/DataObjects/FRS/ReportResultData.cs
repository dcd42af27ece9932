using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A calculated financial report as the report page shows it: the HTML, its fixed rows and columns, and what the user may choose.
    /// </summary>
    [Serializable]
    public class ReportResultData
    {
        public string CalcID { get; set; }
        public string Html { get; set; }
        public int FixedWidth { get; set; }
        public string FixedRows { get; set; }
        public int FixedColsCount { get; set; }
        public string FixedRowCols { get; set; }
        public bool CanSelectDepts { get; set; }
        public bool CanSelectLocs { get; set; }
        public bool CanSelectMultiDepts { get; set; }
        public bool CanSelectMultiLocs { get; set; }
        public bool UseTreeView { get; set; }
        public bool ByDateRange { get; set; }
    }
}
