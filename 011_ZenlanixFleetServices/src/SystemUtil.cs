/*
 * Client proxy for a remote system-utility service: logging, customer time zones, mail and SMS
 * sending, resource locks, mobile device registration and a keyed byte cache. Most methods forward
 * their arguments to the same-named remote operation through the inherited Invoke_. WriteLog
 * instead queues its call on the thread pool. The time zone and MailMessage helpers do some local
 * work around their remote call.
 */
using System;
using System.Net.Mail;
using System.Xml;

using Zenlanix.Standard;
using Zenlanix.Standard.Net;

using System.Threading;

namespace Zenlanix.Fleet.Services
{
    public class SystemUtil : Zenlanix.Standard.RemoteClientBase, ISystemUtil
    {
        private static readonly string CLASS_NAME = typeof(ISystemUtil).FullName;

        public SystemUtil(string[] servers)
            : base(servers) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASS_NAME; }
        }

        /// <summary>
        /// util is designed for internal use
        /// </summary>
        public void WriteLog(string companyid, string category, string logtype, string source, string message, string detail, string extmsg)
        {
            // Passes the base class's LocalHostName as the hostname argument.
            WriteLog(companyid, LocalHostName, category, logtype, source, message, detail, extmsg);
        }

        public void WriteLog(string companyid, string hostname, string category, string logtype, string source, string message, string detail, string extmsg)
        {
            // Returns at once and runs the remote call later on a pool thread, discarding any
            // exception. The caller never learns of a failure, and separate log calls may arrive
            // in any order.
            ThreadPool.QueueUserWorkItem((a) => 
            {
                try
                {
                    Invoke_("WriteLog", companyid, hostname, category, logtype, source, message, detail, extmsg);
                }
                catch { } 
            });
        }

        /// <summary>
        /// plz refer to US time zone for the standard IDs: http://unicode.org/cldr/utility/zoneid.jsp?a=US
        /// </summary>
        public string GetCustomerTimeZoneName(string custid)
        {
            // A blank answer falls back to this machine's time zone id.
            string s = Invoke_<string>("GetCustomerTimeZoneName", custid);
            if (string.IsNullOrWhiteSpace(s))
                return TimeZoneInfo.Local.Id;
            return s;
        }
        /// <summary>
        /// ConvertTimeFromUtc treats an Unspecified Kind as UTC and throws ArgumentException when
        /// utctime.Kind is Local.
        /// </summary>
        public static DateTime ConvertToLocalTimeFromUtc(DateTime utctime, TimeZoneInfo desttimezone)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(utctime, desttimezone);
        }

        /// <summary>
        /// Makes one remote call on every use, then converts the current UTC time into the
        /// customer's zone.
        /// </summary>
        public DateTime GetCustomerDateTimeNow(string custid)
        {
            var tzinfo = GetCustomerTimeZoneInfo(custid);
            if (tzinfo == null)
                return DateTime.Now;
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tzinfo);
        }
        public TimeZoneInfo GetCustomerTimeZoneInfo(string custid)
        {
            string s = Invoke_<string>("GetCustomerTimeZoneName", custid);
            if (string.IsNullOrWhiteSpace(s))
                return TimeZoneInfo.Local;

            // An id this machine does not know makes FindSystemTimeZoneById throw
            // TimeZoneNotFoundException instead of falling back.
            return TimeZoneInfo.FindSystemTimeZoneById(s);
        }

        public long SendMail(string companyid, string category, string xmlmsg)
        {
            return Invoke_<long>("SendMail", companyid, category, xmlmsg);
        }

        /// <summary>
        /// Serializes the message to XML with MailMessageHelper and sends its InnerXml through the
        /// string overload, with appname in the category position.
        /// </summary>
        public long SendMail(string companyid, string appname, System.Net.Mail.MailMessage msg)
        {
            XmlDocument xd = MailMessageHelper.ToXml(msg);
            return SendMail(companyid, appname, xd.InnerXml);
        }

        #region "Resource locking"

        /// <summary>
        /// tries to get a lock for given resid. if it can't, it doesn't return anything.
        /// if it can, it returns the lockid.
        /// </summary>
        public string GetResourceLock(string comapanyid, string resid, int timeout)
        {
            // Hands the caller the lock id that ReleaseResourceLock takes.
            return Invoke_<string>("GetResourceLock", comapanyid, resid, timeout);
        }

        public void ReleaseResourceLock(string lockid)
        {
            Invoke_("ReleaseResourceLock", lockid);
        }


        public StringKeyValue[] GetSystemTimeZones()
        {
            return Invoke_<StringKeyValue[]>("GetSystemTimeZones");
        }
        #endregion

        #region "Mobile"
        /// <summary>
        /// Sends the old and new device tokens in one call, with the device type, version and login
        /// session.
        /// </summary>
        public void RegisterMobileDevice(string oldtoken, string newtoken, string devicetype, string ver, string loginsession)
        {
            Invoke_("RegisterMobileDevice", oldtoken, newtoken, devicetype, ver, loginsession);
        }

        public void UpdateMobileBadgeNumber(string devicetoken, int badgenumber)
        {
            Invoke_("UpdateMobileBadgeNumber", devicetoken, badgenumber);
        }
        #endregion

        #region "caching"
        /// <summary>
        /// Stores buffer under the custid and key pair with expireseconds; GetCache and RemoveCache
        /// address entries by the same pair.
        /// </summary>
        public void SetCache(string custid, string key, byte[] buffer, int expireseconds)
        {
            Invoke_("SetCache", custid, key, buffer, expireseconds);
        }

        public byte[] GetCache(string custid, string key)
        {
            return Invoke_<byte[]>("GetCache", custid, key);
        }

        public void RemoveCache(string custid, string key)
        {
            Invoke_("RemoveCache", custid, key);
        }
        #endregion

        #region "Send email"
        public long SendEmail(string custid, string category, string source, string sourceid, string[] toaddress
            , string title, string body, bool isbodyhtml)
        {
            return Invoke_<long>("SendEmail", custid, category, source, sourceid, toaddress, title, body, isbodyhtml);
        }

        public int GetEmailStatus(string custid, long mailid)
        {
            return Invoke_<int>("GetEmailStatus", custid, mailid);
        }
        #endregion

        #region "send SMS"
        public long SendSMS(string custid, string source, string sourceid, string sendingnumber, string receiverphonenumber, string message, string sender)
        {
            return Invoke_<long>("SendSMS", custid, source, sourceid, sendingnumber, receiverphonenumber, message, sender);
        }

        public int GetSMSStatus(string custid, long smsid)
        {
            return Invoke_<int>("GetSMSStatus", custid, smsid);
        }
        #endregion

    }
}
