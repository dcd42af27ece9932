using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable
{
    /// <summary>
    /// The columns of a period data table taken from report cells (stored as XML).
    /// </summary>
    [Serializable]
    public class FRPTColumns : FICDataTransferObject
    {
        /// <summary>Data connection of the equipment (EQP) data, when the table uses one.</summary>
        public Guid EQPConnection { get; set; }
        public List<FRPTColumn> Columns { get; set; } = new List<FRPTColumn>();
    }
}
