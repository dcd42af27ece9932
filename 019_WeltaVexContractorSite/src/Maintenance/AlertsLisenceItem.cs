/*
 * Carries two public boolean flags, WorkOrder and AcknowledgingAlerts, both starting false.
 */
using System.Web;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public class AlertsLisenceItem
    {
        public bool WorkOrder = false;
        public bool AcknowledgingAlerts = false;
    }
}
