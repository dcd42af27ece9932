/*
 * Groups attribute items under a name and display text; Attributes starts as an empty list rather
 * than null.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class MachineAttributeCategory : FleetDataItem
    {
        public string Name { get; set; }
        public string DisplayText { get; set; }
        public int TabID { get; set; }
        public List<MachineAttributeItem> Attributes { get; set; } = new List<MachineAttributeItem>();
    }
}
