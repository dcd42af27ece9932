using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// An X item of a chart result with its values.
    /// </summary>
    [Serializable]
    public class ChartResultX
    {
        public string IID { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public bool Visible { get; set; }
        public DisplayData[] Values { get; set; }
    }
}
