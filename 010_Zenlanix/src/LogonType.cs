namespace Zenlanix
{
    /// <summary>
    /// Logon type passed to Advapi32 LogonUser (LOGON32_LOGON_*).
    /// </summary>
    enum LogonType
    {
        Interactive = 2,
    }
}
