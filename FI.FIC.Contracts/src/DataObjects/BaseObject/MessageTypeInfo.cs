/*
 * Describes a message type with plain properties and no base class. CreateTimeValue and the string
 * CreateTime are independent, and nothing here formats one from the other.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class MessageTypeInfo
    {
        public string IID { get; set; }
        public string MessageTypeName { get; set; }
        public string Description { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTimeValue { get; set; }
        public string CreateTime { get; set; }
    }
}
