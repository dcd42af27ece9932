using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    public class PMIntervalItem : FleetDataItem
    {
        public string Id { get; set; }
        public string ScheduleId { get; set; }
        public string ServiceName { get; set; }
        public int Interval { get; set; }
        public bool Recurring { get; set; }
        /// <summary>
        /// A lower number wins where two intervals fall due together.
        /// </summary>
        public int Priority { get; set; }
    }
}
