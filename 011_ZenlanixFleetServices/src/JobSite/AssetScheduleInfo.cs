using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// A period an asset is scheduled at a jobsite.
    /// </summary>
    public class AssetScheduleInfo : FleetDataItem
    {
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public string JobSiteName { get; set; }
        /// <summary>
        /// The jobsite's HTML colour.
        /// </summary>
        public string Color { get; set; }
    }
}
