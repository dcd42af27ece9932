/*
 * Maintenance record held in AssetExtInfo.AssetMaintenanceRecord, with a string ID, the asset, the
 * completion time pair, the alert fields, who completed it and the PMPlanName.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The last maintenance record of an asset.
    /// </summary>
    public class AssetMaintenanceRecordInfo : FleetDataItem
    {
        public string ID { get; set; }
        public long AssetID { get; set; }
        /// <summary>
        /// Hours, Odometer, AlertHours and AlertOdometer are nullable, so a record can carry either
        /// meter or none; OdometerUom goes with Odometer.
        /// </summary>
        public double? Hours { get; set; }
        public double? Odometer { get; set; }
        public string OdometerUom { get; set; }
        public DateTime CompetedTime { get; set; }
        public DateTime CompetedLocalTime { get; set; }
        public DateTime AlertTime { get; set; }
        public string AlertType { get; set; }
        public double? AlertHours { get; set; }
        public double? AlertOdometer { get; set; }
        public string CompletedByUserIID { get; set; }
        public string CompletedByUserName { get; set; }
        public string PMPlanName { get; set; }
    }
}
