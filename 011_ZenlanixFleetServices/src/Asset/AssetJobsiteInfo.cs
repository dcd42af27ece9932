using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// A jobsite that an asset is at or assigned to.
    /// </summary>
    public class AssetJobsiteInfo : FleetDataItem
    {
    }
}
