/*
 * Extends the asset-health auto-acknowledge item with a local update time and its default-format
 * text.
 */
using System;
using System.Data.SqlClient;

namespace WeltaVex.Contractor.Maintenance
{
    public class AutoAcknowledgeInfo:Zenlanix.Fleet.Services.AssetHealth.AutoAcknowledgeItem
    {
        public DateTime LocalUpdatedOn { get; set; }
        public string LocalUpdatedOnStr { get { return LocalUpdatedOn.ToString(); } }
    }
}
