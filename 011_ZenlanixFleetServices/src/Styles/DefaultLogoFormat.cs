namespace Zenlanix.Fleet.Services.Styles
{
    /// <summary>
    /// The form of the logo asked for.
    /// </summary>
    public enum DefaultLogoFormat
    {
        Detail = 0
    }
}
