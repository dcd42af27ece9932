/*
 * One X item of a chart result: IID, caption, field name, visibility and its DisplayData values.
 * ChartResult.XValues holds an array of these.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// An X item of a chart result with its values.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChartResultX : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public bool Visible { get; set; }
        /// <summary>
        /// Holds this X item's DisplayData entries, as ChartGridRow.Values does for a grid row.
        /// </summary>
        [DataMember]
        public DisplayData[] Values { get; set; }
    }
}
