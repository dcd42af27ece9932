/*
 * Shapes a device record and its paired asset for display, turning nullable dates into text that
 * is empty when the date is missing. Some dates have two variants: one uses the current culture's
 * short date pattern, the other a fixed month/day/year pattern, so the fixed variant reads the
 * same whatever culture the server runs under.
 */
using Zenlanix.Fleet.Services.Device;
using System;

namespace WeltaVex.Contractor.Machines
{
    /// <summary>
    /// Device record for display.
    /// </summary>
    public class DeviceItem
    {

        public string ContractorID { get; set; }
        public string DeviceType { get; set; }
        public int Status { get; set; }
        public string Notes { get; set; }
        public DateTime? ServiceStartDate { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public DateTime? AddLocalDate { get; set; }
        public DateTime? AddDate { get; set; }
        public string InvoiceNumber { get; set; }
        public PairedAssetItem PairedAsset { get; set; }


        public string SourceName { get; set; }
        public string Source { get; set; }
        public string SourceDeviceId { get; set; }
        public string AlternativeSerialNumber { get; set; }
        public string SerialNumber { get; set; }
        public long Id { get; set; }
        public bool Active { get; set; }
        public long DeviceID { get; set; }
        public bool FIInstalltion { get; set; }
        public string Installer { get; set; }
        public bool Tamper { get; set; }
        public bool Utilization { get; set; }
        public string SalesOrderNumber { get; set; }


        /// <summary>
        /// AddDateStr and AddDateStr1 both read AddLocalDate, not AddDate; they differ only in
        /// pattern, culture-dependent versus M/d/yyyy without leading zeros.
        /// </summary>
        public string AddDateStr { get => AddLocalDate == null ? "" : AddLocalDate.Value.ToShortDateString(); }
        public string AddDateStr1 { get => AddLocalDate == null ? "" : AddLocalDate.Value.ToString("M/d/yyyy"); }
        public string InvoiceDateStr { get => InvoiceDate == null ? "" : InvoiceDate.Value.ToShortDateString(); }
        public string ServiceStartDateStr { get => ServiceStartDate == null ? "" : ServiceStartDate.Value.ToShortDateString(); }
        public string ServiceStartDateStr1 { get => ServiceStartDate == null ? "" : ServiceStartDate.Value.ToString("M/d/yyyy"); }
    }

    public class PairedAssetItem
    {
        public long Id { get; set; }

        public string VIN { get; set; }
        public string Name { get; set; }
        public int Year { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
        public double? EngineHours { get; set; }
        public DateTime? EngineHoursDate { get; set; }
        public DateTime? EngineHoursLocalDate { get; set; }



        /// <summary>
        /// Formats EngineHoursLocalDate, not EngineHoursDate, with the fixed M/d/yyyy pattern; a
        /// missing local date gives an empty string even if EngineHoursDate is set.
        /// </summary>
        public string EngineHoursDateStr { get => EngineHoursLocalDate == null ? "" : ((DateTime)EngineHoursLocalDate).ToString("M/d/yyyy"); }
    }
}
