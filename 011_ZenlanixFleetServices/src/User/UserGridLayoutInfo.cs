using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// A saved column layout of a grid (menu); a public layout is offered to every user.
    /// </summary>
    public class UserGridLayoutInfo : FleetDataItem
    {
        public int ID { get; set; }
        public string UserIID { get; set; }
        public bool IsPublic { get; set; }
    }
}
