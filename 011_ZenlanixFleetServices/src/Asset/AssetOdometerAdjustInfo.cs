/*
 * Log row of an odometer adjustment keyed by LogId. It names the asset by AssetId, DisplayName and
 * VIN, and carries the new Odometer with its UOM, plus Notes and UserName.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// One manual adjustment of the odometer of an asset.
    /// </summary>
    public class AssetOdometerAdjustInfo : FleetDataItem
    {
        public long LogId { get; set; }
        public long AssetId { get; set; }
        public string DisplayName { get; set; }
        public string VIN { get; set; }
        /// <summary>
        /// AdjustmentTime and OdometerTime are separate fields, each with a local twin, so the two
        /// times may differ.
        /// </summary>
        public DateTime AdjustmentTime { get; set; }
        public DateTime AdjustmentLocalTime { get; set; }
        public DateTime OdometerTime { get; set; }
        public DateTime OdometerLocalTime { get; set; }
        public double Odometer { get; set; }
        public string UOM { get; set; }
        public string Notes { get; set; }
        public string UserName { get; set; }
    }
}
