/*
 * Extends DimChart with three lists, SXS, XYStyles and Targets. None of them has an initializer,
 * so each is null until assigned.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ScatterPlotChart : DimChart
    {
        public List<ChartY> SXS { get; set; }
        public List<ScatterPlotStyle> XYStyles { get; set; }
        public List<ScatterTargetStructure> Targets { get; set; }
    }
}
