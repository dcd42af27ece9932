/*
 * Asset make record returned by GetAssetMakes and UpdateOrCreateMake of IAssetClassProvider, keyed
 * by an int ID; Synonyms is one string.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class AssetMake : FleetDataItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string IconColor { get; set; }
        public string AlterActiveName { get; set; }
        public string AddedBy { get; set; }
        public DateTime AddedDate { get; set; }
        public string Synonyms { get; set; }
    }
}
