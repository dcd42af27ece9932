using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A data agent known to the connector server, as the FIC lists it: its id and name.
    /// </summary>
    public class AgentInformation : FICDataTransferObject
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
