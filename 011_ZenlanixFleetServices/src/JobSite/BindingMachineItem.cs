using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// An asset that a jobsite can follow.
    /// </summary>
    public class BindingMachineItem : FleetDataItem
    {
        public long ID { get; set; }
        public string DisplayName { get; set; }
    }
}
