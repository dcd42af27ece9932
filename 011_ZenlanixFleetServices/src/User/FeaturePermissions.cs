using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Wire form of one feature with the permissions granted on it (Tuple&lt;Feature, Permissions[]&gt;,
    /// or a KeyValuePair&lt;int, Permissions[]&gt; whose key is Feature.Id).
    /// </summary>
    public class FeaturePermissions : FleetDataItem
    {
        public Feature Feature { get; set; }
        public Permissions[] Permissions { get; set; }
    }
}
