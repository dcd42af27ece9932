using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// A value offered in the alert mapping lists; Type 2 is a category.
    /// </summary>
    public class AlertMappingSourceInfo : FleetDataItem
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
    }
}
