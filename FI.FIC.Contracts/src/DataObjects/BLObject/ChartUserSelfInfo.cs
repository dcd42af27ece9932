/*
 * Collects one user's personal chart settings: filters, axis, refresh and fixed-column options,
 * levels and pivot values.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartUserSelfInfo : FICDataTransferObject
    {
        public List<ChartFilter> UserChartFilter { get; set; }
        /// <summary>
        /// These are nullable, so null is a third state apart from true and false for each option.
        /// </summary>
        public bool? SetYAxisToZero { get; set; }
        public bool? AutoRefresh { get; set; }
        public bool? UseChartPersonal { get; set; }
        public bool? FixedColumnsEnabled { get; set; }
        public int? FixedColumns { get; set; }
        public List<LevelValue> Levels { get; set; }
        public List<PivotValue> PivotValues { get; set; }
    }
}
