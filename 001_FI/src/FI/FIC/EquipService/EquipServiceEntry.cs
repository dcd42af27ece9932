/*
 * Takes a binary HTTP request, decodes it into a NetRequestObject and calls the public instance
 * method of FIEquipService that the request names, using reflection. Each call gets a new service
 * instance. Before the method runs, that instance is given an EquipClientContext built from the
 * request's login, UTC offset and language. The method's result, or an error code with a message
 * and detail, goes back in a NetResponseObject written as an octet-stream body. Failures are also
 * logged through the host environment under the FIEquipService log name.
 */
using System;
using System.Linq;
using System.Web;
using System.Reflection;
using System.IO;

using Zenlanix.ServiceModel;

using Newtonsoft.Json;

namespace FI.FIC.EquipService
{
    /// <summary>
    /// Per-request caller data handed to the service instance; the values are set only through the
    /// constructor and cannot be changed afterwards.
    /// </summary>
    internal class EquipClientContext
    {
        public string LoginIID { get; private set; }
        public int UtcOffset { get; private set; }
        public string LanguageID { get; private set; }
        public byte OS { get; private set; }

        public EquipClientContext(string loginiid, int utcoffset, string languageid, byte os)
        {
            LoginIID = loginiid;
            UtcOffset = utcoffset;
            LanguageID = languageid;
            OS = os;
        }
    }

    /// <summary>
    /// 设备服务的 Web 请求入口
    /// </summary>
    public class EquipServiceEntry
    {
        private const string IFICServiceInterfaceName = "IFIEquipService";
        private const string CONTENT_TYPE = "application/octet-stream";

        /// <summary>
        /// Reads in 1024-byte chunks until Read returns 0, so a body of any length is collected
        /// whole; an empty stream yields an empty array.
        /// </summary>
        private static byte[] ReadBytesFromStream(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                byte[] chunk = new byte[1024];
                int read;
                do
                {
                    read = stream.Read(chunk, 0, 1024);
                    if (read != 0)
                    {
                        buffer.Write(chunk, 0, read);
                    }
                } while (read != 0);
                buffer.Flush();
                buffer.Position = 0L;
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Only requests whose "type" parameter equals "0", compared case-insensitively, go on; any
        /// other value, or a missing one, gets a 404 with no body.
        /// </summary>
        public static void ProcessRequest(HttpContext context)
        {
            if (string.Compare(context.Request.Params["type"], "0", true) != 0)
            {
                context.Response.StatusCode = 404;
                context.Response.Flush();
                return;
            }
            try
            {
                byte[] input = ReadBytesFromStream(context.Request.InputStream);
                var request = new NetRequestObject();
                request.FillFromBuffer(input);
                byte[] output = ProcessRequest(request).ToArray();
                context.Response.ContentType = CONTENT_TYPE;
                context.Response.OutputStream.Write(output, 0, output.Length);
                context.Response.Flush();
            }
            catch (Exception ex)
            {
                // Decoding or dispatch failures are sent as ErrorCode 1 in a normal octet-stream
                // body without changing the status code, so clients must check ErrorCode rather
                // than the HTTP status.
                var error = new NetResponseObject { ErrorCode = 1u, ErrorMessage = ex.Message, ErrorDetail = ex.ToString() };
                byte[] output = error.ToArray();
                context.Response.ContentType = CONTENT_TYPE;
                context.Response.OutputStream.Write(output, 0, output.Length);
                context.Response.Flush();
                WriteLog("Error", "FI.FIC.NewService.FICWebRequestEntry.ProcessRequest(HttpContext)", ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Error codes: 10 when no public instance method has the requested name, the FIException's
        /// own code, 12 for NotImplementedException, and 11 for anything else. An overloaded name
        /// makes GetMethod throw AmbiguousMatchException outside this try, and the caller reports
        /// that as code 1.
        /// </summary>
        private static NetResponseObject ProcessRequest(NetRequestObject req)
        {
            Type serviceType = typeof(FIEquipService);
            var response = new NetResponseObject();
            if (serviceType == null)
            {
                response.ErrorCode = 9u;
                response.ErrorMessage = string.Format("The interface {0} have not been implemented.", IFICServiceInterfaceName);
                return response;
            }
            MethodInfo method = serviceType.GetMethod(req.MethodName, BindingFlags.Instance | BindingFlags.Public);
            if (method == null)
            {
                response.ErrorCode = 10u;
                response.ErrorMessage = string.Format("Thd method name ({0}) not exist.", req.MethodName);
                return response;
            }
            object service = Activator.CreateInstance(serviceType);
            var equipService = service as FIEquipService;
            if (equipService != null)
            {
                // OS is passed as 0 for every request coming through this entry.
                equipService.ClientContext = new EquipClientContext(req.LoginIID, req.UtcOffset, req.LanguageID, 0);
            }
            try
            {
                // Parameters must match the method's signature in count and type. A mismatch
                // throws before the method runs and is caught below as code 11.
                response.Result = method.Invoke(service, req.Parameters);
                return response;
            }
            catch (TargetInvocationException ex)
            {
                // Invoke wraps exceptions thrown by the called method, so the inner exception is
                // the one whose type selects the error code and whose text is returned.
                if (ex.InnerException != null)
                {
                    var fiException = ex.InnerException as Zenlanix.FIException;
                    if (fiException != null)
                    {
                        response.ErrorCode = fiException.ErrorCode;
                    }
                    else if (ex.InnerException is NotImplementedException)
                    {
                        response.ErrorCode = 12u;
                    }
                    else
                    {
                        response.ErrorCode = 11u;
                    }
                    response.ErrorMessage = ex.InnerException.Message;
                    response.ErrorDetail = ex.InnerException.ToString();
                    WriteLog("Error", "FI.EquipService.EquipServiceEntry.ProcessRequest(NetRequestObject) - Exception 1", ex.Message, ex.ToString());
                }
                else
                {
                    response.ErrorCode = 11u;
                    response.ErrorMessage = ex.Message;
                    response.ErrorDetail = ex.ToString();
                    WriteLog("Error", "FI.EquipService.EquipServiceEntry.ProcessRequest(NetRequestObject) - Exception 2", ex.Message, ex.ToString());
                }
            }
            catch (Exception ex)
            {
                response.ErrorCode = 11u;
                response.ErrorMessage = ex.Message;
                response.ErrorDetail = ex.ToString();
                WriteLog("Error", "FI.EquipService.EquipServiceEntry.ProcessRequest(NetRequestObject) - Exception 3", ex.Message, ex.ToString());
            }
            return response;
        }

        /// <summary>
        /// Sends every entry to the host log under the fixed service name FIEquipService.
        /// </summary>
        private static void WriteLog(string logtype, string source, string message, string detail)
        {
            FICHostEnvironment.WriteLog("FIEquipService", logtype, source, message, detail);
        }
    }

    /// <summary>
    /// Plain data holder with no logic of its own.
    /// </summary>
    public class ServerInfo
    {
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string Edition { get; set; }
        public string FICVersion { get; set; }
        public string FIVersion { get; set; }
    }

    /// <summary>
    /// Plain data holder; the numeric and date fields take their type defaults when not assigned.
    /// </summary>
    public class EquipBaseInfo
    {
        public string PIN { get; set; }
        public string StockNo { get; set; }
        public string RegNo { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string SoldTo { get; set; }
        public double AmountPaid { get; set; }
        public DateTime SalesDate { get; set; }
        public string ModelYear { get; set; }
        public string BuidCodes { get; set; }
        public double Cost { get; set; }
        public string Html { get; set; }
    }
}
