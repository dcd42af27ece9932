using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A point of a scatter plot result.
    /// </summary>
    [Serializable]
    public class ScatterplotData
    {
        public DisplayDecimalData XValue { get; set; }
        public DisplayDecimalData YValue { get; set; }
        public object SeriesValue { get; set; }
        public string SeriesText { get; set; }
        public int Shape { get; set; }
        public string Color { get; set; }
    }
}
