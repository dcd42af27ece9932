namespace Zenlanix
{
    /// <summary>
    /// Logon provider passed to Advapi32 LogonUser (LOGON32_PROVIDER_*).
    /// </summary>
    enum LogonProvider
    {
        Default = 0,
    }
}
