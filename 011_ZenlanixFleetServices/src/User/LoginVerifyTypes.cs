namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// How a user's sign-in is verified.
    /// </summary>
    public enum LoginVerifyTypes
    {
        EmailOrAlternateCode = 0
    }
}
