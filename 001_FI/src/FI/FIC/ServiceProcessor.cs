/*
 * Dispatches one decoded request to a service method by reflection. ServiceType is looked up in a
 * static, case-insensitive registry that maps interface full names to implementing classes, and a
 * fresh instance of that class is created. Services that implement IServiceContext get a
 * ClientContext built from the request after its login is checked. The named public method must
 * implement a member of that interface or of one of its base interfaces. Its arguments are
 * converted from the wire form, its permission attributes are checked, and its result is converted
 * back. Invocation and validation failures return as error codes in the NetResponseObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Zenlanix;
using System.Xml.Linq;
using Zenlanix.ServiceModel;
using FI.FIC.Contracts;
using FI.FIC.Contracts.Interface.FICMobile;

namespace FI.FIC
{
    /// <summary>
    /// 服务请求处理类
    /// </summary>
    public class ServiceProcessor
    {
        /// <summary>
        /// A ServiceType that differs from a key only in letter case still resolves. The static
        /// constructor alone fills this registry; afterwards it is only read.
        /// </summary>
        private static readonly Dictionary<String, Type> _Services = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 将XDocument的内容传输到Byte[]
        /// </summary>
        /// <param name="doc">doc.</param>
        /// <returns>Byte[].</returns>
        private static Byte[] XmlToArray(XDocument doc)
        {
            using (MemoryStream stream = new MemoryStream())
            {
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
            using (MemoryStream stream = new MemoryStream(buffer, false))
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// 获取客户端环境调用该服务的环境信息
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="hostaddress">The hostaddress.</param>
        /// <param name="clientagent">The clientagent.</param>
        /// <param name="req">The req.</param>
        /// <returns>Foresight.ServiceModel.ClientContext.</returns>
        private ClientContext GetClientContext(string hostname, string hostaddress, string clientagent, NetRequestObject req)
        {
            ClientContext ret = new ClientContext();
            ret.Agent = clientagent;
            ret.ClientType = req.ClientType;
            ret.LanguageID = req.LanguageID;
            ret.UtcOffset = req.UtcOffset;
            ret.HostAddress = hostaddress;
            ret.HostName = hostname;
            ret.AppName = req.AppName;

            string username = string.Empty;
            bool flag;
            // Mobile clients are identified by their session alone; every other client type must
            // also present the login IID that belongs to that session.
            if (req.ClientType == ClientTypes.Foresight_Mobile_HTML_Client || req.ClientType == ClientTypes.Foresight_Mobile_Apple_Client || req.ClientType == ClientTypes.Foresight_Mobile_Android_Client)
            {
                flag = VerifyMobileLoginInformation(req, out username);
            }
            else
            {
                flag = VerifyLoginInformation(req.LoginIID, req.SessionID, out username);
            }
            // On failure the user IID and session are blanked, and the service runs without a user
            // rather than the request being rejected. The user name is left as the new context
            // holds it.
            if (flag)
            {
                ret.CurrentUserIID = req.LoginIID;
                ret.LoginSessionID = req.SessionID;
                ret.CurrentUserName = username;
            }
            else
            {
                ret.CurrentUserIID = string.Empty;
                ret.LoginSessionID = string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Verifies the login information.
        /// </summary>
        /// <param name="loginiid">The loginiid.</param>
        /// <param name="sessionid">The sessionid.</param>
        /// <param name="username">The username.</param>
        /// <returns>System.Boolean.</returns>
        private bool VerifyLoginInformation(string loginiid, string sessionid, out string username)
        {

            username = string.Empty;
            try
            {
                FICUserInfo user = FICHostEnvironment.GetUserByLoginSessionID(sessionid);
                if (user == null)
                {
                    return false;
                }
                // The IIDs are compared ignoring case, and a session that belongs to one user
                // cannot be used with another user's IID.
                if (string.Compare(user.IID, loginiid, true) != 0)
                {
                    return false;
                }
                username = user.DisplayName;
                return true;
            }
            catch
            {
                // Any fault during the lookup counts as an unverified login, not as a request
                // error.
                return false;
            }

        }

        /// <summary>
        /// Verifies the mobile login information.
        /// </summary>
        /// <param name="req">The req.</param>
        /// <param name="username">The username.</param>
        /// <returns>System.Boolean.</returns>
        private bool VerifyMobileLoginInformation(NetRequestObject req, out string username)
        {

            username = string.Empty;
            try
            {
                FICUserInfo user = FICHostEnvironment.GetUserByLoginSessionID(req.SessionID);
                if (user == null)
                {
                    return false;
                }

                // Replaces the request's LoginIID with the session owner's IID, which
                // GetClientContext then copies into the context.
                req.LoginIID = user.IID;

                username = user.DisplayName;

                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// 使用服务工厂中注册的服务处理绑定类，处理客户端的服务请求，返回处理后的结果
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="hostaddress">The hostaddress.</param>
        /// <param name="clientagent">The clientagent.</param>
        /// <param name="clientdata">The clientdata.</param>
        /// <returns>Byte[].</returns>
        public Byte[] ProcessRequest(string hostname, string hostaddress, string clientagent, Byte[] clientdata)
        {
            NetRequestObject req = new NetRequestObject();
            // Parse faults are not caught here and reach the caller; only faults during dispatch
            // become error codes.
            req.FillFromXml(BinaryToXml(clientdata));

            return XmlToArray(ProcessRequest(hostname, hostaddress, clientagent, req).ToXml());
        }

        /// <summary>
        /// 使用服务工厂中注册的服务处理绑定类，处理客户端的服务请求，返回处理后的结果
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="hostaddress">The hostaddress.</param>
        /// <param name="clientagent">The clientagent.</param>
        /// <param name="req">The req.</param>
        /// <returns>NetResponseObject.</returns>
        public NetResponseObject ProcessRequest(string hostname, string hostaddress, string clientagent, NetRequestObject req)
        {
            NetResponseObject response = new NetResponseObject();
            // An unknown or null service name gives null here, which becomes error code 9.
            object svc = CreateServiceInstance(req.ServiceType);
            if (svc == null)
            {
                response.ErrorCode = 9;
                response.ErrorMessage = string.Format("The interface {0} dose not been implemented.", req.ServiceType);
                return response;
            }

            //为了支持移动语言，增加语言标识为空判断
            req.LanguageID = string.IsNullOrEmpty(req.LanguageID) ? FICUtility.DefaultLanguageCode : req.LanguageID;

            bool hasclient = false;
            // This is used only when the service implements IServiceContext; otherwise permission
            // validation below is skipped too.
            ClientContext cc = new ClientContext();
            if (svc is IServiceContext)
            {
                cc = GetClientContext(hostname, hostaddress, clientagent, req);
                (svc as IServiceContext).ClientContext = cc;
                hasclient = true;
            }

            // Only public instance methods are found. Lookup by name alone throws
            // AmbiguousMatchException when the class has overloads of that name, and that happens
            // before the try below, so it propagates.
            MethodInfo m = svc.GetType().GetMethod(req.MethodName, BindingFlags.Instance | BindingFlags.Public);
            // A public method the class has for any other reason, such as one inherited from
            // object, does not implement the requested interface and gives code 10.
            if (m == null || !IsServiceMethod(svc.GetType(), req.ServiceType, m))
            {
                response.ErrorCode = 10;
                response.ErrorMessage = string.Format("Thd method name ({0}) not exist.", req.MethodName);
                return response;
            }

            try
            {
                // Parameters and the result travel in the forms of 006's wire (FICDataTransferObject.ToWire).
                ParameterInfo[] ps = m.GetParameters();
                // Arguments are converted by position. For a method (string, int) sent two wire
                // values, each value is converted to its parameter's type. Values beyond the
                // parameter count pass unconverted, and Invoke then fails with code 11. Null
                // Parameters pass null, which suits only parameterless methods.
                object[] args = req.Parameters == null ? null : req.Parameters.Select((p, i) => i < ps.Length ? FICDataTransferObject.FromWire(p, ps[i].ParameterType) : p).ToArray();
                if (hasclient)
                {
                    // An exception from validation is not wrapped in TargetInvocationException, so
                    // it falls to the general catch, gets code 11 and is logged.
                    Validate(cc, m, args);
                }
                response.Result = FICDataTransferObject.ToWire(m.Invoke(svc, args));
                return response;
            }
            catch (TargetInvocationException ex)
            {
                // 判断目标异常是否存在
                if (ex.InnerException != null)
                {
                    // 判断异常是否FI异常
                    if (ex.InnerException is FIException)
                    {
                        FIException fiex = ex.InnerException as FIException;
                        // The service's own error code is passed through, the message is localized
                        // for the request's language, and the detail falls back to the stack
                        // trace.
                        response.ErrorCode = fiex.ErrorCode;
                        response.ErrorMessage = ResManager.ExceptionFormat(fiex, req.LanguageID);
                        response.ErrorDetail = string.IsNullOrEmpty(fiex.ErrorDetail) ? fiex.StackTrace : fiex.ErrorDetail;
                        FICHostEnvironment.WriteLog("Error", "SYSTEM", fiex.ErrorCode.ToString(), response.ErrorMessage, ex.ToString());
                    }
                    else if (ex.InnerException is NotImplementedException)
                    {
                        // Code 12 marks operations that a service does not implement; these are
                        // not logged.
                        response.ErrorCode = 12;
                        response.ErrorMessage = ex.InnerException.Message;
                        response.ErrorDetail = ex.InnerException.ToString();
                    }
                    else if (ex.InnerException is System.Data.SqlClient.SqlException)
                    {
                        FICHostEnvironment.WriteLog("Error", "SYSTEM", this.GetType().FullName + ".ProcessRequest(ClientContext,NetRequestObject)", ex.Message, ex.ToString());
                        // Database faults get code 20 and are logged with the wrapper's message.
                        response.ErrorCode = 20;

                        response.ErrorMessage = ex.InnerException.Message;
                        response.ErrorDetail = ex.InnerException.ToString();
                    }
                    else
                    {
                        response.ErrorCode = 11;
                        response.ErrorMessage = ex.InnerException.Message;
                        response.ErrorDetail = ex.InnerException.ToString();
                    }
                }
                else
                {
                    response.ErrorCode = 11;
                    response.ErrorMessage = ex.Message;
                    response.ErrorDetail = ex.ToString();
                }
            }
            catch (Exception ex)
            {
                // Faults outside the service body, such as argument conversion, validation or a
                // parameter count mismatch, get code 11 and are logged.
                response.ErrorCode = 11;
                response.ErrorMessage = ex.Message;
                response.ErrorDetail = ex.ToString();
                FICHostEnvironment.WriteLog("Error", "SYSTEM", this.GetType().FullName + ".ProcessRequest(ClientContext,NetRequestObject)", ex.Message, ex.ToString());
            }

            return response;
        }

        private static bool IsServiceMethod(Type svctype, string svcname, MethodInfo m)
        {
            // The interface is resolved by name with case ignored; a class that does not implement
            // it gives false and therefore code 10.
            Type iface = svctype.GetInterface(svcname, true);
            if (iface == null) return false;
            // Base interfaces are included, so a method declared on an inherited contract also
            // counts.
            List<Type> ifaces = new List<Type>(iface.GetInterfaces());
            ifaces.Add(iface);
            foreach (Type t in ifaces)
            {
                InterfaceMapping map = svctype.GetInterfaceMap(t);
                foreach (MethodInfo target in map.TargetMethods)
                {
                    // The handle identifies the method itself, so the match does not depend on
                    // which MethodInfo object each reflection call returned.
                    if (target.MethodHandle == m.MethodHandle) return true;
                }
            }
            return false;
        }

        private void Validate(ClientContext cc, MethodInfo mi, object[] Paramters)
        {
            UserRightAttribute[] userrightAttributes = mi.GetCustomAttributes(typeof(UserRightAttribute), true) as UserRightAttribute[];
            // Parameter names are passed in declaration order, alongside the arguments, so that an
            // attribute's ParamName can pick out the argument it checks.
            UserRightValidate.Validate(cc, userrightAttributes, GetParamNames(mi), Paramters);
        }

        private List<string> GetParamNames(MethodInfo mi)
        {
            List<string> rets = new List<string>();
            var ps = mi.GetParameters();
            foreach (var p in ps)
            {
                rets.Add(p.Name);
            }
            return rets;
        }

        static ServiceProcessor()
        {
            DataContractTypes.RegisterKnownTypes();

            // Each registered class needs a public parameterless constructor for Activator. A
            // duplicate key here would throw and make this class unusable for the rest of the
            // process.
            _Services.Add(typeof(IFICSystem).FullName, typeof(FICSystemService));
            _Services.Add(typeof(IFICQuery).FullName, typeof(FICQueryService));
            _Services.Add(typeof(IFICManagement).FullName, typeof(FICManagementService));
            _Services.Add(typeof(IFRSQuery).FullName, typeof(FRSQueryService));
            _Services.Add(typeof(IFICMobileQuery).FullName, typeof(FICMobileQueryService));
        }

        /// <summary>
        /// Tries the create service instance.
        /// </summary>
        /// <param name="svcname">The svcname.</param>
        /// <returns>System.Object.</returns>
        protected object CreateServiceInstance(string svcname)
        {
            Type type;
            if (svcname != null && _Services.TryGetValue(svcname, out type) && type != null)
            {
                // A new instance per request, so a ClientContext set on it is never seen by
                // another request.
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
