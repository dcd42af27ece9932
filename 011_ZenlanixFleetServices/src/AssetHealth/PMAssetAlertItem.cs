using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// The PM schedule of an asset and where the asset stands in it.
    /// </summary>
    public class PMAssetAlertItem : FleetDataItem
    {
        public long AssetId { get; set; }
        public string PMScheduleId { get; set; }
        public string PMIntervalId { get; set; }
        public string ServiceName { get; set; }
        public DateTime? LastAlertTime { get; set; }
        public DateTime? StartDate { get; set; }
        public double? StartHours { get; set; }
        public double? StartOdometer { get; set; }
        public int? StartIntervalValue { get; set; }
        public int UnMaintainedAlert { get; set; }
    }
}
