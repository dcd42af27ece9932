/*
 * Base class for service proxies: derived classes call Invoke_ with a method name and arguments.
 * Invoke_ packs these, together with the client's user, session, language, app name and headers,
 * into a NetRequestObject. It sends the request over the channel from GetNetChannel and turns the
 * reply into a result or an exception. DataFormat chooses between XML and binary encoding for the
 * request and the response.
 */
using System;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// 与Server通讯的类。
    /// </summary>
    public abstract class ServiceClientBase
    {
        public ClientTypes ClientType;

        /// <summary>
        /// 数据编码格式
        /// </summary>
        public DataTransFormat DataFormat;

        public abstract string ServiceTypeClassName { get; }

        /// <summary>
        /// Exposes the live header list; every header in it is copied into each request that
        /// Invoke_ sends.
        /// </summary>
        public List<KeyValuePair<string, string>> Headers => _Headers;

        public void AddHeader(string key, string val)
        {
            // Duplicate keys are kept; nothing replaces an existing header with the same key.
            _Headers.Add(new KeyValuePair<string, string>(key, val));
        }

        /// <summary>
        /// 与UTC的时差（分钟）。
        /// </summary>
        public static int UtcOffset
        {
            get
            {
                DateTime LocTime = DateTime.Now;
                DateTime CurTime = LocTime.ToUniversalTime();
                // Local time minus UTC in whole minutes, rounded by Convert.ToInt32: UTC+08:00
                // gives 480, and UTC-05:00 gives -300.
                return Convert.ToInt32((LocTime - CurTime).TotalMinutes);
            }
        }

        /// <summary>
        /// 注册已知类型
        /// </summary>
        /// <param name="types"></param>
        public static void RegisterKnownTypes(IEnumerable<Type> types)
        {
            DataTransferObject2.RegisterKnownTypes(types);
        }

        #region 网络通讯

        protected virtual INetChannel GetNetChannel()
        {
            // A new channel is made for every call, using the current ServiceAddress and Timeout;
            // override this to supply another channel.
            return new BasicHttpChannel(ServiceAddress) { Timeout = this.Timeout };
        }

        protected virtual object Invoke_(string method, params object[] parameters)
        {
            NetRequestObject requestObj = new NetRequestObject();
            requestObj.UtcOffset = UtcOffset;
            requestObj.LanguageID = LanguageID;
            requestObj.LoginIID = CurrentUserIID;
            requestObj.SessionID = LoginSessionID;
            requestObj.ClientType = this.ClientType;
            requestObj.ServiceType = this.ServiceTypeClassName;
            requestObj.MethodName = method;
            requestObj.AppName = this.AppName;
            requestObj.Parameters = parameters;

            if (_Headers.Count > 0) {
                requestObj.Headers.AddRange(_Headers);
            }
            
            NetResponseObject responseObj = new NetResponseObject();
            INetChannel channel = GetNetChannel();
            // In XML mode the request document is saved to bytes without formatting, and the reply
            // bytes are loaded back as a document; otherwise the request's own binary form is
            // sent.
            if (this.DataFormat == DataTransFormat.Xml)
            {
                byte[] buffer = XmlToArray(requestObj.ToXml());
                XDocument xDoc = BinaryToXml(channel.Invoke(buffer));
                responseObj.FillFromXml(xDoc);
            }
            else
            {
                byte[] buffer = requestObj.ToArray();
                byte[] bf = channel.Invoke(buffer);
                responseObj.FillFromBuffer(bf);
            }

            //error code
            switch (responseObj.ErrorCode)
            {
                // Error code 0 is success, 8 raises FILicenseException, and any other code raises
                // FIServerException carrying the server's detail.
                case 0:
                    return responseObj.Result;
                case 8:
                    throw new FILicenseException(responseObj.ErrorCode, responseObj.ErrorMessage, null);
                default:
                    throw new FIServerException(responseObj.ErrorCode, responseObj.ErrorMessage, null) { ErrorDetail = responseObj.ErrorDetail };
            }
        }

        private static byte[] XmlToArray(XDocument doc)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                doc.Save(ms, SaveOptions.DisableFormatting);
                return ms.ToArray();
            }
        }

        private static XDocument BinaryToXml(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            {
                return XDocument.Load(ms);
            }
        }

        protected T Invoke_<T>(string method, params object[] parameters)
        {
            // A result of the wrong type throws InvalidCastException, and a null result throws
            // when T is a value type.
            return (T)Invoke_(method, parameters);
        }

        #endregion NeetWorking


        public string LanguageID = "en-us";

        public string CurrentUserIID = String.Empty;

        public string LoginSessionID = String.Empty;

        /// <summary>
        /// Passed to BasicHttpChannel on every call, so it must be set before Invoke_.
        /// </summary>
        public string ServiceAddress = String.Empty;

        /// <summary>
        /// 所属App名称
        /// </summary>
        public string AppName = String.Empty;

        /// <summary>
        /// 请求头
        /// </summary>
        private List<KeyValuePair<string, string>> _Headers = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// 通讯超时时间。
        /// </summary>
        public int Timeout = 30;
    }
}
