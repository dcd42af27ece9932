using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// A source from which jobsites are created automatically (saved with the interval of the check).
    /// </summary>
    public class JobsiteAutoCreateItem : FleetDataItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
    }
}
