/*
 * Holds two mapped strings that name a DLL and a full class name for an embedded extended data
 * connection.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class EmbedExtendedDataConnection : FICDataTransferObject
    {
        [FIDatatableColumnMapping("RunDLL")]
        public string RunDLL { get; set; }
        [FIDatatableColumnMapping("RunDLLClassFullName")]
        public string RunDLLClassFullName { get; set; }
    }
}
