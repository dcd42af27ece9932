using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A target line of a scatter plot result.
    /// </summary>
    [Serializable]
    public class ScatterplotTarget
    {
        /// <summary>0 for a target on the X axis, 1 on the Y axis.</summary>
        public int TargetType { get; set; }
        public string Caption { get; set; }
        public decimal Value { get; set; }
        public string DisplayValue { get; set; }
        public string Color { get; set; }
        public int LineStyle { get; set; }
        public bool Visible { get; set; }
        public int Weight { get; set; }
    }
}
