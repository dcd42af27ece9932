using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A user who follows a work order.
    /// </summary>
    public class WorkOrderFollowerInfo : FleetDataItem
    {
        public int Id { get; set; }
        public long WorkOrderId { get; set; }
        public string UserIID { get; set; }
        public string UserName { get; set; }
    }
}
