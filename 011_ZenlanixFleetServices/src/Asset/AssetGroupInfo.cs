using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class AssetGroupInfo : FleetDataItem
    {
        /// <summary>
        /// A new group gets its id from the caller (a new Guid).
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
