using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// An asset in the short asset lists of a user.
    /// </summary>
    public class AssetListItem2Info : FleetDataItem
    {
        public long Id { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public string DisplayName { get; set; }
    }
}
