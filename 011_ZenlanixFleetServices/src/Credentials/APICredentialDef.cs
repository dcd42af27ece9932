using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenlanix.Fleet.Services.Credentials
{
    /// <summary>
    /// An API credential of a company. Only its id is read here; the other fields are those the
    /// credentials page posts, kept as they come (extension data) and sent on unchanged.
    /// </summary>
    public class APICredentialDef : FleetDataItem
    {
        public int ID { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
