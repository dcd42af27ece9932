/*
 * Carries an alert, the asset it belongs to, and who acknowledged it, when and with what comment.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// An acknowledged alert.
    /// </summary>
    public class AcknowledgedAlertItem : FleetDataItem
    {
        public long ID { get; set; }
        public long AssetID { get; set; }
        public string AssetName { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string AlertType { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The alert time is held only in local form and the last alert time only in plain form,
        /// whereas the acknowledgement time has both.
        /// </summary>
        public DateTime AlertLocalTime { get; set; }
        public DateTime LastAlertTime { get; set; }
        public double EngineHours { get; set; }
        public long WorkOrderId { get; set; }
        public int OpenWorkOrderCount { get; set; }
        public string AcknowledgedBy { get; set; }
        public string AcknowledgedComment { get; set; }
        public DateTime AcknowledgedTime { get; set; }
        public DateTime AcknowledgedLocalTime { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<long> RepeatedAlerts { get; set; } = new List<long>();
    }
}
