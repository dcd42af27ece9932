using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// An asset that can be dispatched, with its schedules and its distance to the jobsite.
    /// </summary>
    public class DispatchAssetInfo : FleetDataItem
    {
        public long AssetId { get; set; }
        public string AssetName { get; set; }
        public double? DistanceToDestJobSite { get; set; }
        public string DistanceUnit { get; set; }
        public List<string> AttachedAssets { get; set; } = new List<string>();
        public List<AssetScheduleInfo> Schedules { get; set; } = new List<AssetScheduleInfo>();
    }
}
