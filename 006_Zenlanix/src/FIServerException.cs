/*
 * Server-side subclass of FIException; its constructors forward message and inner exception, and
 * only the errorCode overload assigns ErrorCode, which otherwise stays 0.
 */
using System;

namespace Zenlanix
{
    /// <summary>
    /// 服务器端异常
    /// </summary>
    public class FIServerException : FIException
    {
        public FIServerException()
            : base()
        {
        }

        public FIServerException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public FIServerException(UInt32 errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
