using System;

namespace Zenlanix.Standard
{
    /// <summary>
    /// 业务处理的时候抛出的异常，目的是在以后的处理中检测到此类异常可以有不同的显示方式
    /// </summary>
    public class BusinessException : Exception
    {
        /// <summary>
        /// Defaults to 1 and is set to 1 by the constructors that take no error code.
        /// </summary>
        public int ErrorCode { get; set; } = 1;

        /// <summary>
        /// 判断Web异常的类型，返回描述信息
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetWebExceptionMessage(System.Net.WebException ex)
        {
            // Maps each known WebExceptionStatus to fixed English text; any other status,
            // including Success, falls back to the exception's own Message.
            switch (ex.Status)
            {
                case System.Net.WebExceptionStatus.CacheEntryNotFound:
                    //The specified cache entry was not found.
                    return "The specified cache entry was not found";
                case System.Net.WebExceptionStatus.ConnectFailure:
                    //The remote service point could not be contacted at the transport level.
                    return "The remote service point could not be contacted at the transport level.";
                case System.Net.WebExceptionStatus.ConnectionClosed:
                    //The connection was prematurely closed.
                    return "The connection was prematurely closed.";
                case System.Net.WebExceptionStatus.KeepAliveFailure:
                    //The connection for a request that specifies the Keep-alive header was closed unexpectedly.
                    return "The connection for a request that specifies the Keep-alive header was closed unexpectedly.";
                case System.Net.WebExceptionStatus.MessageLengthLimitExceeded:
                    //A message was received that exceeded the specified limit when sending a request or receiving a response from the server.
                    return "A message was received that exceeded the specified limit when sending a request or receiving a response from the server.";
                case System.Net.WebExceptionStatus.NameResolutionFailure:
                    //The name resolver service could not resolve the host name.
                    return "The name resolver service could not resolve the host name.";
                case System.Net.WebExceptionStatus.Pending:
                    //An internal asynchronous request is pending.
                    return "An internal asynchronous request is pending.";
                case System.Net.WebExceptionStatus.PipelineFailure:
                    //The request was a pipelined request and the connection was closed before the response was received.
                    return "The request was a pipelined request and the connection was closed before the response was received.";
                case System.Net.WebExceptionStatus.ProtocolError:
                    //The response received from the server was complete but indicated a protocol-level error.
                    return "The response received from the server was complete but indicated a protocol-level error.";
                case System.Net.WebExceptionStatus.ProxyNameResolutionFailure:
                    //The name resolver service could not resolve the proxy host name.
                    return "The name resolver service could not resolve the proxy host name.";
                case System.Net.WebExceptionStatus.ReceiveFailure:
                    //A complete response was not received from the remote server.
                    return "A complete response was not received from the remote server.";
                case System.Net.WebExceptionStatus.RequestCanceled:
                    //The request was canceled.
                    return "The request was canceled.";
                case System.Net.WebExceptionStatus.RequestProhibitedByCachePolicy:
                    //The request was not permitted by the cache policy.
                    return "The request was not permitted by the cache policy. ";
                case System.Net.WebExceptionStatus.RequestProhibitedByProxy:
                    //This request was not permitted by the proxy.
                    return "This request was not permitted by the proxy.";
                case System.Net.WebExceptionStatus.SecureChannelFailure:
                    //An error occurred while establishing a connection using SSL.
                    return "An error occurred while establishing a connection using SSL.";
                case System.Net.WebExceptionStatus.SendFailure:
                    //A complete request could not be sent to the remote server.
                    return "A complete request could not be sent to the remote server.";
                case System.Net.WebExceptionStatus.ServerProtocolViolation:
                    //The server response was not a valid HTTP response.
                    return "The server response was not a valid HTTP response.";
                case System.Net.WebExceptionStatus.Timeout:
                    //No response was received during the time-out period for a request.
                    return "No response was received during the time-out period for a request.";
                case System.Net.WebExceptionStatus.TrustFailure:
                    //A server certificate could not be validated.
                    return "A server certificate could not be validated.";
                case System.Net.WebExceptionStatus.UnknownError:
                    //An exception of unknown type has occurred.
                    return "An exception of unknown type has occurred.";
                default:
                    // Covers statuses not listed above, so callers always get a non-null
                    // description when Message is non-null.
                    return ex.Message;
            }
        }

        /// <summary>
        /// 初始化错误
        /// </summary>
        /// <param name="message"></param>
        public BusinessException(string message)
            : this(1, message)
        {

        }

        /// <summary>
        /// 初始化业务错误并指定特定的内部异常
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public BusinessException(string message, Exception innerException)
            : this(1, message, innerException)
        {

        }

        /// <summary>
        /// 带错误码初始化错误
        /// </summary>
        /// <param name="errorcode"></param>
        /// <param name="message"></param>
        public BusinessException(int errorcode, string message)
            : base(message)
        {
            // Set after the base constructor runs, overriding the default of 1.
            this.ErrorCode = errorcode;
        }

        /// <summary>
        /// 带错误代码及内部异常初始化错误
        /// </summary>
        /// <param name="errorcode"></param>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public BusinessException(int errorcode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.ErrorCode = errorcode;
        }
    }
}
