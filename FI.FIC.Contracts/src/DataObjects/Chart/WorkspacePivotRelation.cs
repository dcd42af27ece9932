using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Relation of a workspace pivot to a board pivot or a chart pivot.
    /// </summary>
    [Serializable]
    public class WorkspacePivotRelation : FICDataTransferObject
    {
        public bool IsBoard { get; set; }
        public string BoardIID { get; set; }
        public string ChartIID { get; set; }
        public string PivotIID { get; set; }
        public bool Personal { get; set; }
    }
}
