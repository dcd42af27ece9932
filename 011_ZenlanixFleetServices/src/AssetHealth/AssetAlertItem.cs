/*
 * An alert with its asset, category, times and engine hours, plus schedule details such as
 * expected cost, priority and recurrence.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// An alert of an asset.
    /// </summary>
    public class AssetAlertItem : FleetDataItem
    {
        public long ID { get; set; }
        public long AssetID { get; set; }
        public string AssetName { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string AlertType { get; set; }
        /// <summary>
        /// Besides the string AlertType, this holds an AssetAlertCategory value, which defaults to
        /// Alert.
        /// </summary>
        public AssetAlertCategory Category { get; set; }
        public string Description { get; set; }
        public DateTime AlertTime { get; set; }
        public DateTime AlertLocalTime { get; set; }
        public double EngineHours { get; set; }
        public bool Completed { get; set; }
        /// <summary>
        /// ScheduleID and IntervalID are kept as strings, not numbers.
        /// </summary>
        public string ScheduleID { get; set; }
        public string IntervalID { get; set; }
        public string ServiceDescription { get; set; }
        public double ExpectedCost { get; set; }
        public int Priority { get; set; }
        public bool Recurring { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<long> RepeatedAlerts { get; set; } = new List<long>();
    }
}
