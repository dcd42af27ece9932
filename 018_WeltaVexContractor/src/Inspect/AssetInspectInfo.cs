/*
 * Extends an inspection item with display strings for its commit and update times, and with its
 * work orders.
 */
using System;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.Inspection;

namespace WeltaVex.Contractor.Inspect
{
    public class AssetInspectInfo : AssetInspectItem
    {
        public string CommitTimeStr
        {
            get
            {
                // A commit time of DateTime.MinValue shows as empty, and any other value shows
                // with a four-digit year.
                return CommitTime == DateTime.MinValue ? "" : CommitTime.ToString("M/d/yyyy h:mm tt");
            }
        }
        public string CommitTimeLocalStr
        {
            get
            {
                // Uses the same empty rule as above, but with a two-digit year.
                return CommitTimeLocal == DateTime.MinValue ? "" : CommitTimeLocal.ToString("M/d/yy h:mm tt");
            }
        }
        public string LastUpdatedTimeLocalStr
        {
            get
            {
                // Whether the text is empty depends on LastUpdatedTime (year 1900 or earlier),
                // while the text itself comes from LastUpdatedTimeLocal.
                return LastUpdatedTime.Year <= 1900 ? "" : LastUpdatedTimeLocal.ToString("M/d/yyyy h:mm tt");
            }
        }

        public WorkOrderListItem[] WorkOrders
        {
            get;
            set;
        }
    }
}
