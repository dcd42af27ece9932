/*
 * Holds a message type's IID, name and creator. Unlike most classes here, it does not derive from
 * FICDataTransferObject.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class MessageType
    {
        public string IID { get; set; }
        public string MessageTypeName { get; set; }
        public string Creater { get; set; }
    }
}
