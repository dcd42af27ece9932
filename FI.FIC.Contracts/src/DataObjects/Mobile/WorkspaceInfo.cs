using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Mobile
{
    /// <summary>
    /// Brief information of a workspace for the mobile client.
    /// </summary>
    [Serializable]
    public class WorkspaceInfo : FICDataTransferObject
    {
        public string IID { get; set; }
        public string WSPName { get; set; }
        public string Description { get; set; }
        public string Creater { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
