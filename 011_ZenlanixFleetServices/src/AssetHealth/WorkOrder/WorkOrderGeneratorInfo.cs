using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A rule that creates work orders from alerts.
    /// </summary>
    public class WorkOrderGeneratorInfo : FleetDataItem
    {
        public int Id { get; set; }
    }
}
