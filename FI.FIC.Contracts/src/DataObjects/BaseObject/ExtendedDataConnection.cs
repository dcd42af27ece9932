/*
 * Holds extra settings tied to a data connection. Its IID, DataConnectionIID, IsCAAuthentication
 * flag and integer LoginType map to columns. The LoginInfo object has no column mapping and is
 * null until assigned.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ExtendedDataConnection : FICDataTransferObject
    {
        public ExtendedDataConnectionLogin LoginInfo { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("DataConnectionIID")]
        public string DataConnectionIID { get; set; }
        [FIDatatableColumnMapping("IsCAAuthentication")]
        public bool IsCAAuthentication { get; set; }
        [FIDatatableColumnMapping("LoginType")]
        public int LoginType { get; set; }
    }
}
