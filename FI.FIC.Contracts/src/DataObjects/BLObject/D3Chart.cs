/*
 * Declares its own XS list, separate from D2Chart's, plus one ChartZ and a default Y held as a
 * string.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class D3Chart : DimChart
    {
        public List<ChartX> XS { get; set; }
        public ChartZ Z { get; set; }
        public string DefaultY { get; set; }
    }
}
