/*
 * License subclass of FIException whose constructors pass message and inner exception to the base;
 * only the errorCode overload assigns ErrorCode, which is 0 otherwise.
 */
using System;

namespace Zenlanix
{
    /// <summary>
    /// License异常
    /// </summary>
    public class FILicenseException : FIException
    {
        public FILicenseException()
            : base()
        {
        }

        public FILicenseException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public FILicenseException(UInt32 errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
