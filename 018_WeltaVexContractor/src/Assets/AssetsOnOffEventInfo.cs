/*
 * Extends an asset on/off timeline entry with the asset's VIN, display name, make and model.
 */
using Zenlanix.Fleet.Services.Asset;

namespace WeltaVex.Contractor.Assets
{
    public class AssetsOnOffEventInfo: AssetsOnOffEvent
    {
        public string VIN { get; set; }
        public string DisplayName { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
    }
}
