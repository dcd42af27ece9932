/*
 * Holds a default curfew movement tolerance plus per-job-site tolerances, with each entry naming
 * its job site by ID and name.
 */
using System.Collections.Generic;

namespace WeltaVex.Contractor.Security
{
    public class CurfewMovementToleranceInfo
    {
        public decimal DefaultTolerance { get; set; }

        public List<JobSiteCurfewMovementToleranceInfo> JobSites { get; set; }
    }

    public class JobSiteCurfewMovementToleranceInfo
    {
        public long JobSiteId { get; set; }

        public string JobSiteName { get; set; }

        public decimal Tolerance { get; set; }
    }
}
