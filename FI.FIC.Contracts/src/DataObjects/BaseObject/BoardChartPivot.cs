/*
 * Links a chart to one of its pivots, with that pivot's caption. ChartIID is a Guid, while
 * ChartPivotIID is a string.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class BoardChartPivot
    {
        public Guid ChartIID { get; set; }
        public string ChartPivotIID { get; set; }
        public string PivotCaption { get; set; }
    }
}
