using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// One trip of an asset from the on to the off event.
    /// </summary>
    public class AssetTripInfo : FleetDataItem
    {
        public long AssetId { get; set; }
        public AssetTripLocationInfo TripOn { get; set; }
        public AssetTripLocationInfo TripOff { get; set; }
        public double? TripDistance { get; set; }
        public string TripDistanceUnit { get; set; }
        public TimeSpan? TripTime { get; set; }
    }
}
