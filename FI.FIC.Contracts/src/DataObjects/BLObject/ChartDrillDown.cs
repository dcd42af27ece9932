/*
 * Describes one drill-down from a chart. Its IID, source and destination chart IIDs and Type are
 * mapped columns. The pivots, filters, Y choice and URL entries are unmapped nested parts.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartDrillDown : FICDataTransferObject
    {
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        public List<DrillDownPivot> DrilldownPivots { get; set; }
        public List<DrillDownFilter> DrillDownFilters { get; set; }
        public DrillDownY DrilldownY { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("DestChartIID")]
        public string DestChartIID { get; set; }
        [FIDatatableColumnMapping("Type")]
        public EMDrilldownType Type { get; set; }
        /// <summary>
        /// Because this is a list, one drill-down can carry several URL entries. It has no column
        /// mapping, so it starts null.
        /// </summary>
        public List<DrilldownForUrl> DrilldownUrl { get; set; }
    }
}
