using System;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;

namespace WeltaVex.Contractor.Site.Maintenance
{
    class WorkOrderHistoryItem: WorkOrderHistoryInfo
    {
        public string DateTimeStr
        {
            get
            {
                // Here DateTime is the inherited property, not the System type, so HasValue
                // applies.
                if (DateTime.HasValue) return DateTime.Value.ToString();
                return "";
            }
        }

    }
}
