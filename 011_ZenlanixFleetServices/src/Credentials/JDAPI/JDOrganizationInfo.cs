using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Credentials.JDAPI
{
    /// <summary>
    /// A John Deere organization.
    /// </summary>
    public class JDOrganizationInfo : FleetDataItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
