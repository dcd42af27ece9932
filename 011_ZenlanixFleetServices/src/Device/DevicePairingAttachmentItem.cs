using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Device
{
    /// <summary>
    /// An attachment of a device pairing.
    /// </summary>
    public class DevicePairingAttachmentItem : FleetDataItem
    {
    }
}
