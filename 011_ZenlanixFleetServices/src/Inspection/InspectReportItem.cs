using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// The last inspection of an asset, as the asset page shows it.
    /// </summary>
    public class InspectReportItem : FleetDataItem
    {
        public string Id { get; set; }
        public DateTime CommitTime { get; set; }
        public DateTime? LocalCommitTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public DateTime? LocalLastUpdatedTime { get; set; }
    }
}
