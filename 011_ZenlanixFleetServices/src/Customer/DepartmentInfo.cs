using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// A department of a company; PId is the id of the parent department (0 or less for a top one).
    /// </summary>
    public class DepartmentInfo : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int PId { get; set; }
    }
}
