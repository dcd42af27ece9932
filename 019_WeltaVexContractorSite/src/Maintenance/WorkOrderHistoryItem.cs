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
                // Here DateTime is the inherited property, not the System type; Fleet's
                // WorkOrderHistoryInfo.DateTime is not nullable, so MinValue stands for no value.
                if (DateTime != System.DateTime.MinValue) return DateTime.ToString();
                return "";
            }
        }

    }
}
