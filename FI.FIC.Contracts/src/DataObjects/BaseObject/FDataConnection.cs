using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class FDataConnection : FICDataTransferObject
    {
        [FIDatatableColumnMapping("ConnectionType")]
        public DataConnectionType ConnectionType { get; set; }
        [FIDatatableColumnMapping("ConnectionString")]
        public string ConnectionString { get; set; }
        [FIDatatableColumnMapping("ConnectionName")]
        public string ConnectionName { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("InternalLevel")]
        public int InternalLevel { get; set; }
        [FIDatatableColumnMapping("MSSQLReadOnly")]
        public int MSSQLReadOnly { get; set; }
        [FIDatatableColumnMapping("SecretType")]
        public int SecretType { get; set; }
        [FIDatatableColumnMapping("CreateTime")]
        public DateTime CreateTime { get; set; }
        [FIDatatableColumnMapping("CreateTimeDisplay")]
        public string CreateTimeDisplay { get; set; }
        [FIDatatableColumnMapping("IsSpecialDC")]
        public bool IsSpecialDC { get; set; }
        [FIDatatableColumnMapping("PackageID")]
        public string PackageID { get; set; }
        [FIDatatableColumnMapping("PulishType")]
        public int PulishType { get; set; }
    }
}
