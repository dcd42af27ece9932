using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// An item of a pivot list, with its children in a tree.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PivotItem : FICDataTransferObject
    {
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public string PID { get; set; }
        [DataMember]
        public bool HasData { get; set; }
        [DataMember]
        public bool Visible { get; set; } = true;
        [DataMember]
        public PivotItem[] Children { get; set; }
    }
}
