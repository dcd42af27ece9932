using Zenlanix.Fleet.Services.Asset;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.Machines;
using System;
using System.Collections.Generic;

namespace WeltaVex.Contractor.Machines
{
    /// <summary>
    /// This class is updated to match with the AssetDetailItem class. It is for the backend program. 
    /// </summary>
    public class AssetDetailItem2
    {

        
        /// <summary>
        /// Backing fields, so the setters can round the readings.
        /// </summary>
        private double? _EngineHours;
        private double? _Odometer;


        public bool IgnoreDuplicate { get; set; }
        public long ID { get; set; }
        /// <summary>
        /// The asset name, could be null or empty
        /// </summary>
        public string Name { get; set; }

        public string Name2 { get; set; }
        /// <summary>
        /// The unique identifier
        /// </summary>
        public string VIN { get; set; }
        public int MakeID { get; set; }
        public string MakeName { get; set; }
        public int ModelID { get; set; }
        public string ModelName { get; set; }
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        public int MakeYear { get; set; }
        /// <summary>
        /// Rounds to two decimals, so 1234.5678 is stored as 1234.57. Null stays null, and negative
        /// values are kept.
        /// </summary>
        public double? EngineHours
        {
            get { return _EngineHours; }
            set
            {
                // Math.Round uses banker's rounding here, so 0.125 becomes 0.12.
                if (value.HasValue)
                    _EngineHours = Math.Round(value.Value, 2);
                else
                    _EngineHours = value;
            }
        }
        public DateTime? EngineHoursLocalTime { get; set; }
        public double? Odometer
        {
            get { return _Odometer; }
            set {
                if (value.HasValue)
                    _Odometer = Math.Round(value.Value, 2);
                else
                    _Odometer = value;
            }
        }
        public DateTime? OdometerLocalTime { get; set; }
        /// <summary>
        /// Unit Measurement
        /// </summary>
        public string OdometerUnits { get; set; }
        public string Description { get; set; }
        public string PairedDeviceSN { get; set; }
        public double? UnderCarriageHours { get; set; }
        public bool TelematicsEnabled { get; set; }
        public bool Hidden { get; set; }
        public bool OnRoad { get; set; }
        public bool Attachment { get; set; }
        /// <summary>
        /// Whether the asset is pre loaded by the system or it is created by a partner
        /// </summary>
        public bool Preloaded { get; set; }
        public string EQClass { get; set; }
        public string CostCenter { get; set; }
        public string AquisitionType { get; set; }
        public DateTime? AddedLocalTime { get; set; }
        public DateTime? AddedTime { get; set; }
        /// <summary>
        /// UserId that added the asset.
        /// </summary>
        public string AddedByUserName { get; set; }
        /// <summary>
        /// The icon to be used for the asset.
        /// </summary>
        public string IconFileName { get; set; }
        /// <summary>
        /// The server will determine this
        /// </summary>
        public string ContractorID { get; set; }
        /// <summary>
        /// The user prefered assigned jobs to this asset. They are in the order of priority.
        /// </summary>
        public string[] OnSiteJobsiteIDs { get; set; }
        public List<AssetJobsiteInfo> JobSites { get; set; }
        public string[] ContactIDs { get; set; }
        public string[] MachineGroupIDs { get; set; }
        /// <summary>
        /// The rental information
        /// </summary>
        public MachineRentalInfo MachineRental { get; set; }
        /// <summary>
        /// The custom attributes
        /// </summary>
        public MachineAttributeClient[] MachineAttributes { get; set; }
        /// <summary>
        /// The items that should appear in a workOrder for a given asset.
        /// </summary>
        public StringKeyValue[] VisibleOnWorkOrders { get; set; }
        /// <summary>
        /// The additional attachment information.
        /// </summary>
        public AttachmentAttributeInfo AttachmentInfo { get; set; }
        public AssetShareStatus ShareStatus { get; set; }
        public AssetCustomStatus CustomStatus { get; set; }


        /// <summary>
        /// A fixed M/d/yyyy format keeps the output independent of the culture, so 3 July 2020
        /// gives "7/3/2020". Null gives "".
        /// </summary>
        public string AddedOnStr { get => AddedLocalTime == null ? "" : ((DateTime)AddedLocalTime).ToString("M/d/yyyy"); }
        /// <summary>
        /// Despite the name, this shows only the date part.
        /// </summary>
        public string EngineHoursDateTimeStr => EngineHoursLocalTime == null ? "" : ((DateTime)EngineHoursLocalTime).ToString("M/d/yyyy");
        public string OdometerDateTimeStr => OdometerLocalTime == null ? "" : ((DateTime)OdometerLocalTime).ToString("M/d/yyyy");

    }
}
