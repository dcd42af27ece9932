using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// One alert layer to query, with the values of its criteria and description parameters by name.
    /// </summary>
    public class MachineAlertLayerQueryParameter : FleetDataItem
    {
        public string LayerID { get; set; }
        public Dictionary<string, string> CriteriaParameters { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> AlertDescriptionParameters { get; set; } = new Dictionary<string, string>();
    }
}
