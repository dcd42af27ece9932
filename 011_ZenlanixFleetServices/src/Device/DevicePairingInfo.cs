using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Device
{
    /// <summary>
    /// How a device was paired with an asset.
    /// </summary>
    public class DevicePairingInfo : FleetDataItem
    {
        public bool FIInstalltion { get; set; }
        public string InstallerName { get; set; }
        public string Notes { get; set; }
    }
}
