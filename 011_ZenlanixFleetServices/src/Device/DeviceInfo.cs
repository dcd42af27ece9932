using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Device
{
    /// <summary>
    /// A device and the asset it is paired with.
    /// </summary>
    public class DeviceInfo : FleetDataItem
    {
        /// <summary>
        /// The device sources (Key the source kept with a device, Value its name).
        /// </summary>
        public static KeyValuePair<string, string>[] DEVICESES
        {
            get
            {
                return new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("Calamp", "Calamp"),
                    new KeyValuePair<string, string>("Nimbelink", "Nimbelink"),
                    new KeyValuePair<string, string>("DigitalMatter", "DigitalMatter")
                };
            }
        }

        /// <summary>
        /// The device types of Nimbelink devices; an ATU-RB-8 is a DigitalMatter device.
        /// </summary>
        public static string[] NimbelingTypes
        {
            get { return new string[] { "ATU-RB-1", "ATU-RB-5", "ATU-RB-6", "ATU-RB-8", "ATU-RB-10" }; }
        }

        public long Id { get; set; }
        public long DeviceID { get; set; }
        public string ContractorID { get; set; }
        public string SerialNumber { get; set; }
        public string AlternativeSerialNumber { get; set; }
        public string Source { get; set; }
        public string SourceName { get; set; }
        public string SourceDeviceId { get; set; }
        public string DeviceType { get; set; }
        public int Status { get; set; }
        public string Notes { get; set; }
        public DateTime? ServiceStartDate { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public string InvoiceNumber { get; set; }
        public string SalesOrderNumber { get; set; }
        public DateTime? AddDate { get; set; }
        public DateTime? AddLocalDate { get; set; }
        public bool FIInstalltion { get; set; }
        public string Installer { get; set; }
        public bool Tamper { get; set; }
        public bool Utilization { get; set; }
        public PairedAssetInfo PairedAsset { get; set; }
    }
}
