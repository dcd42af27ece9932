namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Whether a right is granted; stored as a number, where 0 means no right (queries test RightValue&lt;&gt;0).
    /// </summary>
    public enum AuthenticationState
    {
        Deny = 0,
        Allow = 1,
    }
}
