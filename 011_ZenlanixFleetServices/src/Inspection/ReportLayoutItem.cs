using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// A report layout as the layout lists show it.
    /// </summary>
    public class ReportLayoutItem : FleetDataItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
