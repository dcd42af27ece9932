using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A row of a grid chart result.
    /// </summary>
    [Serializable]
    public class ChartGridRow
    {
        public DisplayData[] Values { get; set; }
        /// <summary>Height of the row (text, e.g. "18"); empty: the default height.</summary>
        public string RowHeight { get; set; }
        /// <summary>JSON of the total columns, on the total row.</summary>
        public string Structure { get; set; }
    }
}
