using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// One on period of an asset; Off is null while the asset is still on.
    /// </summary>
    public class OnOffEventItem : FleetDataItem
    {
        public DateTime? On { get; set; }
        public DateTime? Off { get; set; }
    }
}
