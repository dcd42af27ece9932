using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// A PM plan of an asset with the next service due.
    /// </summary>
    public class AssetPMPlanInfo : FleetDataItem
    {
        public string ServiceName { get; set; }
        public DateTime AlertTime { get; set; }
        public double DueAt { get; set; }
        public int DueIn { get; set; }
        public string UOM { get; set; }
        public int LastAlertID { get; set; }
        public string LastMaintenanceValue { get; set; }
    }
}
