using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// A customer that assets can be shared with.
    /// </summary>
    public class SharableCustomerInfo : FleetDataItem
    {
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
    }
}
