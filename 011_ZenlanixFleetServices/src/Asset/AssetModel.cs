/*
 * Asset model record from GetAssetModels and UpdateOrCreateModel. It refers to its make and type
 * by MakeId and TypeId and also carries their names.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class AssetModel : FleetDataItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int MakeId { get; set; }
        public string MakeName { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public string AddedBy { get; set; }
        public string Synonyms { get; set; }
    }
}
