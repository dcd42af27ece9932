using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// An operation permission of a user: allowed or not.
    /// </summary>
    public class UserPermissionItem : FleetDataItem
    {
        public int ID { get; set; }
        public bool IsAllowed { get; set; }
    }
}
