/*
 * Declares two internal uint enumerations, one for logon types and one for logon providers. Each
 * member has an explicit value, so reordering members leaves the numbers unchanged; LogonType has
 * no members for 1 or 6.
 */
using System.Runtime.ConstrainedExecution;
using System.Security.Principal;
using System.DirectoryServices.Protocols;

namespace Zenlanix.Data
{
    /// <summary>
    /// 登陆类型
    /// </summary> 
    enum LogonType : uint
    {
        Interactive = 0x00000002,
        Network = 0x00000003,
        Batch = 0x00000004,
        Service = 0x00000005,
        Unlock = 0x00000007,
        NetworkClearText = 0x00000008,
        NewCredentials = 0x00000009
    }

    /// <summary>
    /// 登陆提供程序
    /// </summary> 
    enum LogonProvider : uint
    {
        Default = 0x00000000,
        WinNT35 = 0x00000001,
        WinNT40 = 0x00000002,
        WinNT50 = 0x00000003
    }
}
