/*
 * Describes a mobile device by string id, name and type, together with the asset it is bound to
 * (id, VIN, name, make, model, type), contractor and dealer ids, a shift history id, a third-party
 * mode flag and an acceptable-accuracy value.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.FITracker
{
    /// <summary>
    /// A mobile device running FI Tracker and the asset it is bound to.
    /// </summary>
    public class MobileDeviceInfo : FleetDataItem
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public long AssetID { get; set; }
        public string VIN { get; set; }
        public string Name { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string ContractorID { get; set; }
        public string DealerID { get; set; }
        public long ShiftHistoryID { get; set; }
        public bool ThirdPartyMode { get; set; }
        public double AcceptableAccuracy { get; set; }
    }
}
