using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// A user an inspection can be e-mailed to.
    /// </summary>
    public class UserEmailInfo : FleetDataItem
    {
        public string UserIID { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
    }
}
