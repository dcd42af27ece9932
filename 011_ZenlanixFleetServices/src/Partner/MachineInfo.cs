using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Partner
{
    /// <summary>
    /// An asset assigned to a business partner.
    /// </summary>
    public class MachineInfo : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
    }
}
