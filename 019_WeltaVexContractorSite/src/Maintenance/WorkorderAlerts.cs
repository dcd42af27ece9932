/*
 * Holds two AlertInfo arrays from the contractor maintenance namespace, one for general alerts and
 * one for asset alerts.
 */
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.ServiceModel;
using Zenlanix.Fleet.Services.Customer;

namespace WeltaVex.Contractor.Site.Maintenance
{
    class WorkorderAlerts
    {
        public WeltaVex.Contractor.Maintenance.AlertInfo[] Alerts { get; set; }
        public WeltaVex.Contractor.Maintenance.AlertInfo[] AssetAlerts { get; set; }
    }
}
