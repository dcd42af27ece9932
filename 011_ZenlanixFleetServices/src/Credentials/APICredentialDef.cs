using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Credentials
{
    /// <summary>
    /// An API credential of a company.
    /// </summary>
    public class APICredentialDef : FleetDataItem
    {
        public int ID { get; set; }
    }
}
