/*
 * Test doubles for the email tests. MailHost stands in for IFICHost with one user, one company, a
 * settable logo and an in-memory log. Its SendMail counts each call and then hands the message to
 * SmtpClient at SmtpHost:SmtpPort. The test first creates an SmtpSink and copies its Port into
 * SmtpPort. The sink serves one connection on a background task and gives back the DATA text.
 * SmtpSink.Part then pulls single decoded MIME parts out of that text. Host members the tests do
 * not need throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using FI.FIC;
using Zenlanix.Standard.Units;

namespace Tests.FICEmail
{
    /// <summary>Test host: one user, a company and logo, and mail sent by SMTP to the given server (no auth).</summary>
    internal sealed class MailHost : IFICHost
    {
        /// <summary>
        /// Its IID and ID are the only ones the lookups below answer to; any other gives null.
        /// </summary>
        public FICUserInfo User = new FICUserInfo { IID = "u1", ID = "ann", DisplayName = "Ann", Email = "ann@example.test", UserLanguage = "en-us", UserTimeZone = "UTC" };
        /// <summary>
        /// Returned as is by GetCompanyLogo, so it stays null until a test sets it.
        /// </summary>
        public byte[] Logo;
        public string SmtpHost = "127.0.0.1";
        public int SmtpPort;
        public string MailFrom = "fic@example.test";
        /// <summary>
        /// Counted before the SMTP attempt, so a send that throws still counts.
        /// </summary>
        public int Sent;
        public List<string> Logs = new List<string>();

        public void SendMail(MailMessage message)
        {
            Sent++;
            // The sender address is filled in only when the message has none.
            if (message.From == null) message.From = new MailAddress(MailFrom);
            // No credentials are set. Each message opens and closes its own connection, and a sink
            // accepts only one, so a test needs one sink per mail.
            using (var smtp = new SmtpClient(SmtpHost, SmtpPort)) smtp.Send(message);
        }
        /// <summary>
        /// The lock keeps concurrent WriteLog calls from adding to the list at the same time. Only
        /// source and message are kept.
        /// </summary>
        public void WriteLog(string logType, string category, string source, string message, string detail) { lock (Logs) Logs.Add(source + "|" + message); }
        public FICCompanyInfo GetCompanyInfo() => new FICCompanyInfo { ID = "c1", Name = "Acme & Sons" };
        public byte[] GetCompanyLogo() => Logo;
        public FICUserInfo GetUserByIID(string useriid) => useriid == User.IID ? User : null;
        public FICUserInfo GetUserByUserID(string userId) => userId == User.ID ? User : null;
        public string GetUserEmail(string useriid) => GetUserByIID(useriid)?.Email;
        public FICUserInfo[] GetUsers(bool hasAdmin) => new[] { User };
        public FICUserInfo[] GetSimpleUsers(bool hasAdmin) => new[] { User };
        public bool CanExportToFile(string useriid) => true;
        public string ProductEdition => "Standard";
        public bool FRSInstalled => false;
        public bool FICInstalled => true;
        public string FICDbConnectionString => "fic-db";
        public string FrsDbConnectionString => "frs-db";
        public string FICommonDbConnectionString => "common-db";
        public string FIExternalDBConnectionString => "ext-db";
        public TimeSpan BaseUtcOffset => TimeSpan.Zero;
        public TimeZoneInfo CustomerTimeZoneInfo => TimeZoneInfo.Utc;
        public PlatForms HostPlatForm => PlatForms.FIC;
        public string DefaultLanguageId => "en-us";
        public KeyValuePair<string, string>[] SupportedLanguages => new[] { new KeyValuePair<string, string>("en-us", "English") };

        /// <summary>
        /// Every member below throws this, so any call a test did not plan for fails with a clear
        /// message.
        /// </summary>
        static Exception Unused() => new NotSupportedException("not used by these tests");
        public void SetCacheData(string key, byte[] buffer, int expirationsecond, bool slidingExpiration, DateTime createTime) => throw Unused();
        public byte[] GetCacheData(string key, bool ignoreExpired, ref DateTime createTime) => throw Unused();
        public void SetCacheDataTable(string key, DataTable dt, int expirationsecond, bool slidingExpiration, DateTime createTime) => throw Unused();
        public DataTable GetCacheDataTable(string key, bool ignoreExpired, ref DateTime createTime) => throw Unused();
        public void RemoveCache(string key) => throw Unused();
        public string GetResourceLock(string resourceid, int locksecond) => throw Unused();
        public void ReleaseResourceLock(string lockid) => throw Unused();
        public FICUserInfo GetUserByLoginSessionID(string sessionid) => throw Unused();
        public LoginContext GetCurrentLoginContext(HttpContext context) => throw Unused();
        public Zenlanix.Security.License.CompanyLic GetLicense() => throw Unused();
        public void PostMessage(int category, string msg) => throw Unused();
        public void SubscribeMessage(int category, Action<IEnumerable<MessageInformation>> action) => throw Unused();
        public List<string> GetUserGroupIDByUserIID(string userIID) => throw Unused();
        public SpecialDatabaseConnectionInfo[] GetSpecialDatabaseConnections() => throw Unused();
        public SpecialGlobalFilterInfo[] GetSpecialGlobalFilters() => throw Unused();
        public object[] GetSpecialGlobalFilterValuesByUser(string useriid, string filterid) => throw Unused();
        public FilterTemplateInfo[] GetFilterTemplates(string useriid) => throw Unused();
        public object[] GetFilterValues(string useriid, int filterid) => throw Unused();
        public string GetStyleDefines(string useriid) => throw Unused();
        public Dictionary<string, string> GetAdditionalParameter() => throw Unused();
        public AreaUnits GetAreaUnit() => throw Unused();
        public DistanceUnits GetDistanceUnit() => throw Unused();
        public SpeedUnits GetSpeedUnit() => throw Unused();
        public VolumnUnits GetVolumnUnit() => throw Unused();
        public WeightUnits GetWeightUnit() => throw Unused();
        public void WriteExportAuditTrail(string useriid, string doctype, string docid, string notes, string filename, string filetype, byte[] filedata) => throw Unused();
        public long SendSMS(string source, string sourceid, string sendingnumber, string receiverphonenumber, string message, string sender) => throw Unused();
        public int GetSMSStatus(long smsid) => throw Unused();
        public long SendEMail(MailMessage message) => throw Unused();
        public int GetEmailStatus(long mailid) => throw Unused();
    }

    /// <summary>An SMTP listener on 127.0.0.1 that accepts one message and hands back its DATA.</summary>
    internal sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port; Port reads the chosen one after
        /// Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Task<string> _received;

        /// <summary>
        /// The listener starts before Serve's task, so the port is bound and readable once the
        /// constructor returns. Serve then waits in AcceptTcpClient on the thread pool.
        /// </summary>
        public SmtpSink()
        {
            _listener.Start();
            _received = Task.Run(() => Serve());
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Waits up to 60 seconds and gives null on timeout. If Serve threw, reading Result
        /// rethrows it wrapped in an AggregateException.
        /// </summary>
        public string Message => _received.Wait(60000) ? _received.Result : null;

        public void Dispose() => _listener.Stop();

        /// <summary>
        /// A minimal SMTP dialogue. After the 220 greeting, every command gets 250 OK except DATA
        /// and QUIT. DATA gets 354, then lines are read up to a lone "." and answered with 250.
        /// QUIT gets 221 and ends the session. A client that closes early also ends the loop. The
        /// collected DATA lines come back joined with CRLF.
        /// </summary>
        private string Serve()
        {
            using (var client = _listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // AutoFlush sends each reply at once so the client never waits on a buffer. SMTP
                // replies end in CRLF.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var data = new StringBuilder();
                writer.WriteLine("220 localhost ESMTP");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        writer.WriteLine("250 queued");
                    }
                    else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 OK");
                    }
                }
                return data.ToString();
            }
        }

        /// <summary>Decoded body of the first MIME part whose headers hold <paramref name="header"/>; null when none does.</summary>
        public static byte[] Part(string mail, string header)
        {
            var h = mail.IndexOf(header, StringComparison.OrdinalIgnoreCase);
            if (h < 0) return null;
            var start = mail.LastIndexOf("\r\n--", h, StringComparison.Ordinal);
            var body = mail.IndexOf("\r\n\r\n", h, StringComparison.Ordinal) + 4;
            var end = mail.IndexOf("\r\n--", body, StringComparison.Ordinal);
            var headers = mail.Substring(start, body - start).ToLowerInvariant();
            var text = mail.Substring(body, end - body);
            // A Base64 body is joined across its line breaks and decoded, and any other body
            // without quoted-printable is returned as ASCII bytes.
            if (headers.Contains("base64")) return Convert.FromBase64String(text.Replace("\r\n", ""));
            if (!headers.Contains("quoted-printable")) return Encoding.ASCII.GetBytes(text);
            // Quoted-printable: soft line breaks "=\r\n" are removed, and then each "=XX" becomes
            // one byte, so "a=3Db" gives 'a', 0x3D, 'b'.
            text = text.Replace("=\r\n", "");
            var bytes = new List<byte>();
            for (var i = 0; i < text.Length; i++)
            {
                // An '=' within the last two characters has no room for two hex digits and is kept
                // as a literal byte.
                if (text[i] == '=' && i + 2 < text.Length) { bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16)); i += 2; }
                else bytes.Add((byte)text[i]);
            }
            return bytes.ToArray();
        }
    }
}
