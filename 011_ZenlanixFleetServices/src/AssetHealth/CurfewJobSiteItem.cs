using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// A jobsite a curfew applies to.
    /// </summary>
    public class CurfewJobSiteItem : FleetDataItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
    }
}
