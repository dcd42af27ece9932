using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// A company (customer) of the Fleet service.
    /// </summary>
    public class CustomerInfo : FleetDataItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string LanguageId { get; set; }
    }
}
