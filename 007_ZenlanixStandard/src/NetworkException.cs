using System;

namespace Zenlanix.Standard
{
    /// <summary>
    /// 网络异常，在调用核心服务器时发生网络通讯失败产生的异常
    /// </summary>
    public class NetworkException : Exception
    {
        /// <summary>
        /// 用指定的错误说明初始化网络通讯异常
        /// </summary>
        /// <param name="message"></param>
        public NetworkException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 用指定的错误说明初始化网络通讯异常
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public NetworkException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
