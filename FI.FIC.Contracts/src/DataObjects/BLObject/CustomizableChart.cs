/*
 * Extends ChartItem with drill-downs, pivots, filters, Y columns and parameter values. DimChart,
 * FreeChart, Gauge, MapView and FRPT inherit these.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class CustomizableChart : ChartItem
    {
        public List<ChartDrillDown> DrillDowns { get; set; }
        public List<ChartPivotStructure> Pivots { get; set; }
        public List<ChartFilter> Filters { get; set; }
        public List<ChartY> YS { get; set; }
        public List<ChartParamValue> ParamValues { get; set; }
        /// <summary>
        /// A string only; nothing here checks it against DrillDowns.
        /// </summary>
        public string DefaultDrillDown { get; set; }
    }
}
