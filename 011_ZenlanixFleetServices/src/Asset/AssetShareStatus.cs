/*
 * Share state of AssetListItemInfo rows; None is 0 and so the default.
 */
namespace Zenlanix.Fleet.Services.Asset
{
    public enum AssetShareStatus
    {
        None,
        Customer
    }
}
