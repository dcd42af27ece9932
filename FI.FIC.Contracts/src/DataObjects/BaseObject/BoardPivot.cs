/*
 * Groups BoardChartPivot entries under one caption. The list is null until assigned.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class BoardPivot
    {
        public string Caption { get; set; }
        public List<BoardChartPivot> BoardChartPivots { get; set; }
    }
}
