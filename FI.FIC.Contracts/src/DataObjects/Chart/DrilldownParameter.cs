using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Parameters of a chart drill-down sent by the client: the clicked values and cell, or the alert message it comes from.
    /// </summary>
    [Serializable]
    public class DrilldownParameter : FICDataTransferObject
    {
        public string SelectedY { get; set; }
        public string SelectedXValue { get; set; }
        public string SelectedZValue { get; set; }
        public DrilldownParameterValue[] XValues { get; set; }
        public DrilldownParameterValue[] YSValues { get; set; }
        public DrilldownParameterValue[] ZValues { get; set; }
        public string DrilldownCellIID { get; set; }
        /// <summary>1 when the drill-down comes from a pushed alert message.</summary>
        public int IsAlert { get; set; }
        public string MessageID { get; set; }
        public string MessagePoolIID { get; set; }
    }
}
