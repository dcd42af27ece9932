using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    public class AlertMappingItem : FleetDataItem
    {
        public long Id { get; set; }
        public long MappingId { get; set; }
        /// <summary>
        /// -1 stands for all makes.
        /// </summary>
        public int Make { get; set; }
        public int[] Models { get; set; }
        public string AlertType { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// -1 when no category is set.
        /// </summary>
        public int CategoryId { get; set; }
    }
}
