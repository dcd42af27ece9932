namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The data type of an asset attribute; the values are the service's numbers (no caller names one).
    /// </summary>
    public enum MachineAttributeDataTypes
    {
    }
}
