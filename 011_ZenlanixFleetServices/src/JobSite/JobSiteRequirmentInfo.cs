using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// A requirement of a jobsite: assets it needs from BeginDate to EndDate, with the dispatches made.
    /// </summary>
    public class JobSiteRequirmentInfo : FleetDataItem
    {
        public long Id { get; set; }
        public long JobSiteID { get; set; }
        public string JobSiteName { get; set; }
        public string AssetTypeName { get; set; }
        public int Quantity { get; set; }
        public int ScheduledQuantity { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public int NumberOfDays { get; set; }
        public string PointOfContact { get; set; }
        public string Notes { get; set; }
        public string AddedByName { get; set; }
        public string FulfilledByName { get; set; }
        public DateTime? DeletedOn { get; set; }
        /// <summary>
        /// The dispatches made for the requirement.
        /// </summary>
        public List<JobSiteAssetDispatchInfo> Assets { get; set; } = new List<JobSiteAssetDispatchInfo>();
        /// <summary>
        /// Dispatches of other requirements that involve the same assets.
        /// </summary>
        public List<JobSiteAssetDispatchInfo> RelatedRequirementAssets { get; set; } = new List<JobSiteAssetDispatchInfo>();
    }
}
