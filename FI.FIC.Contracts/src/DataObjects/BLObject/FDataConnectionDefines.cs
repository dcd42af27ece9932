/*
 * Flat listing form of a data connection, with creator, modification, type, package and
 * secret-type details. IsSpecialDC combines a stored flag with FDataConnection.IsHostDC applied to
 * IID.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class FDataConnectionDefines : FICDataTransferObject
    {
        public string IID { get; set; }
        public string ConnectionName { get; set; }
        public string ConnectionString { get; set; }
        public string Description { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// A display string kept beside CreateTime; nothing here keeps the two in step.
        /// </summary>
        public string CreateTimeDisplay { get; set; }
        public DateTime ModifyTime { get; set; }
        public string ModifyUser { get; set; }
        public DataConnectionType ConnectionType { get; set; }
        public string EmbedExtendedIID { get; set; }
        public string Userid { get; set; }
        public string UserName { get; set; }
        public int PulishType { get; set; }
        public string PackageID { get; set; }
        /// <summary>True for the host's own connections, as FDataConnection.IsSpecialDC, and for one set so.</summary>
        public bool IsSpecialDC { get { return isSpecialDC || FDataConnection.IsHostDC(IID); } set { isSpecialDC = value; } }
        /// <summary>
        /// Holds only what the setter stored. The getter ORs it with IsHostDC(IID) on every read,
        /// so setting false still reads true for a host IID. Changing IID can also change the
        /// result.
        /// </summary>
        private bool isSpecialDC;
        public int SecretType { get; set; }
        public int ClientSecretType { get; set; }
        public bool Refences { get; set; }
        public bool IsPackage { get; set; }
        public string ProtectedDC { get; set; }
        public string ConnectionTypeStr { get; set; }
        public int InternalLevel { get; set; }
        public int MSSQLReadOnly { get; set; }
    }
}
