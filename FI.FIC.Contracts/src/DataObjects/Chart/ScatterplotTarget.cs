using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A target line of a scatter plot result.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScatterplotTarget : FICDataTransferObject
    {
        /// <summary>0 for a target on the X axis, 1 on the Y axis.</summary>
        [DataMember]
        public int TargetType { get; set; }
        [DataMember]
        public string Caption { get; set; }
        [DataMember]
        public decimal Value { get; set; }
        [DataMember]
        public string DisplayValue { get; set; }
        [DataMember]
        public string Color { get; set; }
        [DataMember]
        public int LineStyle { get; set; }
        [DataMember]
        public bool Visible { get; set; }
        [DataMember]
        public int Weight { get; set; }
    }
}
