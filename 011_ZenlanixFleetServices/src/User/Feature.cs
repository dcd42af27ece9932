using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// A feature (a page or an action) that permissions are granted on; it belongs to a module.
    /// </summary>
    public class Feature : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ModuleId { get; set; }
    }
}
