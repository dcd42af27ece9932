/*
 * Client-side subclass of FIException with the same three constructors; only the one taking
 * errorCode sets ErrorCode, and the others leave it at 0.
 */
using System;

namespace Zenlanix
{
    /// <summary>
    /// 客户端异常
    /// </summary>
    public class FIClientException : FIException
    {
        public FIClientException()
            : base()
        {
        }

        public FIClientException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public FIClientException(UInt32 errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
