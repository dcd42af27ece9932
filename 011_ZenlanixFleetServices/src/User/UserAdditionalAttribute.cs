using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Per-user switches kept beside the user record.
    /// </summary>
    public class UserAdditionalAttribute : FleetDataItem
    {
        public string UserIID { get; set; }
        public bool AccessAllAssets { get; set; }
        public bool ExcelExports { get; set; }
        public bool WorkOrderFollower { get; set; }
    }
}
