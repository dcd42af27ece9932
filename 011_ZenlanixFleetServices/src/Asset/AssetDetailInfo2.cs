/*
 * Editable asset record that AssetDataAdjustClient reads with GetAssetDetailInfo2 and sends back
 * through UpdateAssetInfo; it holds identity and class fields, meter readings, flag properties,
 * added information and status values.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The editable record of an asset as the asset page loads and saves it.
    /// </summary>
    public class AssetDetailInfo2 : FleetDataItem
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
        /// <summary>
        /// Meter readings and their times are nullable, so an empty reading stays null rather than
        /// zero.
        /// </summary>
        public double? EngineHours { get; set; }
        public DateTime? EngineHoursLocalTime { get; set; }
        public double? Odometer { get; set; }
        public DateTime? OdometerLocalTime { get; set; }
        public string OdometerUnits { get; set; }
        public string Description { get; set; }
        public string PairedDeviceSN { get; set; }
        public double? UnderCarriageHours { get; set; }
        public bool TelematicsEnabled { get; set; }
        /// <summary>
        /// Hidden, OnRoad, Attachment, Preloaded and TelematicsEnabled correspond to the flags
        /// AssetDataAdjustClient can also change one at a time through its Change...Property calls.
        /// </summary>
        public bool Hidden { get; set; }
        public bool OnRoad { get; set; }
        public bool Attachment { get; set; }
        public bool Preloaded { get; set; }
        public string EQClass { get; set; }
        public string CostCenter { get; set; }
        public string AquisitionType { get; set; }
        public DateTime? AddedLocalTime { get; set; }
        public DateTime? AddedTime { get; set; }
        public string AddedByUserName { get; set; }
        public string IconFileName { get; set; }
        public string ContractorID { get; set; }
        public bool IgnoreDuplicate { get; set; }
        public AssetShareStatus ShareStatus { get; set; }
        /// <summary>
        /// A new instance has CustomStatus InUse, the zero member of the enum.
        /// </summary>
        public AssetCustomStatus CustomStatus { get; set; }
    }
}
