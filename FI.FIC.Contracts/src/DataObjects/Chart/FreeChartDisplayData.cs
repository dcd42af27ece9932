using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Calculated data of a free chart cell.
    /// </summary>
    [Serializable]
    public class FreeChartDisplayData
    {
        public string CellIID { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public object Data { get; set; }
        public string Text { get; set; }
    }
}
