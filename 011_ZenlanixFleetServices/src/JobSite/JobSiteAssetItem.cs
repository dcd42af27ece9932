using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// An asset on (or near) a jobsite.
    /// </summary>
    public class JobSiteAssetItem : FleetDataItem
    {
        public long AssetId { get; set; }
        public string AssetName { get; set; }
        public string AssetName2 { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
        public bool OnSite { get; set; }
        /// <summary>
        /// How far the asset is from the jobsite, in DistanceUnits.
        /// </summary>
        public double DistanceFromSite { get; set; }
        public string DistanceUnits { get; set; }
        /// <summary>
        /// True when the service suggests the asset for the jobsite.
        /// </summary>
        public bool Suggested { get; set; }
    }
}
