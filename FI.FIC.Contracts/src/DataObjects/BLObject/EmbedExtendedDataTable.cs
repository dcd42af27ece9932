/*
 * Has the same DLL and class name pair as EmbedExtendedDataConnection, plus an IID and a
 * DcTypeIID. It does not derive from that type, so the shared fields are declared twice.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class EmbedExtendedDataTable : FICDataTransferObject
    {
        [FIDatatableColumnMapping("RunDLL")]
        public string RunDLL { get; set; }
        [FIDatatableColumnMapping("RunDLLClassFullName")]
        public string RunDLLClassFullName { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("DcTypeIID")]
        public string DcTypeIID { get; set; }
    }
}
