using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.ServiceModel;

namespace FI.FIC.Contracts
{
    /// <summary>
    /// Information on the FIC server given to clients (version numbers and the like, as key/value pairs).
    /// </summary>
    [Serializable]
    public class FICServerInfo : FICDataTransferObject
    {
        public List<StringKeyValue> AdditionalParams { get; set; } = new List<StringKeyValue>();
    }
}
