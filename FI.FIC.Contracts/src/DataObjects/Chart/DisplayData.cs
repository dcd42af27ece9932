using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A displayed value: the value itself, its formatted text and an optional colour.
    /// </summary>
    [Serializable]
    public class DisplayData
    {
        public object Value { get; set; }
        public string DisplayValue { get; set; }
        public string Color { get; set; }
    }
}
