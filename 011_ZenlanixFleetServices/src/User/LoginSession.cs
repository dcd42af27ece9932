using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// A signed-in session and its user.
    /// </summary>
    public class LoginSession : FleetDataItem
    {
        public string SessionID { get; set; }
        public UserInfo User { get; set; }
    }
}
