using System;

namespace Zenlanix.Standard
{
    /// <summary>
    /// 服务器端异常，在调用服务器端接口的时候发生的异常
    /// </summary>
    public class ServerException : Exception
    {
        /// <summary>
        /// 产生一个未知异常信息
        /// </summary>
        public ServerException()
            : base("An unknown error occurred to the server")
        {

        }

        /// <summary>
        /// 初始化异常特定的说明和错误
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ServerException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
