using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// An alert view of the map: its layers, and the lookup lists their parameters choose from.
    /// </summary>
    public class MapAlertViewDefinition : FleetDataItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public MapAlertLayerDefinition[] Layers { get; set; }
        public MapLookupDataSource[] LookupDataSources { get; set; }
    }
}
