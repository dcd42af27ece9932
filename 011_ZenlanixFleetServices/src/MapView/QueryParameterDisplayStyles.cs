namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// How a map query parameter is shown; the values are the service's numbers (no caller names one).
    /// </summary>
    public enum QueryParameterDisplayStyles
    {
    }
}
