/*
 * Holds one speeding event for an asset: when and where it happened, the top speed reached, the
 * posted limit and the overage, all stored as supplied with no computation here.
 */
using System;

namespace WeltaVex.Contractor.OTRConfig
{
    public class SpeedingItem
    {
        public string ID { get; set; }
        public long AssetID { get; set; }
        public string AssetName { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public DateTime EventTime { get; set; }
        /// <summary>
        /// Empty string when EventTime is unset (DateTime.MinValue), otherwise the current
        /// culture's text.
        /// </summary>
        public string EventTimeStr { get { return EventTime == DateTime.MinValue ? "" : EventTime.ToString(); } }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public double TopSpeed { get; set; }
        public double PostedSpeedLimit { get; set; }
        public double SpeedingOverage { get; set; }
    }
}
