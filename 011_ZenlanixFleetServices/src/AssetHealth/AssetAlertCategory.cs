/*
 * Alert kinds held by AssetAlertItem.Category; the default zero value is Alert.
 */
namespace Zenlanix.Fleet.Services.AssetHealth
{
    public enum AssetAlertCategory
    {
        Alert,
        PM,
        Service,
        Inspect,
        Inspection,
        Oil
    }
}
