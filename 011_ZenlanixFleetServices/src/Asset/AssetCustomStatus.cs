/*
 * Four custom statuses for an asset; InUse is zero and so the default.
 */
namespace Zenlanix.Fleet.Services.Asset
{
    public enum AssetCustomStatus
    {
        InUse,
        Available,
        Standby,
        Down
    }
}
