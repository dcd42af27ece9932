using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Wire form of one Tuple&lt;Feature, Permissions&gt; (PermissionProvider.GetUserPermissions).
    /// </summary>
    public class FeaturePermission : FleetDataItem
    {
        public Feature Feature { get; set; }
        public Permissions Permission { get; set; }
    }
}
