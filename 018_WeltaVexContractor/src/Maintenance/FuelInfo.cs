/*
 * Holds fuel transaction data. FuelRecordInfo carries transaction, retailer, asset and
 * fueling-asset details, and FuelRecordAuditItem adds log, author and added/updated times, each in
 * stored and local form. Beyond the properties themselves, the only logic is in the read-only
 * string properties, which format their DateTime partners and show an unset value
 * (DateTime.MinValue) as an empty string.
 */
using Zenlanix.Data;
using System;
using System.Data.SqlClient;
namespace WeltaVex.Contractor.Maintenance
{
    public class FuelRecordInfo
    {
        public string RetailerName { get; set; }
        public string Notes { get; set; }
        public decimal TotalCost { get; set; }
        public decimal UnitCost { get; set; }
        public decimal Quantity { get; set; }
        public string Uom { get; set; }
        public string FuelTypeName { get; set; }
        public string FuelType { get; set; }
        public double Odomerter { get; set; }
        public string OdometerUnits { get; set; }
        public string RetailerZip { get; set; }
        public string RetailerState { get; set; }
        public string RetailerCity { get; set; }
        public string RetailerAddress { get; set; }

        public bool IsComesFromAPI { get; set; }
        public string DriverName { get; set; }
        public string TicketNumber { get; set; }
        

        public DateTime TransactionDate { get; set; }
        public DateTime TransactionLocalDate { get; set; }

        public string TransactionDateStr
        {
            get
            {
                // An unset date, where default(DateTime) equals MinValue, gives an empty string.
                // Any other value shows the month and day without leading zeros, a four-digit year
                // and 12-hour time without seconds. The separators and AM/PM marker follow the
                // current culture.
                return TransactionDate == DateTime.MinValue ? "" : TransactionDate.ToString("M/d/yyyy h:mm tt");
            }
        }
        public string TransactionLocalDateStr
        {
            get
            {
                // Applies the same MinValue rule and pattern to the local transaction time.
                return TransactionLocalDate == DateTime.MinValue ? "" : TransactionLocalDate.ToString("M/d/yyyy h:mm tt");
            }
        }
        public string AssetModel { get; set; }
        public string AssetMake { get; set; }
        public string AssetType { get; set; }
        public string VIN { get; set; }
        public string AssetName { get; set; }
        public long AssetID { get; set; }
        public long FuelID { get; set; }
        public string DataSource { get; set; }
        
        public string BrandName { get; set; }
        public int DistributedBy { get; set; }

        public long FuelingAsset { get; set; }
        public string FuelingAssetName { get; set; }
    }
    /// <summary>
    /// An audit-log row that inherits every fuel field and adds who added and last updated the
    /// record.
    /// </summary>
    public class FuelRecordAuditItem : FuelRecordInfo
    {
        public long LogID { get; set; }
        public DateTime LogTime { get; set; }
        public string AddedByName { get; set; }
        public string AddedBy { get; set; }
        public string LasetUpdatedBy { get; set; }
        public string LasetUpdatedByName { get; set; }
        public DateTime AddedOn { get; set; }
        /// <summary>
        /// Unlike the transaction strings, audit times include seconds; MinValue still gives an
        /// empty string.
        /// </summary>
        public string AddedOnStr { get { return AddedOn == DateTime.MinValue ? "" : AddedOn.ToString("M/d/yyyy h:mm:ss tt"); } }
        public DateTime LastUpdatedOn { get; set; }
        public string LastUpdatedOnStr { get { return LastUpdatedOn == DateTime.MinValue ? "" : LastUpdatedOn.ToString("M/d/yyyy h:mm:ss tt"); } }

        /// <summary>
        /// This class stores local times separately from AddedOn and LastUpdatedOn and never
        /// converts between them.
        /// </summary>
        public DateTime AddedOn_Local { get; set; }
        public string AddedOn_LocalStr { get { return AddedOn_Local == DateTime.MinValue ? "" : AddedOn_Local.ToString("M/d/yyyy h:mm:ss tt"); } }
        public DateTime LastUpdatedOn_Local { get; set; }
        public string LastUpdatedOn_LocalStr { get { return LastUpdatedOn_Local == DateTime.MinValue ? "" : LastUpdatedOn_Local.ToString("M/d/yyyy h:mm:ss tt"); } }
    }
}
