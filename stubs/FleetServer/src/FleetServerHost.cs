// Fleet server stand-in: the listener. It answers the Fleet clients' wire format (007: an HTTP POST
// whose body is the raw deflate of a NetRequest; the reply is the raw deflate of a NetResponse) on
// 127.0.0.1, finds the called method on the client interface named by the request (011), checks the
// session and runs the method on the store. Start it with Start(); Dispose() stops it.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Zenlanix.Standard;

namespace FleetStub
{
    public sealed class FleetServerHost : IDisposable
    {
        static readonly Assembly Services = typeof(Zenlanix.Fleet.Services.FleetDataItem).Assembly;

        static FleetServerHost()
        {
            // Every data object, array of them and enum of 011 (and of the assemblies whose data objects
            // the client interfaces use) may travel in a request.
            var used = Services.GetTypes().Where(t => t.IsInterface).SelectMany(i => i.GetMethods())
                .SelectMany(m => m.GetParameters().Select(p => p.ParameterType).Concat(new[] { m.ReturnType }))
                .Select(t => t.IsArray ? t.GetElementType() : t).Where(FleetStore.IsData).Select(t => t.Assembly);
            var types = used.Concat(new[] { Services }).Distinct().SelectMany(a => a.GetTypes())
                .Where(t => !t.IsGenericTypeDefinition && (t.IsEnum || !t.IsAbstract && FleetStore.IsData(t))).ToList();
            NetObject.RegisterKnownTypes(types.Concat(types.Where(t => !t.IsEnum).Select(t => t.MakeArrayType())));
        }

        readonly HttpListener listener = new HttpListener();
        readonly FleetSettings settings;
        public FleetStore Store { get; } = new FleetStore();
        // Team Intelligence keeps its templates, inspections, layouts and pictures apart from the asset inspections'.
        readonly FleetStore teamStore = new FleetStore();
        public SignIn SignIn { get; }
        /// <summary>Answers a user's settings and what they let him see first (UserSettings.cs).</summary>
        public UserSettings UserSettings { get; }
        /// <summary>Writes the company's users and assets into the site's contractor database after each call; null for none.</summary>
        public ContractorDb ContractorDb { get; set; }
        /// <summary>Answers the FIC workspaces and charts from the site's FIC database; null for none (the store answers them).</summary>
        public FicObjects FicObjects { get; set; }
        public string[] Urls => settings.Urls.ToArray();
        /// <summary>Gets one line per call (method and outcome); null for none.</summary>
        public Action<string> Log { get; set; }

        public FleetServerHost(FleetSettings settings)
        {
            this.settings = settings;
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(settings.TimeZone);
            foreach (var c in settings.Companies)
            {
                // "<name>[|Dealer][|Contractor]": the company's type, which the site reads from its detail.
                string[] v = c.Value.Split('|');
                Store.Put(new Zenlanix.Fleet.Services.Customer.CustomerDetail { ID = c.Key, Name = v[0], TimeZone = timeZone, IsDealer = v.Contains("Dealer"), IsContractor = v.Contains("Contractor") });
            }
            // The time zone names GetCustomerTimeZoneName answers: of the companies, and of the Fleet's own
            // users ("Foresight").
            foreach (var id in settings.Companies.Keys.Concat(new[] { "Foresight" }))
                Store.Call(typeof(ITimeZoneNames).GetMethod("SaveCustomerTimeZoneName"), new object[] { id, settings.TimeZone });
            // A relative PortalLoginUrl is taken from the first address listened at, whatever its port.
            string portal = settings.PortalLoginUrl;
            if (!string.IsNullOrEmpty(portal) && settings.Urls.Count > 0 && !Uri.IsWellFormedUriString(portal, UriKind.Absolute))
                portal = new Uri(new Uri(settings.Urls[0].EndsWith("/") ? settings.Urls[0] : settings.Urls[0] + "/"), portal).ToString();
            SignIn = new SignIn(Store, settings.Users, portal, settings.Features, settings.Modules) { Database = () => ContractorDb };
            UserSettings = new UserSettings(Store, SignIn, settings.AssetTypes) { Database = () => ContractorDb };
            if (!string.IsNullOrEmpty(settings.ContractorDb))
            {
                ContractorDb = new ContractorDb(Store, settings.ContractorDb);
                Store.IconDb = settings.ContractorDb;
                FicObjects = new FicObjects(settings.ContractorDb);
            }
        }

        public void Start()
        {
            foreach (var url in settings.Urls)
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Host != "127.0.0.1")
                    throw new ArgumentException("The Fleet server listens on 127.0.0.1 only: " + url);
                listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            }
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "FleetServer" }.Start();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.HttpMethod != "POST")
                {
                    ctx.Response.StatusCode = 405;
                    ctx.Response.Close();
                    return;
                }
                var request = new NetRequest();
                using (var ms = new MemoryStream())
                {
                    using (var zip = new DeflateStream(ctx.Request.InputStream, CompressionMode.Decompress))
                        zip.CopyTo(ms);
                    ms.Position = 0;
                    request.Deserialize(ms);
                }
                byte[] reply = Handle(request).Serialize(), body;
                using (var ms = new MemoryStream())
                {
                    using (var zip = new DeflateStream(ms, CompressionMode.Compress, true))
                        zip.Write(reply, 0, reply.Length);
                    body = ms.ToArray();
                }
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception e)
            {
                Log?.Invoke("bad request: " + e.Message);
                try { ctx.Response.StatusCode = 400; ctx.Response.Close(); } catch { }
            }
        }

        /// <summary>Runs one request and gives its reply (ErrorCode 0 and Result, or the refusal).</summary>
        public NetResponse Handle(NetRequest req)
        {
            string call = req.ServiceClassName + "." + req.MethodName;
            try
            {
                var itf = Services.GetType(req.ServiceClassName ?? "", false);
                if (itf == null || !itf.IsInterface)
                    throw new FleetError(FleetError.BadCall, "Unknown service " + req.ServiceClassName + ".");
                var args = req.Parameters ?? new object[0];
                var m = itf.GetMethods().Concat(itf.GetInterfaces().SelectMany(i => i.GetMethods()))
                    .FirstOrDefault(x => x.Name == req.MethodName && Accepts(x.GetParameters(), args));
                if (m == null)
                    throw new FleetError(FleetError.BadCall, "Unknown method " + call + " with " + args.Length + " arguments.");
                var ps = m.GetParameters();
                for (int i = 0; i < args.Length; i++)
                    if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i]))
                        args[i] = Convert.ChangeType(args[i], Nullable.GetUnderlyingType(ps[i].ParameterType) ?? ps[i].ParameterType);
                if (SignIn.NeedsSession(m) && (!string.IsNullOrEmpty(req.SessionId) || settings.RequireSession) && !SignIn.IsLive(req.SessionId))
                    throw new FleetError(FleetError.BadSession, "The session is not valid; sign in again.");
                object result;
                if (!UserSettings.TryCall(m, args, out result) && !SignIn.TryCall(m, args, out result) && (FicObjects == null || !FicObjects.TryCall(m, args, out result)) && !Store.TryWorkOrderCall(m, args, ContractorDb, out result))
                    result = (m.DeclaringType == typeof(Zenlanix.Fleet.Services.Inspection.ITeamIntelligenceClient) ? teamStore : Store).Call(m, args);
                ContractorDb?.Sync(Log);
                Log?.Invoke(call + ": ok");
                return new NetResponse { Result = result };
            }
            catch (FleetError e)
            {
                Log?.Invoke(call + ": refused " + e.Code + " " + e.Message);
                return new NetResponse { ErrorCode = e.Code, ErrorMessage = e.Message };
            }
            catch (Exception e)
            {
                Log?.Invoke(call + ": failed " + e);
                return new NetResponse { ErrorCode = -1, ErrorMessage = e.Message, ErrorDetail = e.ToString() };
            }
        }

        static bool Accepts(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length) return false;
            for (int i = 0; i < ps.Length; i++)
            {
                var t = Nullable.GetUnderlyingType(ps[i].ParameterType) ?? ps[i].ParameterType;
                if (args[i] == null ? t.IsValueType && t == ps[i].ParameterType : !(t.IsInstanceOfType(args[i]) || args[i] is IConvertible && t.IsPrimitive))
                    return false;
            }
            return true;
        }

        public void Dispose()
        {
            try { listener.Close(); } catch { }
        }

        // Where the store keeps a customer's time zone name, as a save of it would.
        interface ITimeZoneNames { void SaveCustomerTimeZoneName(string companyid, string timezonename); }
    }
}
