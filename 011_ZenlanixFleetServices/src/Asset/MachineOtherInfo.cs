using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The jobsites, contacts and groups of an asset; ContactIDs and GroupIDs are comma separated.
    /// </summary>
    public class MachineOtherInfo : FleetDataItem
    {
        public List<AssetJobsiteInfo> JobSites { get; set; }
        public string ContactIDs { get; set; }
        public string GroupIDs { get; set; }
    }
}
