/*
 * Asset type record with an int ID and Name, returned by GetAssetTypes.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class AssetType : FleetDataItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
