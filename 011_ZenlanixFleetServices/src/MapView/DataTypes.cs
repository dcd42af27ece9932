namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// The data type of a map query parameter; the values are the service's numbers (no caller names one).
    /// </summary>
    public enum DataTypes
    {
    }
}
