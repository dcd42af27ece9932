/*
 * A CustomizableChart laid out as free columns, rows and cells. Each is an unmapped list that
 * starts null.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class FreeChart : CustomizableChart
    {
        public List<FreeChartColumn> FColumns { get; set; }
        public List<FreeChartRow> FRows { get; set; }
        public List<FreeChartCell> FCells { get; set; }
    }
}
