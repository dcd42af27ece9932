/*
 * Holds one location report for an asset: position, heading, speed, movement status and any
 * speeding or harsh-driving event, plus the data source that produced it.
 */
using Zenlanix.Fleet.Services.Asset;
using WeltaVex.Contractor.OTRConfig;
using System;

namespace WeltaVex.Contractor.Machines
{
    public class LocationInfo
    {
        public long AssetID { get; set; }

        public string DataSource { get; set; }

        public string SubSource { get; set; }

        public string DataSourceName { get; set; }

        public System.DateTime AsofTime { get; set; }

        public System.DateTime AsofTimeLocal { get; set; }

        public bool IsPrimary { get; set; }

        public string SpeedUnits { get; set; }

        public double AccelerationMagnitude { get; set; }

        public double Duration { get; set; }

        public SpeedingBehaviors SpeedingBehavior { get; set; }

        public HarshDrivingEvents HarshDringEvent { get; set; }

        public string Street { get; set; }

        /// <summary>
        /// Speed and PostedSpeedLimit each carry their own unit string, so check SpeedUnits against
        /// SpeedLimitUnits before comparing the two numbers.
        /// </summary>
        public string SpeedLimitUnits { get; set; }

        public double PostedSpeedLimit { get; set; }

        public double Speed { get; set; }

        public AssetMoveStatus MoveStatus { get; set; }

        public string EventType { get; set; }

        public int Heading { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        /// <summary>
        /// Shows AsofTimeLocal in the current culture's default format; AsofTime is not used here.
        /// </summary>
        public string ReceivedDateStr { get=> AsofTimeLocal.ToString(); }
    }
}
