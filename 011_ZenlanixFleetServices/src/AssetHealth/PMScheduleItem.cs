using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// A PM schedule; ScheduleType is e.g. HM, RDM or TBM.
    /// </summary>
    public class PMScheduleItem : FleetDataItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string UOM { get; set; }
        public string ScheduleType { get; set; }
        public string Notes { get; set; }
        public List<PMIntervalItem> Intervals { get; set; } = new List<PMIntervalItem>();
    }
}
