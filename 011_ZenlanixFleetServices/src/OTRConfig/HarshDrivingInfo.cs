/*
 * Holds one harsh driving event as the service returns it: the asset's identity, when and where
 * the event happened, its measurements, and whether it is excluded.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.OTRConfig
{
    /// <summary>
    /// A harsh driving event of an asset (hard acceleration, braking or turn) and where it was.
    /// </summary>
    public class HarshDrivingInfo : FleetDataItem
    {
        /// <summary>
        /// LogID is the value to put in the logids arrays of the exclude and include calls.
        /// </summary>
        public long LogID { get; set; }
        public long AssetID { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string VIN { get; set; }
        public int MakeID { get; set; }
        public int TypeID { get; set; }
        public int ModelID { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime AsofTimeLocal { get; set; }
        public string EventType { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Each measurement is a bare number, so read it together with the units string that
        /// follows it.
        /// </summary>
        public double StartingSpeed { get; set; }
        public string SpeedUnits { get; set; }
        public double Duration { get; set; }
        public string DurationUnits { get; set; }
        public double Magnitude { get; set; }
        public string MagnitudeUnits { get; set; }
        public bool Excluded { get; set; }
    }
}
