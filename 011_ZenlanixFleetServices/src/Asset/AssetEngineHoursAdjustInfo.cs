/*
 * One row of the engine hours adjustment log, as GetEngineHoursAdjustmentHistory in
 * AssetDataAdjustClient returns it: the asset, when the change was made and for which reading
 * time, each in two time forms, the hours value, notes and user name.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// One manual adjustment of the engine hours of an asset.
    /// </summary>
    public class AssetEngineHoursAdjustInfo : FleetDataItem
    {
        public long LogId { get; set; }
        public long AssetId { get; set; }
        public string DisplayName { get; set; }
        public string VIN { get; set; }
        public DateTime AdjustmentTime { get; set; }
        public DateTime AdjustmentLocalTime { get; set; }
        public DateTime EngineHoursTime { get; set; }
        public DateTime EngineHoursLocalTime { get; set; }
        public double EngineHours { get; set; }
        public string Notes { get; set; }
        public string UserName { get; set; }
    }
}
