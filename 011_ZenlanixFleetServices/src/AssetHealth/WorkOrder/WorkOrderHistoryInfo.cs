using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// One change in the history of a work order.
    /// </summary>
    public class WorkOrderHistoryInfo : FleetDataItem
    {
        public DateTime DateTime { get; set; }
        public string UpdateBy { get; set; }
        public string Detail { get; set; }
        public int UpdateType { get; set; }
        public WorkOrderUpdateStatus UpdateStatus { get; set; }
        public int Category { get; set; }
    }
}
