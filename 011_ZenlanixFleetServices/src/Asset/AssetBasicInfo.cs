/*
 * Flat row of an asset for list views: identity, make, model and type as id and name pairs, latest
 * meter readings, flag properties, and related groups, jobsites and plans each held as a single
 * string.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The basic record of an asset as the asset lists show it.
    /// </summary>
    public class AssetBasicInfo : FleetDataItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string DisplayName { get; set; }
        public string VIN { get; set; }
        /// <summary>
        /// Each id and its name are separate fields; nothing in this class keeps them in step.
        /// </summary>
        public int MakeID { get; set; }
        public string MakeName { get; set; }
        public int ModelID { get; set; }
        public string ModelName { get; set; }
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        public int MakeYear { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Meter readings and their dates are nullable, so an asset without a reading has null
        /// rather than zero.
        /// </summary>
        public double? EngineHours { get; set; }
        public DateTime? EngineHoursDate { get; set; }
        public double? Odometer { get; set; }
        public DateTime? OdometerDate { get; set; }
        public string OdometerUOM { get; set; }
        public DateTime? AddedLocalTime { get; set; }
        public bool Hide { get; set; }
        public bool OnRoad { get; set; }
        public bool Attachment { get; set; }
        public bool Preloaded { get; set; }
        public bool TelematicsEnabled { get; set; }
        public string AcquisitionType { get; set; }
        public string CalampDeviceAirID { get; set; }
        /// <summary>
        /// A new instance starts as InUse, the zero member of AssetCustomStatus.
        /// </summary>
        public AssetCustomStatus CustomStatus { get; set; }
        public string AssetGroups { get; set; }
        public string Jobsites { get; set; }
        public string PMPlans { get; set; }
    }
}
