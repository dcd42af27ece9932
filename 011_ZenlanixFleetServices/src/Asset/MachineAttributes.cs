using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The attribute values of an asset, by category, and the tabs the categories show on.
    /// </summary>
    public class MachineAttributes : FleetDataItem
    {
        public List<MachineAttributeCategory> Category { get; set; } = new List<MachineAttributeCategory>();
        public List<MachineAttributeTab> Tabs { get; set; } = new List<MachineAttributeTab>();
    }
}
