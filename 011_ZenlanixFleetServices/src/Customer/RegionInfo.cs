/*
 * Holds a region's int id, name and active flag with three nullable dates, so a region may carry
 * any of them unset.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// A region of a company.
    /// </summary>
    public class RegionInfo : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? ProjectedEndDate { get; set; }
    }
}
