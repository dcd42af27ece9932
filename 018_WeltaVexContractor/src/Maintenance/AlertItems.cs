/*
 * Bundles asset alerts into four arrays, DTC, PM, inspection and oil, plus one AllExpectedCost
 * total that starts at zero.
 */
using Zenlanix.Fleet.Services.Asset;

namespace WeltaVex.Contractor.Maintenance
{
    public class AlertItems
    {
        public AlertInfo[] DTCAlerts { get; set; }
        public AlertInfo[] PMAlerts { get; set; }
        public AlertInfo[] InspectAlerts { get; set; }
        public AlertInfo[] OilAlerts { get; set; }

        public double AllExpectedCost { get; set; } = 0.0;
    }
}
