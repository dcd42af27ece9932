/*
 * Carries an RGBA color, with each channel a byte from 0 to 255.
 */
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects
{
    /// <summary>
    /// The data contract serializer writes only members marked DataMember.
    /// </summary>
    [DataContract]
    public class FICColor : FICDataTransferObject
    {
        [DataMember]
        public byte Red { get; set; }
        [DataMember]
        public byte Green { get; set; }
        [DataMember]
        public byte Blue { get; set; }
        [DataMember]
        public byte Alpha { get; set; }
    }
}
