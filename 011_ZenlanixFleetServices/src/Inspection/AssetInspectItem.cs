/*
 * Carries one inspection as a list row: the asset it covers (id, name and VIN), when it was
 * committed and last updated, who last updated it, and the linked work order by id and number.
 * Each time comes in a pair, one of them marked Local.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// An inspection as the inspection lists show it.
    /// </summary>
    public class AssetInspectItem : FleetDataItem
    {
        public string Id { get; set; }
        public long AssetId { get; set; }
        public string AssetName { get; set; }
        public string VIN { get; set; }
        public DateTime CommitTime { get; set; }
        public DateTime CommitTimeLocal { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public DateTime LastUpdatedTimeLocal { get; set; }
        public string LastUpdatedByUserName { get; set; }
        public long WorkOrderId { get; set; }
        public string WorkOrderNumber { get; set; }
    }
}
