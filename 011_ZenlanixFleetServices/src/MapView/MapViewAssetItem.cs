using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// An asset as the map lists it.
    /// </summary>
    public class MapViewAssetItem : FleetDataItem
    {
    }
}
