/*
 * One asset's membership in a PM schedule, joining its identity and type with nullable readings
 * and a nullable start date, hours, odometer and interval value. GetPMAssets returns these and the
 * UpdatePMScheduleAsset calls send them back.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// An asset of a PM schedule.
    /// </summary>
    public class PMAssetInfo : FleetDataItem
    {
        public long AssetId { get; set; }
        public string Name { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        public string PMScheduleId { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// EngineHours/Odometer and CurrentEngineHours/CurrentOdometer are separate pairs of
        /// nullable readings.
        /// </summary>
        public double? EngineHours { get; set; }
        public double? Odometer { get; set; }
        public double? CurrentEngineHours { get; set; }
        public double? CurrentOdometer { get; set; }
        public DateTime? StartDate { get; set; }
        public double? StartHours { get; set; }
        public double? StartOdometer { get; set; }
        public int? StartIntervalValue { get; set; }
        public int AlertsCount { get; set; }
        public int UnMaintainedAlert { get; set; }
    }
}
