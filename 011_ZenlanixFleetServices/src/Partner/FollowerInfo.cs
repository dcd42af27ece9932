using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Partner
{
    /// <summary>
    /// A user who follows a business partner.
    /// </summary>
    public class FollowerInfo : FleetDataItem
    {
        public int Id { get; set; }
    }
}
