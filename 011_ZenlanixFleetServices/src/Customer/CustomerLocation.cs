using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// A location of a company; PId is the id of the parent location (0 or less for a top one).
    /// </summary>
    public class CustomerLocation : FleetDataItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int PId { get; set; }
    }
}
