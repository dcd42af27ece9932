using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// A fuel truck report as the report list shows it.
    /// </summary>
    public class FuelTruckFuelReportItem : FleetDataItem
    {
        public long Id { get; set; }
        public DateTime LocalCalendarDate { get; set; }
        public DateTime CheckInTimeLocal { get; set; }
        public DateTime? CheckOutTimeLocal { get; set; }
    }
}
