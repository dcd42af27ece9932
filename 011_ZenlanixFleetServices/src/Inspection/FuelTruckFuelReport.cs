/*
 * One day's fuel truck report: check-in and check-out, the master meter at start and end, the
 * total quantity, the inches left on the truck and each fueling as a FuelDetailItem.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// A fuel truck report of a day.
    /// </summary>
    public class FuelTruckFuelReport : FleetDataItem
    {
        public long Id { get; set; }
        public DateTime LocalCalendarDate { get; set; }
        public DateTime CheckInLocal { get; set; }
        /// <summary>
        /// Nullable, unlike CheckInLocal, so a report can have no check-out time.
        /// </summary>
        public DateTime? CheckOutLocal { get; set; }
        public double StartMasterMeter { get; set; }
        public double EndMasterMeter { get; set; }
        public double TotalQty { get; set; }
        public double InchesLeftonTruck { get; set; }
        public FuelDetailItem[] Items { get; set; }
    }
}
