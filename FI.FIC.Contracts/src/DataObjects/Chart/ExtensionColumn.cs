using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// An extension column of a chart result.
    /// </summary>
    [Serializable]
    public class ExtensionColumn
    {
        public string IID { get; set; }
        public string ColumnHeader { get; set; }
        public string ColumnTitle { get; set; }
        public decimal Width { get; set; }
        public int OrderIndex { get; set; }
    }
}
