using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// A list (key, text) that alert layer parameters choose their values from.
    /// </summary>
    public class MapLookupDataSource : FleetDataItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public Zenlanix.Standard.StringKeyValue[] Items { get; set; }
    }
}
