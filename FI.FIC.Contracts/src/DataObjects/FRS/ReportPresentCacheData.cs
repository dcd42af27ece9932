/*
 * Holds one calculation's cached HTML and fixed-area layout; these six properties match the first
 * six of ReportResultData, which adds the user's selection options on top.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Cached presentation (HTML) of a calculated report.
    /// </summary>
    [Serializable]
    public class ReportPresentCacheData
    {
        public string CalcID { get; set; }
        public string Html { get; set; }
        public int FixedWidth { get; set; }
        public string FixedRows { get; set; }
        public int FixedColsCount { get; set; }
        public string FixedRowCols { get; set; }
    }
}
