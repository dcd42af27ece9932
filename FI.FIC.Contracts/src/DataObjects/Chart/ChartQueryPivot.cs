using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A pivot value chosen for a chart query.
    /// </summary>
    [Serializable]
    public class ChartQueryPivot : FICDataTransferObject
    {
        public string IID { get; set; }
        public PivotType PivotType { get; set; }
        // No values until chosen: the chart query reads Values.Length of a pivot it adds itself.
        public string[] Values { get; set; } = new string[0];
        public int SelectedChildrenLeave { get; set; }
        public bool IsMulting { get; set; }
    }
}
