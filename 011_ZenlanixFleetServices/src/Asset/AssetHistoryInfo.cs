using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// One change in the history of an asset.
    /// </summary>
    public class AssetHistoryInfo : FleetDataItem
    {
        public DateTime? DateTime { get; set; }
    }
}
