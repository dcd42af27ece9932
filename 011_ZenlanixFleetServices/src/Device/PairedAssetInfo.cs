/*
 * Describes the asset in DeviceInfo.PairedAsset: its long id, VIN, name, year, and make, model and
 * type names, with a nullable engine-hours value and two nullable dates that stay null when unset.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Device
{
    /// <summary>
    /// The asset a device is paired with.
    /// </summary>
    public class PairedAssetInfo : FleetDataItem
    {
        public long Id { get; set; }
        public string VIN { get; set; }
        public string Name { get; set; }
        public int Year { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
        public double? EngineHours { get; set; }
        public DateTime? EngineHoursDate { get; set; }
        public DateTime? EngineHoursLocalDate { get; set; }
    }
}
