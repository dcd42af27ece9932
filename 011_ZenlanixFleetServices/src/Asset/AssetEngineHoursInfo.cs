/*
 * Engine hours reading of an asset from one DataSource and SubSource, with an IsPrimary flag.
 * GetAssetCurrentEngineHours returns an array of them, AssetSummaryInfo holds one, and Corrected
 * is a separate double beside Hours.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class AssetEngineHoursInfo : FleetDataItem
    {
        public long AssetID { get; set; }
        public string DataSource { get; set; }
        public string SubSource { get; set; }
        public string DataSourceName { get; set; }
        public DateTime AsofTime { get; set; }
        public DateTime AsofTimeLocal { get; set; }
        public bool IsPrimary { get; set; }
        public double Hours { get; set; }
        public string UOM { get; set; }
        public double Corrected { get; set; }
    }
}
