/*
 * Holds one data connection row: its type, connection string, name, level, integer flags, creation
 * time and package map to columns. IsSpecialDC combines a stored flag with a test on the IID, so
 * the IID alone can make a connection read as special.
 */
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
        /// <summary>
        /// CreateTime and CreateTimeDisplay are separate mapped values, and nothing here derives
        /// one from the other.
        /// </summary>
        [FIDatatableColumnMapping("CreateTime")]
        public DateTime CreateTime { get; set; }
        [FIDatatableColumnMapping("CreateTimeDisplay")]
        public string CreateTimeDisplay { get; set; }
        /// <summary>
        /// True for the host's own connections, whose IIDs start with HostDCIIDPrefix (the ones
        /// DataConnectionManager serves from the host's settings, their strings not encrypted),
        /// and for one set so.
        /// </summary>
        [FIDatatableColumnMapping("IsSpecialDC")]
        public bool IsSpecialDC { get { return isSpecialDC || IsHostDC(IID); } set { isSpecialDC = value; } }
        /// <summary>
        /// Backing value for IsSpecialDC. Setting IsSpecialDC to false only clears this field, so a
        /// connection whose IID starts with HostDCIIDPrefix still reads true.
        /// </summary>
        private bool isSpecialDC;
        internal const string HostDCIIDPrefix = "10000000-0000-0000-0000-";
        /// <summary>
        /// A null IID yields false. The test is an ordinal prefix match, so an IID holding the
        /// prefix's digits but missing its final hyphen does not match.
        /// </summary>
        internal static bool IsHostDC(string iid) => iid != null && iid.StartsWith(HostDCIIDPrefix, StringComparison.Ordinal);
        [FIDatatableColumnMapping("PackageID")]
        public string PackageID { get; set; }
        [FIDatatableColumnMapping("PulishType")]
        public int PulishType { get; set; }
    }
}
