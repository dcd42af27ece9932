using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.SystemOption
{
    /// <summary>
    /// The curfew movement tolerance of one jobsite.
    /// </summary>
    public class JobSiteCurfewMovementTolerance : FleetDataItem
    {
        public long JobSiteId { get; set; }
        public string JobSiteName { get; set; }
        public decimal Tolerance { get; set; }
    }
}
