using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// One merge of an asset into another.
    /// </summary>
    public class AssetMergeInfo : FleetDataItem
    {
        public DateTime MergeOn { get; set; }
        public DateTime CompletedOn { get; set; }
    }
}
