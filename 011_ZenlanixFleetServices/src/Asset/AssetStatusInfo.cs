using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The latest value of one status attribute of an asset.
    /// </summary>
    public class AssetStatusInfo : FleetDataItem
    {
        public long AssetID { get; set; }
        public long AttributeID { get; set; }
        public string AttributeName { get; set; }
        public string Result { get; set; }
        public DateTime EventTime { get; set; }
        public DateTime EventLocalTime { get; set; }
    }
}
