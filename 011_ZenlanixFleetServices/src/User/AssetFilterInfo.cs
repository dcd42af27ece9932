using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// An asset in a user's filter template.
    /// </summary>
    public class AssetFilterInfo : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
    }
}
