using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a grid chart: columns, rows and the total row.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GridResult : ChartResultBase
    {
        [DataMember]
        public ChartGridColumn[] Columns { get; set; }
        [DataMember]
        public ChartGridRow[] Rows { get; set; }
        [DataMember]
        public ChartGridRow TotalRow { get; set; }
        [DataMember]
        public int DefaultFixedColumns { get; set; }
        /// <summary>Non-zero: the grid shows the creation time.</summary>
        [DataMember]
        public int DisplayCreateTime { get; set; }
        /// <summary>The saved column layout of the user no longer matched the columns.</summary>
        [DataMember]
        public bool HeaderChanged { get; set; }
    }
}
