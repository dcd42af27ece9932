using System;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// A user's IID, login ID and name (the users of a jobsite).
    /// </summary>
    public class UserNameInfo : FleetDataItem
    {
        public string IID { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
