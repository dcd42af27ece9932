using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The on/off events of one asset on a day.
    /// </summary>
    public class AssetsOnOffEvent : FleetDataItem
    {
        public long AssetId { get; set; }
        public List<OnOffEventItem> Events { get; set; } = new List<OnOffEventItem>();
    }
}
