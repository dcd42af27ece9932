using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A database connection offered by a data agent, as the FIC lists it: its id, name and connection type.
    /// </summary>
    public class AgentDataConnectionInfo : FICDataTransferObject
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int ConnectionType { get; set; }
    }
}
