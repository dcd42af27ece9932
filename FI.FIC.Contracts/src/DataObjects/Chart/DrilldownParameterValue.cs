using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A value of a drill-down parameter, keyed by the IID of its chart item.
    /// </summary>
    [Serializable]
    public class DrilldownParameterValue : FICDataTransferObject
    {
        public string IID { get; set; }
        public string Value { get; set; }
    }
}
