using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.SystemOption
{
    /// <summary>
    /// How far an asset may move during curfew before an alert: a default and per-jobsite values.
    /// </summary>
    public class CurfewMovementTolerance : FleetDataItem
    {
        public decimal DefaultTolerance { get; set; }
        public List<JobSiteCurfewMovementTolerance> JobSites { get; set; } = new List<JobSiteCurfewMovementTolerance>();
    }
}
