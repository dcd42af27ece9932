/*
 * Defines a small exception hierarchy: a base type carrying a numeric error code and a detail
 * string, and four subclasses for network, server, client and license failures. The subclasses
 * only forward their constructors to the base, so a handler that catches the base type also
 * catches all four. ErrorCode stays 0 unless the three-argument constructor is used, and no
 * constructor sets ErrorDetail, so it stays empty until a caller assigns it.
 */
using System;
namespace Zenlanix.Standard
{
    //FI client/server/license exceptions
    public class FIException : Exception
    {
        /// <summary>
        /// Zero means no code was supplied; only the three-argument constructors store a value
        /// here.
        /// </summary>
        public uint ErrorCode = 0;
        /// <summary>
        /// Starts as an empty string rather than null, so readers can use it without a null check.
        /// </summary>
        public string ErrorDetail = String.Empty;
        public FIException() : base()
        {
        }
        public FIException(string message, Exception innerException) : base(message, innerException)
        {
        }
        /// <summary>
        /// Use this overload when the caller has a numeric code to report; the message and inner
        /// exception go to the base Exception unchanged.
        /// </summary>
        public FIException(uint errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
    public class FINetworkException : FIException
    {
        public FINetworkException() : base()
        {
        }
        public FINetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public FINetworkException(uint errorCode, string message, Exception innerException) : base(errorCode, message, innerException)
        {
        }
    }
    public class FIServerException : FIException
    {
        public FIServerException() : base()
        {
        }
        public FIServerException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public FIServerException(uint errorCode, string message, Exception innerException) : base(errorCode, message, innerException)
        {
        }
    }
    public class FIClientException : FIException
    {
        public FIClientException() : base()
        {
        }
        public FIClientException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public FIClientException(uint errorCode, string message, Exception innerException) : base(errorCode, message, innerException)
        {
        }
    }
    public class FILicenseException : FIException
    {
        public FILicenseException() : base()
        {
        }
        public FILicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public FILicenseException(uint errorCode,string message, Exception innerException) : base(errorCode,message, innerException)
        {
        }
    }
}
