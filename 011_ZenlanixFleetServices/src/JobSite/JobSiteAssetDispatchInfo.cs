using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// The dispatch of an asset to a jobsite (for a requirement).
    /// </summary>
    public class JobSiteAssetDispatchInfo : FleetDataItem
    {
        public long DispatchId { get; set; }
        public long AssetId { get; set; }
        public string AssetName { get; set; }
        public string AssetTypeName { get; set; }
        public string AssetModelName { get; set; }
        /// <summary>
        /// The asset the dispatched asset is attached to (e.g. the truck of a trailer).
        /// </summary>
        public string AssignedToAssetName { get; set; }
        public string CurrentJobSiteName { get; set; }
        public string RequiredJobSiteName { get; set; }
        public string PointOfContact { get; set; }
        public string Notes { get; set; }
        public DateTime? BeginDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? MoveDate { get; set; }
        public DateTime? AddedOn { get; set; }
        public bool Completed { get; set; }
        public DateTime? CompletedTime { get; set; }
        public bool Deleted { get; set; }
        public DateTime? DeletedOn { get; set; }
    }
}
