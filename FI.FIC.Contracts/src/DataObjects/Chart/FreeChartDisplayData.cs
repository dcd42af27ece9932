/*
 * Carries the calculated result of one free chart cell and points back to that cell by CellIID and
 * indexes; Data is typed object, so the data contract serializer must know its runtime type.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Calculated data of a free chart cell.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FreeChartDisplayData : FICDataTransferObject
    {
        [DataMember]
        public string CellIID { get; set; }
        [DataMember]
        public int RowIndex { get; set; }
        [DataMember]
        public int ColumnIndex { get; set; }
        [DataMember]
        public object Data { get; set; }
        [DataMember]
        public string Text { get; set; }
    }
}
