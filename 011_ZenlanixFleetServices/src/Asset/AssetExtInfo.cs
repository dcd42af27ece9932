using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.Inspection;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// What the asset page shows beside the asset: open alerts, PM plans, status attributes, the last
    /// inspection and the last maintenance record.
    /// </summary>
    public class AssetExtInfo : FleetDataItem
    {
        public AssetAlertsInfo[] Alerts { get; set; }
        public AssetPMPlanInfo[] PMPlanInfos { get; set; }
        public AssetStatusInfo[] AssetStatus { get; set; }
        public InspectReportItem InspectReportItem { get; set; }
        public AssetMaintenanceRecordInfo AssetMaintenanceRecord { get; set; }
    }
}
