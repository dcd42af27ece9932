using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// An open alert of an asset.
    /// </summary>
    public class AssetAlertsInfo : FleetDataItem
    {
        public DateTime AlertLocalTime { get; set; }
        public string Description { get; set; }
    }
}
