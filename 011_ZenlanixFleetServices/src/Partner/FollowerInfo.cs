using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Partner
{
    /// <summary>
    /// A user who follows a business partner (as WorkOrderFollowerInfo does a work order).
    /// </summary>
    public class FollowerInfo : FleetDataItem
    {
        public int Id { get; set; }
        public string UserIID { get; set; }
        public string UserName { get; set; }
    }
}
