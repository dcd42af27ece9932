/*
 * One end of a trip, held as TripOn or TripOff in AssetTripInfo. It carries LogId, the time pair,
 * coordinates, street, city and state, and a nullable Odometer with its OdometerUnit.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The location of a trip's on or off event.
    /// </summary>
    public class AssetTripLocationInfo : FleetDataItem
    {
        public long LogId { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime LocalAsofTime { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public double? Odometer { get; set; }
        public string OdometerUnit { get; set; }
    }
}
