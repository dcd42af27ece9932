using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// A limit of a jobsite (e.g. the trucks it should have) that raises an alert when it is not met.
    /// </summary>
    public class JobSiteLimitItem : FleetDataItem
    {
        public long ID { get; set; }
        public long JobSiteID { get; set; }
        public string JobSiteName { get; set; }
        public bool Active { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public int MinTrucks { get; set; }
        public int MaxTrucks { get; set; }
        /// <summary>
        /// The asset type IDs, joined with commas.
        /// </summary>
        public string AssetTypes { get; set; }
        public string Notes { get; set; }
    }
}
