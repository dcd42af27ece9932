namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// Whether an asset is moving; the values are the service's numbers (no caller names one).
    /// </summary>
    public enum AssetMoveStatus
    {
    }
}
