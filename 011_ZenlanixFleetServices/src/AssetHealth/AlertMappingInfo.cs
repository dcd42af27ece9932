using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// Maps a device code (source, SPN and FMI) to the alert types and categories of makes and models.
    /// </summary>
    public class AlertMappingInfo : FleetDataItem
    {
        public long Id { get; set; }
        public string Source { get; set; }
        public string SPN { get; set; }
        public string FMI { get; set; }
        public string Description { get; set; }
        public string EnhancedDescription { get; set; }
        public List<AlertMappingItem> Items { get; set; } = new List<AlertMappingItem>();
    }
}
