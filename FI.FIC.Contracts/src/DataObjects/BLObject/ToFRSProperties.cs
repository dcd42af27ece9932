/*
 * Pairs an Expression with a MappingField, both strings. SToFRSProperties derives from this type
 * to add AutoCalc.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ToFRSProperties : FICDataTransferObject
    {
        public string Expression { get; set; }
        public string MappingField { get; set; }
    }
}
