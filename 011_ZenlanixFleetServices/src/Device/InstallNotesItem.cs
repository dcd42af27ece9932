using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Device
{
    /// <summary>
    /// An install note of a device.
    /// </summary>
    public class InstallNotesItem : FleetDataItem
    {
        public DateTime InstallTimeLocal { get; set; }
    }
}
