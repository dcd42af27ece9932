namespace FI.FIC
{
    /// <summary>
    /// 登录用户的相关上下文
    /// </summary>
    public class LoginContext
    {
        /// <summary>
        /// WEB内部SESSIONID
        /// </summary>
        public string SessionID
        {
            // Web session ID. It matches the sessionid argument of GetUserByLoginSessionID.
            get;
            set;
        }

        /// <summary>
        /// 当前用户语言编码
        /// </summary>
        public string LanguageID
        {
            get;
            set;
        }
        /// <summary>
        /// FRS界面风格内容
        /// </summary>
        public string FRSStyleKey
        {
            get;
            set;
        }
        /// <summary>
        /// 当前用户的信息
        /// </summary>
        public FICUserInfo User
        {
            // Full user record for the session. It may disagree with LanguageID, which is held
            // separately.
            get;
            set;
        }
    }
}
