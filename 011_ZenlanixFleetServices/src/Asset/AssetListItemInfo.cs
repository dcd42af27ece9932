/*
 * Row of the asset list, returned in arrays by GetAssetListItemsByUser. Each row carries Name and
 * Name2, the make, model and type names, and a ShareStatus of type AssetShareStatus.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// One asset in the asset lists of a user.
    /// </summary>
    public class AssetListItemInfo : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        /// <summary>
        /// EngineHours and Odometer are nullable, so a row may have neither; AssetGroups and
        /// Jobsites are single strings, not arrays.
        /// </summary>
        public double? EngineHours { get; set; }
        public double? Odometer { get; set; }
        public string OdometerUnits { get; set; }
        public bool OnRoad { get; set; }
        public AssetShareStatus ShareStatus { get; set; }
        public string AcquisitionType { get; set; }
        public string AssetGroups { get; set; }
        public string Jobsites { get; set; }
    }
}
