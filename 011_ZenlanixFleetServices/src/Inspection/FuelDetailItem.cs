/*
 * One fueling in a day's fuel truck report: when it happened in local time, the asset's meter
 * reading with its units, the truck's master meter, the quantity pumped and the quantity left on
 * the truck.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// One fueling in a fuel truck report.
    /// </summary>
    public class FuelDetailItem : FleetDataItem
    {
        public DateTime CommitTimeLocal { get; set; }
        public double AssetMeter { get; set; }
        public string AssetMeterUnits { get; set; }
        public double MasterMeter { get; set; }
        public double QtyPumped { get; set; }
        public double QtyOnTruck { get; set; }
    }
}
