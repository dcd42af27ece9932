/*
 * Rental record of an asset. SaveAssetRental sends one, and GetAssetRentalInfo, GetAssetRentals,
 * SearchRentalsByAsset and GetAssetRentalChangeHistory return them.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// A rental of an asset.
    /// </summary>
    public class AssetRentalInfo : FleetDataItem
    {
        public long RentalID { get; set; }
        /// <summary>
        /// MachineID is a long while AssetID here is a string, so AssetID does not match the long
        /// AssetID of the reading classes.
        /// </summary>
        public long MachineID { get; set; }
        public string MachineName { get; set; }
        public string VIN { get; set; }
        public string AquisitionType { get; set; }
        public string AssetID { get; set; }
        public string Division { get; set; }
        public string EQClass { get; set; }
        public string Outside { get; set; }
        public string Description { get; set; }
        public string Vendor { get; set; }
        /// <summary>
        /// Term is an int whose unit is the separate TermUnit string.
        /// </summary>
        public int Term { get; set; }
        public string TermUnit { get; set; }
        public double RentalRate { get; set; }
        /// <summary>
        /// These dates are nullable, so an unset date travels as null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? RentalDate { get; set; }
        public DateTime? ProjectReturnDate { get; set; }
        public DateTime? ReturnDate { get; set; }
        public string PONumber { get; set; }
        public string Comments { get; set; }
        public double InsuredValue { get; set; }
        public DateTime? RentalTermBillingDate { get; set; }
        public int BillingCycleDays { get; set; }
        public string OperateType { get; set; }
        public string LastUpdateUserName { get; set; }
        public string LastUpdatedBy { get; set; }
        public DateTime? LastUpdateDate { get; set; }
    }
}
