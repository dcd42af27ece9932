/*
 * Ranks answer severity from None to Highest as 0 to 3; None is the default.
 */
namespace Zenlanix.Fleet.Services.Inspection
{
    public enum SeverityLeveles
    {
        None,
        Warning,
        Severe,
        Highest
    }
}
