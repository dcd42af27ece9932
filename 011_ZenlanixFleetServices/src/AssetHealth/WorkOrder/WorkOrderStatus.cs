using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A work order status; StatusType 100 marks the completed status.
    /// </summary>
    public class WorkOrderStatus : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int StatusType { get; set; }
        public bool TechniciansAvailable { get; set; }
    }
}
