using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// A team intelligence inspection as the inspection lists show it.
    /// </summary>
    public class TeamInspectItem : FleetDataItem
    {
        public string Id { get; set; }
        public DateTime CommitTime { get; set; }
        public DateTime CommitTimeLocal { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public DateTime LastUpdatedTimeLocal { get; set; }
    }
}
