using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// An asset as the inspection forms list it.
    /// </summary>
    public class AssetItem : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
