/*
 * Carries one fuel transaction between FuelManagementClient and its service, holding its asset's
 * name, VIN, type, make and model alongside the purchase, retailer and cost details.
 * GetFuelRecords returns this shape. FuelRecordAuditInfo extends it with log and change fields for
 * the audit call.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.Asset;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// A fuel transaction of an asset.
    /// </summary>
    public class FuelRecord : FleetDataItem
    {
        /// <summary>
        /// -1 for a record not saved yet.
        /// </summary>
        public long FuelID { get; set; }
        public long AssetID { get; set; }
        public string AssetName { get; set; }
        public string VIN { get; set; }
        public string AssetType { get; set; }
        public string AssetMake { get; set; }
        public string AssetModel { get; set; }
        /// <summary>
        /// The transaction time is held in two fields, TransactionDate and TransactionLocalDate,
        /// each set on its own.
        /// </summary>
        public DateTime TransactionDate { get; set; }
        public DateTime TransactionLocalDate { get; set; }
        public string TicketNumber { get; set; }
        public string DriverName { get; set; }
        public bool IsComesFromAPI { get; set; }
        public string RetailerName { get; set; }
        public string RetailerAddress { get; set; }
        public string RetailerCity { get; set; }
        public string RetailerState { get; set; }
        public string RetailerZip { get; set; }
        /// <summary>
        /// The double holds only the reading; OdometerUnits names the unit it is in.
        /// </summary>
        public double Odomerter { get; set; }
        public string OdometerUnits { get; set; }
        public string FuelType { get; set; }
        public string FuelTypeName { get; set; }
        public string Uom { get; set; }
        /// <summary>
        /// Quantity, UnitCost and TotalCost are decimal, so amounts keep exact decimal digits
        /// instead of binary floating-point approximations.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal UnitCost { get; set; }
        public decimal TotalCost { get; set; }
        public string Notes { get; set; }
        public string DataSource { get; set; }
        public string BrandName { get; set; }
        public int DistributedBy { get; set; }
        public long FuelingAsset { get; set; }
        public string FuelingAssetName { get; set; }
    }
}
