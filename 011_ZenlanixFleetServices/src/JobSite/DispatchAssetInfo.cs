using System;
using System.Collections.Generic;
using Newtonsoft.Json;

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
        // Filled, not replaced: the page's copy of an item (Helper.CloneProperty) adds these lists' items to its own.
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public List<string> AttachedAssets { get; } = new List<string>();
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public List<AssetScheduleInfo> Schedules { get; } = new List<AssetScheduleInfo>();
    }
}
