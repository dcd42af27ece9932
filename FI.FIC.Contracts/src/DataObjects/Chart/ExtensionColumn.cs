/*
 * Carries one extra column of a chart result; each of its five properties is a DataMember, so all
 * of them travel when the object is serialized under its data contract.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// An extension column of a chart result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExtensionColumn : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        [DataMember]
        public string ColumnHeader { get; set; }
        [DataMember]
        public string ColumnTitle { get; set; }
        [DataMember]
        public decimal Width { get; set; }
        [DataMember]
        public int OrderIndex { get; set; }
    }
}
