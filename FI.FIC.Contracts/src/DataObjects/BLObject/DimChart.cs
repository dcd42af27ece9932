/*
 * Extends CustomizableChart with extension columns, sorts, a target Y structure and a total row.
 * D1Chart, D2Chart and D3Chart build on it.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class DimChart : CustomizableChart
    {
        public List<ChartExtensionColumn> EColumns { get; set; }
        public List<ChartSort> Sorts { get; set; }
        public ChartTargetYStructure TargetY { get; set; }
        public ChartTotalRowStructure TotalRow { get; set; }
    }
}
