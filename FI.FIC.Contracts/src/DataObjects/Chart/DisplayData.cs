using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A displayed value: the value itself, its formatted text and an optional colour.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DisplayData : FICDataTransferObject
    {
        [DataMember]
        public object Value { get; set; }
        [DataMember]
        public string DisplayValue { get; set; }
        [DataMember]
        public string Color { get; set; }
    }
}
