using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// An asset as a pin on the map.
    /// </summary>
    public class AssetMapViewPinItem : FleetDataItem
    {
    }
}
