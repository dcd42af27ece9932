using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Device
{
    /// <summary>
    /// One pairing or unpairing of a device and an asset.
    /// </summary>
    public class DevicePairingLog : FleetDataItem
    {
        public DateTime InstallTime_Local { get; set; }
    }
}
