/*
 * One row returned by AlertProvider.GetAssetAlertGridViewItems: the alert, its asset, two engine
 * hour values and work order fields.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// An alert as the alert grid shows it.
    /// </summary>
    public class AssetAlertGridViewItem : FleetDataItem
    {
        public long ID { get; set; }
        public long AssetID { get; set; }
        public string AssetName { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string AlertType { get; set; }
        public string Description { get; set; }
        public DateTime AlertLocalTime { get; set; }
        public DateTime LastAlertTime { get; set; }
        /// <summary>
        /// LastAlertTime comes in plain and local forms; the first alert time comes only as
        /// AlertLocalTime.
        /// </summary>
        public DateTime LastAlertLocalTime { get; set; }
        public double EngineHours { get; set; }
        /// <summary>
        /// CurrentEngineHours sits beside EngineHours, both as doubles.
        /// </summary>
        public double CurrentEngineHours { get; set; }
        public bool Completed { get; set; }
        /// <summary>
        /// WorkOrderId is a single long, alongside OpenWorkOrderCount and the status text as a
        /// string.
        /// </summary>
        public long WorkOrderId { get; set; }
        public string WorkOrderStatus { get; set; }
        public int OpenWorkOrderCount { get; set; }
        /// <summary>
        /// The ids of the repeats of this alert.
        /// </summary>
        public List<long> RepeatedAlerts { get; set; } = new List<long>();
    }
}
