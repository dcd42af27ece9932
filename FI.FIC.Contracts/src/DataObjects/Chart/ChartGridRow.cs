using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A row of a grid chart result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChartGridRow : FICDataTransferObject
    {
        [DataMember]
        public DisplayData[] Values { get; set; }
        /// <summary>Height of the row (text, e.g. "18"); empty: the default height.</summary>
        [DataMember]
        public string RowHeight { get; set; }
        /// <summary>JSON of the total columns, on the total row.</summary>
        [DataMember]
        public string Structure { get; set; }
    }
}
