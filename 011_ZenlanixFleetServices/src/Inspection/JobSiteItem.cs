using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// A jobsite as the inspection forms list it.
    /// </summary>
    public class JobSiteItem : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
