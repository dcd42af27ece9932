using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A displayed financial report: title texts, column widths, rows and the error of its calculation.
    /// </summary>
    [Serializable]
    public class EReportDisplayData
    {
        public string Name = "";
        public string Title = "";
        public string DateText = "";
        public string UnitText = "";
        public string BottomText = "";
        /// <summary>One width per column (a field, as the renderer resizes it in place).</summary>
        public int[] ColWidths;
        public List<ERowDisplayData> DisplayRows;
        public int FixedCols;
        public int FixedRows;
        public int ErrorCode;
        public string ErrorMessage = "";
        /// <summary>Ticks of the time the report data were last refreshed.</summary>
        public long LastRefreshDataDatetime = DateTime.Now.Ticks;
        /// <summary>Comma separated departments the user may see in this report.</summary>
        public string UserPermissionDept = "";
        /// <summary>Comma separated locations the user may see in this report.</summary>
        public string UserPermissionLoc = "";
    }
}
