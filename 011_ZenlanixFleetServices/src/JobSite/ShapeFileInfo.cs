using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// A shape file kept for a company.
    /// </summary>
    public class ShapeFileInfo : FleetDataItem
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public string FileName { get; set; }
    }
}
