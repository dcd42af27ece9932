/*
 * Location reading of an asset from one DataSource and SubSource, with an IsPrimary flag, returned
 * in arrays by GetAssetCurrentLocation and GetAssetLocationHistory. Speed and PostedSpeedLimit
 * each carry their own unit string, and Heading is an int.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class AssetLocationInfo : FleetDataItem
    {
        public long AssetID { get; set; }
        public string DataSource { get; set; }
        public string SubSource { get; set; }
        public string DataSourceName { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime AsofTimeLocal { get; set; }
        public bool IsPrimary { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Heading { get; set; }
        public double Speed { get; set; }
        public string SpeedUnits { get; set; }
        public double PostedSpeedLimit { get; set; }
        public string SpeedLimitUnits { get; set; }
        public double AccelerationMagnitude { get; set; }
        public double Duration { get; set; }
        public string Street { get; set; }
        public string EventType { get; set; }
        /// <summary>
        /// AssetMoveStatus names no values, so ToString on this field yields only digits.
        /// </summary>
        public AssetMoveStatus MoveStatus { get; set; }
    }
}
