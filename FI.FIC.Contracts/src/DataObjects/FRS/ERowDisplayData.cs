using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A displayed financial report row.
    /// </summary>
    [Serializable]
    public class ERowDisplayData
    {
        /// <summary>Null unless set; a row without cells counts as empty.</summary>
        public List<ECellDisplayData> DisplayCells;
        public bool Combination;
        /// <summary>A page break follows this row when printed.</summary>
        public bool PageBreaker;
    }
}
