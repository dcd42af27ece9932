/*
 * Subclass of FIException whose constructors forward to the base so this category can be caught
 * separately; only the errorCode overload sets ErrorCode.
 */
using System;

namespace Zenlanix
{
    public class FINetworkException : FIException
    {
        public FINetworkException()
            : base()
        {
        }

        public FINetworkException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public FINetworkException(UInt32 errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
