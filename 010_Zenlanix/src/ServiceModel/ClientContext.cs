/*
 * Carries details of the calling client and its signed-in user between layers; each member is a
 * plain settable auto-property with no checks, so unset strings stay null and numbers zero.
 */
namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// 客户端上下文：调用服务的客户端及其登录用户的信息
    /// </summary>
    public class ClientContext
    {
        public string Agent { get; set; }
        public ClientTypes ClientType { get; set; }
        public string LanguageID { get; set; }
        public int UtcOffset { get; set; }
        public string HostAddress { get; set; }
        public string HostName { get; set; }
        public string AppName { get; set; }
        public string CurrentUserIID { get; set; }
        public string CurrentUserName { get; set; }
        public string LoginSessionID { get; set; }
    }
}
