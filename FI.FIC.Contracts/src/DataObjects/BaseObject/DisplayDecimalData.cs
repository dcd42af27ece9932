/*
 * Pairs a decimal with its display text; both members are marked for DataContract serialization,
 * which no other object here uses.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    [DataContract]
    public class DisplayDecimalData : FICDataTransferObject
    {
        [DataMember]
        public decimal Value { get; set; }
        [DataMember]
        public string DisplayValue { get; set; }
    }
}
