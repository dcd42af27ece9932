using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// One alert layer of a map alert view with its parameters (pivots).
    /// </summary>
    public class MapAlertLayerDefinition : FleetDataItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public MapAlertLayerPivot[] Pivots { get; set; }
    }
}
