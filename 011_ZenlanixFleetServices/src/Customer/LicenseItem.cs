using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// A licensed option of a company.
    /// </summary>
    public class LicenseItem : FleetDataItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }
}
