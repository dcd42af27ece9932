/*
 * Serves as the base for typed remote-service proxies: a derived class names the server-side
 * service class and calls Invoke_ or InvokeAsync_ with a method name and arguments. Each call
 * builds a NetRequest from the client's session, language, company, app and host settings,
 * serializes it, and posts the bytes through a transfer channel into a MemoryStream. That stream
 * is then deserialized as a NetResponse. With several server addresses, the post tries them one
 * after another, in shuffled order when RandomServer is set, and returns on the first success.
 * ProcessResponse turns the response's error code into either the result or an exception.
 */
namespace Zenlanix.Standard
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    public abstract class RemoteClientBase
    {
        /// <summary>
        /// Shared by every instance in the process and filled on the first read of LocalHostName.
        /// </summary>
        static string _HostName = null;
        /// <summary>
        /// Channel given to the constructor; when set, GetTransferChannel returns it for every URL
        /// instead of building a new one.
        /// </summary>
        TransferChannelBase _Channel = null;

        /// <summary>
        /// 注册已知类型
        /// </summary>
        /// <param name="types"></param>
        public static void RegisterKnownTypes(IEnumerable<Type> types)
        {
            // The method is static and passes the types straight to NetObject, so the registration
            // is not tied to any client instance.
            NetObject.RegisterKnownTypes(types);
        }

        /// <summary>
        /// When true, GetTransferChannel builds a SecurityTransferChannel and UseHttpClient is not
        /// consulted.
        /// </summary>
        public bool SecurityTransfer { get; set; }

        /// <summary>
        /// 使用当前客户端主机的名称作为客户端的IP地址
        /// </summary>
        public static string LocalHostName
        {
            get
            {
                // Once the field is set, even to the empty string after a failed lookup, the name
                // is never looked up again. CreateRequestObject then sends that empty host unless
                // ClientHost is set.
                if (_HostName == null)
                {
                    try
                    {
                        _HostName = System.Net.Dns.GetHostName();
                    }
                    catch
                    {
                        _HostName = string.Empty;
                    }
                }
                return _HostName;
            }
        }

        /// <summary>
        /// 远程服务器服务集类名
        /// </summary>
        protected abstract string ServiceTypeClassName { get; }

        /// <summary>
        /// 转换为Base64 string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        protected static string ToBase64String(string s)
        {
            // Null, empty or whitespace input comes back unchanged; other text is UTF-8 encoded
            // first, so "ab" becomes bytes 0x61 0x62 and then "YWI=".
            if (string.IsNullOrWhiteSpace(s))
                return s;
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// 从Base64字符串返回
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        protected static string FromBase64String(string s)
        {
            // Blank input is returned as is, as in ToBase64String; other input must be valid
            // Base64 or Convert.FromBase64String throws FormatException.
            if (string.IsNullOrWhiteSpace(s))
                return s;

            var buf = Convert.FromBase64String(s);
            return System.Text.Encoding.UTF8.GetString(buf);
        }

        /// <summary>
        /// 是否使用Http client库发送请求
        /// </summary>
        public bool UseHttpClient { get; set; }

        #region HTTP_METHOD
        /// <summary>
        /// 随机数组
        /// </summary>
        /// <returns></returns>
        private int[] GetServerAddressIndices()
        {
            // Returns a permutation of the indices of ServerAddresses. In random mode each index
            // is paired with a random key and the pairs are sorted, so indices come out in key
            // order, with equal keys falling back to index order. Example: pairs (70,0), (12,1),
            // (45,2) sort to the order 1, 2, 0.
            int[] serverIndices = new int[this.ServerAddresses.Length];
            if (this.RandomServer)
            {
                var rnd = new System.Random();
                var vals = new List<(int, int)>();
                for (int i = 0; i < serverIndices.Length; i++)
                {
                    vals.Add((rnd.Next(), i));
                }
                vals.Sort();
                for (int i = 0; i < vals.Count; i++)
                {
                    serverIndices[i] = vals[i].Item2;
                }
            }
            else
            {
                for (int i = 0; i < serverIndices.Length; i++)
                {
                    serverIndices[i] = i;
                }
            }

            return serverIndices;
        }

        /// <summary>
        /// 以POST方式通讯
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dest"></param>
        protected virtual void PostToServer(byte[] data, Stream dest)
        {
            // A single address is posted to directly with no catch, so its exception reaches the
            // caller unchanged.
            if (this.ServerAddresses.Length == 1)
            {
                this.PostToServer(this.ServerAddresses[0], data, dest);
            }
            else
            {
                Exception lastEx = null;
                var serverIndices = this.GetServerAddressIndices();
                // Taken once before the loop, so every retry restarts writing at the caller's
                // original position rather than at zero; on a non-seekable stream nothing is
                // rolled back.
                long startPos = dest.CanSeek ? dest.Position : 0;

                for (int i = 0; i < serverIndices.Length; i++)
                {
                    try
                    {
                        // Every server writes into the same dest. When dest is seekable, bytes left
                        // by a server that fails partway are dropped before the next server is tried.
                        this.PostToServer(this.ServerAddresses[serverIndices[i]], data, dest);
                        return;
                    }
                    catch (Exception ex)
                    {
                        lastEx = ex;
                        if (dest.CanSeek)
                        {
                            dest.SetLength(startPos);
                            dest.Position = startPos;
                        }
                    }
                }

                // Reached only when every server failed; the exception from the last server tried
                // is the one rethrown.
                throw lastEx;
            }
        }

        protected virtual TransferChannelBase GetTransferChannel(string url)
        {
            if (this._Channel != null)
                return this._Channel;

            TransferChannelBase channel;
            // SecurityTransfer takes precedence over UseHttpClient, and with neither set the
            // HttpWebRequest-based channel is used. Without an injected channel, a new one is
            // built on each call.
            if (this.SecurityTransfer)
            {
                channel = new SecurityTransferChannel(url);
            }
            else if (this.UseHttpClient)
            {
                channel = new HttpClientTransferChannel(url);
            }
            else
            {
                channel = new HttpWebRequestTransferChannel(url);
            }

            // Timeout is held in seconds, and BlockSize is passed on as is, including its default
            // of -1. Neither setting is applied to an injected channel, because that one is
            // returned before this point.
            channel.Timeout = TimeSpan.FromSeconds(this.Timeout);
            channel.BlockSize = this.BlockSize;
            return channel;
        }
        private void PostToServer(string url, byte[] buffer, Stream dest)
        {
            var channel = GetTransferChannel(url);
            channel.Post(buffer, dest);
        }

        private async Task PostToServerAsync(string url, byte[] buffer, Stream dest)
        {
            var channel = GetTransferChannel(url);
            await channel.PostAsync(buffer, dest);
        }

        protected virtual async Task PostToServerAsync(byte[] data, Stream dest)
        {
            if (this.ServerAddresses.Length == 1)
            {
                await this.PostToServerAsync(this.ServerAddresses[0], data, dest);
            }
            else
            {
                Exception lastEx = null;

                var serverIndices = this.GetServerAddressIndices();
                // Same failover as the synchronous PostToServer: addresses are tried in
                // GetServerAddressIndices order, and dest is rolled back to this position after
                // each failure when it is seekable. The last exception is rethrown if no server
                // succeeds.
                long startPos = dest.CanSeek ? dest.Position : 0;

                for (int i = 0; i < serverIndices.Length; i++)
                {
                    try
                    {
                        await this.PostToServerAsync(this.ServerAddresses[serverIndices[i]], data, dest);
                        return;
                    }
                    catch (Exception ex)
                    {
                        lastEx = ex;
                        if (dest.CanSeek)
                        {
                            dest.SetLength(startPos);
                            dest.Position = startPos;
                        }
                    }
                }

                throw lastEx;
            }
        }

        /// <summary>
        /// 以TP方式调用
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected virtual object Invoke_(string method, params object[] parameters)
        {
            // Synchronous round trip: the request is serialized and posted, with failover across
            // servers, into an in-memory buffer. The buffer is read back as a NetResponse, and
            // ProcessResponse then chooses between returning the result and throwing.
            var request = this.CreateRequestObject(method, parameters);
            var content = request.Serialize();

            NetResponse response = null;
            using (MemoryStream ms = new MemoryStream())
            {
                this.PostToServer(content, ms);
                response = new NetResponse();
                // The response is read from the same MemoryStream the channel wrote into; the
                // stream is disposed right after, so ProcessResponse works only on the
                // deserialized object.
                response.Deserialize(ms);
            }

            return this.ProcessResponse(response);
        }

        private NetRequest CreateRequestObject(string method, params object[] parameters)
        {
            // ClientHostAddress falls back to the cached machine name when ClientHost is null,
            // empty or whitespace.
            var request = new NetRequest
            {
                ServiceClassName = this.ServiceTypeClassName,
                MethodName = method,
                SessionId = this.SessionID,
                LanguageId = this.LanguageId,
                WorkingCompany = this.WorkingCompanyID,
                AppName = this.AppName,
                ClientAgent = this.ClientAgent,
                ClientHostAddress = string.IsNullOrWhiteSpace(this.ClientHost) ? LocalHostName : this.ClientHost,
                Parameters = parameters
            };
            return request;
        }

        private object ProcessResponse(NetResponse response)
        {
            // Code 0 means success and returns Result as is. Code 14 or any negative code becomes
            // a ServerException, and every other positive code becomes a BusinessException
            // carrying that code.
            if (response.ErrorCode == 0)
                return response.Result;
            else if (response.ErrorCode == 14 || response.ErrorCode < 0)
                throw new ServerException(response.ErrorMessage, null);
            else
                throw new BusinessException(response.ErrorCode, response.ErrorMessage);
        }

        protected T Invoke_<T>(string method, params object[] parameters)
        {
            // A result of another type throws InvalidCastException here, and a null result with a
            // value-type T throws NullReferenceException on unboxing.
            return (T)this.Invoke_(method, parameters);
        }

        protected virtual async Task<object> InvokeAsync_(string method, params object[] parameters)
        {
            var request = CreateRequestObject(method, parameters);
            var content = request.Serialize();
            NetResponse response = null;
            using (var ms = new MemoryStream())
            {
                // Awaited failover post; deserialization and error mapping below match Invoke_.
                await this.PostToServerAsync(content, ms);
                response = new NetResponse();
                response.Deserialize(ms);
            }
            return this.ProcessResponse(response);
        }

        protected async Task<T> InvokeAsync_<T>(string method, params object[] parameters)
        {
            return (T)await this.InvokeAsync_(method, parameters);
        }
        #endregion

        #region P0
        /// <summary>
        /// 服务器地址
        /// </summary>
        public string[] ServerAddresses { get; protected set; }

        /// <summary>
        /// 默认是否随机挑选服务器
        /// </summary>
        public bool RandomServer { get; set; } = true;

        /// <summary>
        /// 超时时长(秒)
        /// </summary>
        public int Timeout { get; set; } = 200;

        /// <summary>
        /// 发送的块大小
        /// </summary>
        public int BlockSize { get; set; } = -1;

        /// <summary>
        /// 工作帐套
        /// </summary>
        public string WorkingCompanyID { get; set; }

        /// <summary>
        /// 客户端会话ID
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// 语言Id
        /// </summary>
        public string LanguageId { get; set; } = "en-us";

        /// <summary>
        /// 客户端主机地址(缺省为本机名称)
        /// </summary>
        public string ClientHost { get; set; }

        /// <summary>
        /// App Name
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// 客户端标识
        /// </summary>
        public string ClientAgent { get; set; } = string.Empty;

        /// <summary>
        /// 构造方法
        /// </summary>
        public RemoteClientBase(string[] servers)
            : this(servers, null)
        {
        }

        public RemoteClientBase(string[] servers, TransferChannelBase channel)
        {
            // The array is stored as given, not copied; PostToServer treats a length of one as the
            // single-server case.
            this.ServerAddresses = servers;
            this._Channel = channel;
        }
        #endregion
    }
}
