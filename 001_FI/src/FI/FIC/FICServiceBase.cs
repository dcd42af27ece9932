/*
 * Base for service classes that need to know their caller. ServiceProcessor sets ClientContext
 * through IServiceContext on each new service instance before it invokes the requested method, and
 * the protected accessors read from that context. Each accessor handles a missing context by
 * returning a default: empty text, a zero offset, or the empty Guid as text for the user IID.
 * Subclasses can therefore call them without null checks. Only CurrentUserID looks beyond the
 * context, resolving the user through FICHostEnvironment on every read.
 */
using System;
using Zenlanix.ServiceModel;

namespace FI.FIC
{
    /// <summary>
    /// Class FICServiceBase.
    /// </summary>
    /// <seealso cref="Foresight.ServiceModel.IServiceContext" />
    public class FICServiceBase : IServiceContext
    {

        /// <summary>
        /// ServiceProcessor sets this once for each request, on an instance it created for that
        /// request alone.
        /// </summary>
        private ClientContext _ClientContext;

        /// <summary>
        /// 客户端环境上下文
        /// </summary>
        public ClientContext ClientContext
        {
            get { return _ClientContext; }
            set { _ClientContext = value; }
        }

        /// <summary>
        /// 获取当前用户的IID
        /// </summary>
        protected string CurrentUserIID
        {
            get
            {
                // A null context gives the empty Guid as text, but a context whose login failed
                // verification carries string.Empty here, so callers can see either value when
                // there is no user.
                if (_ClientContext == null) return Guid.Empty.ToString();
                return _ClientContext.CurrentUserIID;
            }
        }

        /// <summary>
        /// 获取已登录系统的用户的 ID（登录用户名）
        /// </summary>
        protected string CurrentUserID
        {
            get
            {
                if (_ClientContext != null)
                {
                    // The user is looked up again on every read, not cached, and an IID with no
                    // matching user gives an empty string.
                    FICUserInfo user = FICHostEnvironment.GetUserByIID(_ClientContext.CurrentUserIID);
                    if (user != null)
                    {
                        return user.ID;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// 获取当前用户的用户名显示
        /// </summary>
        protected string CurrentUserName
        {
            get
            {
                if (_ClientContext == null) return string.Empty;
                if (string.IsNullOrEmpty(_ClientContext.CurrentUserName))
                {
                    return "Test";
                }
                return _ClientContext.CurrentUserName;
            }
        }

        /// <summary>
        /// 获取客户端名字
        /// </summary>
        protected string ClientAppName
        {
            get
            {
                if (_ClientContext == null) return string.Empty;
                return _ClientContext.AppName;
            }
        }

        /// <summary>
        /// 获取客户端时间的相对偏移时区
        /// </summary>
        protected int UtcOffset
        {
            get
            {
                // Zero stands for no offset when there is no context.
                if (_ClientContext == null) return 0;
                return _ClientContext.UtcOffset;
            }
        }

        /// <summary>
        /// 获取客户端的语言标识
        /// </summary>
        protected string ClientLanguage
        {
            get
            {
                if (_ClientContext == null) return string.Empty;
                // Only a context without a language falls back to en-us. ServiceProcessor fills
                // LanguageID with the default language code before it builds the context, so
                // requests dispatched there reach this fallback only if that code is itself empty.
                if (!string.IsNullOrEmpty(_ClientContext.LanguageID)) return _ClientContext.LanguageID;
                return "en-us";
            }
        }

        /// <summary>
        /// 获取客户端的登录会话标识
        /// </summary>
        protected string LoginSessionID
        {
            get
            {
                if (_ClientContext == null) return string.Empty;
                return _ClientContext.LoginSessionID;
            }
        }

        /// <summary>
        /// 获取客户端的主机地址
        /// </summary>
        protected string HostAddress
        {
            get
            {
                if (_ClientContext == null) return string.Empty;
                return _ClientContext.HostAddress;
            }
        }

        /// <summary>
        /// 获取客户端的主机名
        /// </summary>
        protected string HostName
        {
            get
            {
                if (_ClientContext == null) return string.Empty;
                return _ClientContext.HostName;
            }
        }

        /// <summary>
        /// 获取客户端的程序标识
        /// </summary>
        protected string ClientAgent
        {
            get
            {
                if (_ClientContext == null) return string.Empty;
                return _ClientContext.Agent;
            }
        }
    }
}
