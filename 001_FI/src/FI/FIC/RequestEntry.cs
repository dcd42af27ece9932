/*
 * HTTP entry point that turns a raw request body into a NetRequestObject, passes it to a new
 * ServiceProcessor, and writes the NetResponseObject back as application/octet-stream. Two wire
 * formats are served: ProcessRequest uses the object's own buffer form, while
 * ProcessCompressedXmlRequest decompresses the body, parses it as XML and compresses its XML
 * reply. Faults while decoding or dispatching end the request with status 500, the exception
 * message as status text, and no body. Failures inside the called service instead come back as
 * error codes in a normal response.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Linq;
using Zenlanix;
using Zenlanix.ServiceModel;
using Zenlanix.Security;
using System.Threading;
using FI.FIC.Contracts;

namespace FI.FIC
{
    #region 请求消息流程说明
    //------------------------------------------------------------------------
    // c#  	      >   	  http  	>  	 ashx 	 >   RequestEntry   	>       	  ServiceProcessor   	 >  	 ServiceFactory >   服务接口  >   具体实现类
    // "byte[]" >  "内容类型application/octet-stream" > "byte[]" > "http流" >  "http流" >   "消息 NetRequestObject  字节序列"  >  "服务接口 IFICService ..."
    //    接口消息设计原理请浏览  "DataTransferService.cs 消息处理服务类实现规范"
    #endregion

    /// <summary>
    /// 请求入口服务处理类
    /// </summary>
    public static class RequestEntry
    {
        private const string CONTENT_TYPE = "application/octet-stream";

        private static Boolean _TraceRequest = false;

        /// <summary>
        /// Initializes static members of the <see cref="RequestEntry"/> class.
        /// </summary>
        static RequestEntry()
        {
            // Runs before the first use of this class, so the data-contract types are registered
            // before any message is deserialized.
            DataContractTypes.RegisterKnownTypes();
        }

        /// <summary>
        /// 将XDocument的内容传输到Byte[]
        /// </summary>
        /// <param name="doc">doc.</param>
        /// <returns>Byte[].</returns>
        private static Byte[] XmlToArray(XDocument doc)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // DisableFormatting keeps indentation whitespace out of the bytes, so the payload
                // that is then compressed carries only the XML itself.
                doc.Save(stream, SaveOptions.DisableFormatting);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 按照XDocument的解析规则，将二进制的字节数组解析成XDocument对象
        /// </summary>
        /// <param name="buffer">buffer.</param>
        /// <returns>XDocument.</returns>
        /// <exception cref="System.ArgumentException">Buffer not XML.</exception>
        private static XDocument BinaryToXml(byte[] buffer)
        {
            // A read-only stream over the given buffer; malformed XML makes XDocument.Load throw,
            // and the caller's catch turns that into a 500.
            using (MemoryStream stream = new MemoryStream(buffer, false))
            {
                return XDocument.Load(stream);
            }
        }

        private static void OnTraceRequest(string hostname, string hostaddress, string clientagent, NetRequestObject requestobject)
        {
            FICHostEnvironment.WriteLogAsyc("TraceRequest", "TraceRequest", typeof(RequestEntry).FullName + ".OnTraceRequest", hostaddress, requestobject == null ? string.Empty : requestobject.ToXml().ToString());
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="hostaddress">The hostaddress.</param>
        /// <param name="clientagent">The clientagent.</param>
        /// <param name="requestobject">The requestobject.</param>
        /// <returns>NetResponseObject.</returns>
        private static NetResponseObject ProcessRequest(string hostname, string hostaddress, string clientagent, NetRequestObject requestobject)
        {
            if (_TraceRequest)
            {
                // When tracing is on, the log write runs on a pool thread so it does not delay the
                // reply.
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object e) { OnTraceRequest(hostname, hostaddress, clientagent, requestobject); });
            }

            ServiceProcessor processor = new ServiceProcessor();
            return processor.ProcessRequest(hostname, hostaddress, clientagent, requestobject);
        }

        /// <summary>
        /// 可用的请求类型均通过此入口进行处理，转发到服务器的业务处理接口
        /// </summary>
        /// <param name="context">Http访问的请求资源上下文</param>
        public static void ProcessRequest(HttpContext context)
        {
            // 解析请求消息
            byte[] buffer = FIUtility.ReadBytesFromStream(context.Request.InputStream);
            NetResponseObject respObj = null;
            // The try covers decoding and dispatch only. Reading the body above and serializing
            // the response below run outside it, so exceptions there propagate to the HTTP handler
            // instead of becoming a 500.
            try
            {
                NetRequestObject requestObj = new NetRequestObject();
                requestObj.FillFromBuffer(buffer);
                respObj = ProcessRequest(context.Request.UserHostName, context.Request.UserHostAddress, context.Request.UserAgent, requestObj);
            }
            catch (Exception ex)
            {
                // The exception message goes into StatusDescription, and no response body is
                // written on this path.
                context.Response.StatusCode = 500;
                context.Response.StatusDescription = ex.Message;
                return;
            }

            // 输出响应消息
            byte[] result = respObj.ToArray();
            context.Response.ContentType = CONTENT_TYPE;
            context.Response.OutputStream.Write(result, 0, result.Length);
            context.Response.Flush();
        }

        /// <summary>
        /// Processes the compressed XML request.
        /// </summary>
        /// <param name="context">The context.</param>
        public static void ProcessCompressedXmlRequest(HttpContext context)
        {
            // 解析请求消息
            byte[] buffer = FIUtility.ReadBytesFromStream(context.Request.InputStream);

            NetResponseObject respObj = null;
            try
            {
                NetRequestObject requestObj = new NetRequestObject();
                // The steps run in order: decompress, parse as XML, then fill the request. A body
                // that is not compressed data fails at the first step and gives a 500.
                XDocument doc = BinaryToXml(SecurityHelper.Decompress(buffer));
                requestObj.FillFromXml(doc);
                respObj = ProcessRequest(context.Request.UserHostName, context.Request.UserHostAddress, context.Request.UserAgent, requestObj);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                context.Response.StatusDescription = ex.Message;
                return;
            }

            // 输出响应消息
            byte[] result = SecurityHelper.Compress(XmlToArray(respObj.ToXml()));
            context.Response.ContentType = CONTENT_TYPE;
            context.Response.OutputStream.Write(result, 0, result.Length);
            context.Response.Flush();
        }

        /// <summary>
        /// Converts to netrequest.
        /// </summary>
        /// <param name="req">The req.</param>
        /// <returns>NetRequestObject.</returns>
        private static NetRequestObject ConvertToNetRequest(FICNetRequestObject req)
        {
            // Always marks the request as a desktop client, so ServiceProcessor checks the login
            // IID against the session instead of taking it from the session.
            NetRequestObject netreq = new NetRequestObject()
            {
                AppName = req.AppName,
                ClientType = ClientTypes.Foresight_Desktop_Client,
                Flag = req.Flag,
                LanguageID = req.LanguageID,
                LoginIID = req.LoginIID,
                MethodName = req.MethodName,
                ServiceType = req.ServiceType,
                SessionID = req.SessionID,
                UtcOffset = req.UtcOffset,
                Parameters = req.Parameters,
            };

            return netreq;
        }
    }
}
