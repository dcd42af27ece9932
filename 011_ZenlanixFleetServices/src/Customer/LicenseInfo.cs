using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// The licence of a company: its term and the licensed options (Key, Value).
    /// </summary>
    public class LicenseInfo : FleetDataItem
    {
        public DateTime StartDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public List<LicenseItem> Items { get; set; } = new List<LicenseItem>();
    }
}
