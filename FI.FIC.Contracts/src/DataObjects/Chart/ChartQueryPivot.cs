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
        public string[] Values { get; set; }
        public int SelectedChildrenLeave { get; set; }
        public bool IsMulting { get; set; }
    }
}
