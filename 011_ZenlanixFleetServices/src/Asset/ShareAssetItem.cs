using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// An asset in the share list, with its current sharing if any.
    /// </summary>
    public class ShareAssetItem : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
        public double? EngineHours { get; set; }
        public AssetShareInfo ShareInfo { get; set; }
    }
}
