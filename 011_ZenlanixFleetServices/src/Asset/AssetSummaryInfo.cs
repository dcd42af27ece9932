using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The summary of an asset for the map and the asset page.
    /// </summary>
    public class AssetSummaryInfo : FleetDataItem
    {
        public AssetAddressInfo Location { get; set; }
        public AssetEngineHoursInfo EngineHours { get; set; }
        public AssetOdometerInfo Odometer { get; set; }
    }
}
