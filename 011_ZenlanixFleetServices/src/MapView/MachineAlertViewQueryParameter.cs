using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// Selects the alert layers of a map view to query.
    /// </summary>
    public class MachineAlertViewQueryParameter : FleetDataItem
    {
        public string ViewID { get; set; }
        public List<MachineAlertLayerQueryParameter> Layers { get; set; } = new List<MachineAlertLayerQueryParameter>();
    }
}
