/*
 * One address reading for an asset, tying its id and data source to a pair of as-of times,
 * coordinates, heading and speed, the address in parts plus a whole Address string, and the event
 * and message it came from.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// A located address of an asset.
    /// </summary>
    public class AssetAddressInfo : FleetDataItem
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
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Speed and PostedSpeedLimit are bare doubles whose units travel separately in SpeedUnits
        /// and SpeedLimitUnits, so check both before comparing them.
        /// </summary>
        public string EventType { get; set; }
        public string SpeedLimitUnits { get; set; }
        public string SpeedUnits { get; set; }
        public int Heading { get; set; }
        public double PostedSpeedLimit { get; set; }
        public double Speed { get; set; }
        public string MsgUID { get; set; }
    }
}
