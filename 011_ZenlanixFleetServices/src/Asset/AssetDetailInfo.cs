/*
 * Read-side record of an asset for detail views: identity and class fields, added dates, names of
 * groups and jobsites, icon URLs, share and move status, and the current location, hours, idle
 * hours and odometer as nested records.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The detail record of an asset with its current location and meter readings.
    /// </summary>
    public class AssetDetailInfo : FleetDataItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string VIN { get; set; }
        public int MakeID { get; set; }
        public string MakeName { get; set; }
        public int ModelID { get; set; }
        public string ModelName { get; set; }
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        public int MakeYear { get; set; }
        public string Description { get; set; }
        public string AquisitionType { get; set; }
        public string CostCenter { get; set; }
        /// <summary>
        /// The added date comes in a UTC and a local form, both nullable; neither is derived from
        /// the other here.
        /// </summary>
        public DateTime? DateAddedUtc { get; set; }
        public DateTime? DateAddedLocal { get; set; }
        public string GroupNames { get; set; }
        public string CurrentJobSiteNames { get; set; }
        public string LastForeman { get; set; }
        public string AssetIconUrl { get; set; }
        public string MapViewIconUrl { get; set; }
        public bool OnRoad { get; set; }
        public bool TelematicsEnabled { get; set; }
        /// <summary>
        /// FuelLevel is nullable, so a missing level is null, not zero.
        /// </summary>
        public double? FuelLevel { get; set; }
        public string CurrentOperator { get; set; }
        public AssetShareStatus ShareStatus { get; set; }
        public AssetMoveStatus MoveStatus { get; set; }
        /// <summary>
        /// The nested current readings are reference types and stay null when not set, so check
        /// them before reading their fields.
        /// </summary>
        public AssetAddressInfo CurrentLocation { get; set; }
        public AssetEngineHoursInfo CurrentHours { get; set; }
        public AssetIdlehoursInfo CurrentIdleHours { get; set; }
        public AssetOdometerInfo CurrentOdometer { get; set; }
    }
}
