/*
 * Base exception adding two public fields: ErrorCode, which only the third constructor sets and
 * which is otherwise 0, and ErrorDetail, which starts empty. FIClientException,
 * FILicenseException, FINetworkException and FIServerException derive from it.
 */
using System;

namespace Zenlanix
{
    /// <summary>
    /// 应用程序异常
    /// </summary>
    public class FIException : Exception
    {
        /// <summary>
        /// 异常的代码
        /// </summary>
        public UInt32 ErrorCode;

        public string ErrorDetail = string.Empty;

        public FIException()
            : base()
        {
        }

        public FIException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public FIException(UInt32 errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

    }
}
