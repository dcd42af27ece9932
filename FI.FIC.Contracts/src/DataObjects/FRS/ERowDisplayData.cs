using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A displayed financial report row.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ERowDisplayData : FICDataTransferObject
    {
        /// <summary>Null unless set; a row without cells counts as empty.</summary>
        [DataMember]
        public List<ECellDisplayData> DisplayCells;
        [DataMember]
        public bool Combination;
        /// <summary>A page break follows this row when printed.</summary>
        [DataMember]
        public bool PageBreaker;
    }
}
