using System;
using Zenlanix.Standard;

namespace Zenlanix.Fleet.Services
{
    /// <summary>
    /// Values are spaced apart rather than sequential, so code must compare against the named
    /// members and not assume adjacent numbers.
    /// </summary>
    public enum Restricts
    { 
        None = 0,
        MyWorkOrders = 1,  //All work order created by me and the technican is me
        MyLocationOrDepartment = 10,
        All = 99999, 
    }

    /// <summary>
    /// Misc system functions : e.g. log / writing log to the central log file.
    /// </summary>
    public interface ISystemUtil
    {
        #region Logging 

        /// <summary>
        /// Write debug info to the system log ; log type are the followoing : info, error,warning,verbose
        /// Source : is the source of the log  e.g. Fleet.Cron.Repair, Fleet.Cron.Pos ...
        /// </summary>
        /// <param name="companyid"></param>
        /// <param name="hostname"></param>
        /// <param name="category"></param>
        /// <param name="logtype"></param>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="detail"></param>
        /// <param name="extmsg"></param>
        void WriteLog(string companyid, string hostname, string category , string logtype , string source ,  string message , string detail , string extmsg);

        #endregion

        #region Utility functions 

        /// <summary>
        /// Returns a time-zone name for the customer.
        /// </summary>
        string GetCustomerTimeZoneName(string custid);

        #endregion

        #region Mail Function 

        /// <summary>
        /// Send a mail to some one; the mail will be sent in another thread
        /// The Mail Header is SMTP <three lines with three http server address>\r\n<Mail Title>\r\n<Body with Mime Type on the first line>
        /// 
        /// SMTP address1:port[or blank]|0[use local windows authentication]
        /// SMTP address2:port[or blank]|0[use local windows authentication]
        /// SMTP address3:port[or blank]|0[use local windows authentication]
        /// Title
        /// Mime Type\rnBody
        /// <attachement-mime_type><attachement-name>
        /// </summary>
        /// <param name="companyid">customer id (Used to create the configuration link); Can be null ; so it triggers no customer specific behaviour</param>
        /// <param name="category">Mail Category ; a couple of normal category Notification, Alert , Information can be called directly ; Categories with Test can be called for testing</param>
        /// <param name="xmlmsg">Mail message in the Xml format</param>
        /// <returns></returns>
        long SendMail(string companyid, string category , string xmlmsg);

        /// <summary>
        /// Send an email directly
        /// </summary>
        /// <param name="custid">if not null, uses a specified customer's custom SMTP server; else, uses the default SMTP server</param>
        /// <param name="category">Category of the message; can be used to filter</param>
        /// <param name="source">From what module / subsystem</param>
        /// <param name="sourceid">ID of the source subsystem; for example, can link to repair id, or can be null if no link to any id</param>
        /// <param name="toaddress">addresses to send to</param>
        /// <param name="title">email title, that show up in inbox</param>
        /// <param name="body">email body</param>
        /// <param name="isbodyhtml">whether the email body is html</param>
        /// <returns>emailid</returns>
        long SendEmail(string custid,  string category, string source, string sourceid, string[] toaddress, string title, string body, bool isbodyhtml);

        /// <summary>
        /// Get email sending status
        /// </summary>
        /// <param name="custid"></param>
        /// <param name="mailid">email id returnd from SendEmail</param>
        /// <returns>0=sent,-1=failed,-2=not sent</returns>
        int GetEmailStatus(string custid, long mailid);

        #endregion


        #region Sending SMS Message 

        /// <summary>
        /// Send an SMS message directly
        /// </summary>
        /// <param name="custid">customer id</param>
        /// <param name="source">From what module / subsystem</param>
        /// <param name="sourceid">ID of the source subsystem; for example, can link to repair id, or can be null if no link to any id</param>
        /// <param name="sendingnumber">The phone number to be the sending number(agent number); specify <em>null</em> to get one automatically</param>
        /// <param name="receiverphonenumber">to phone number</param>
        /// <param name="message">message to be send</param>
        /// <param name="sender">The name of the sender</param>
        /// <returns>smsid</returns>
        long SendSMS(string custid, string source, string sourceid, string sendingnumber, string receiverphonenumber, string message, string sender);

        /// <summary>
        /// Get SMS sending status
        /// </summary>
        /// <param name="custid"></param>
        /// <param name="smsid">sms id returnd from SendSMS</param>
        /// <returns>0=sent,-1=failed,-2=not sent</returns>
        int GetSMSStatus(string custid, long smsid);

        #endregion

        #region Locking Mechanism 

        /// <summary>
        /// Attempt to lock a resource ; when a resource is locked any other attampt to operate this resource 
        /// can not be performed until the resource is unlocked by calling ReleaseResourceLock 
        /// 
        /// Use try-catch-finally to make sure the ReleaseResourceLock are always called at lease once
        /// 
        /// When time out , the lock will be released automatically (IF no server are explicitly called ReleaseResourceLock )
        /// 
        /// Lock will automatically release when the resource id locked in current server request context and current server request context is released 
        /// (Call HttpResMan.CurrentHttpContext.Dispose)
        /// </summary>
        /// <param name="comapanyid"></param>
        /// <param name="resid"></param>
        /// <param name="timeout">time out to release in seconds</param>
        /// <returns></returns>
        string GetResourceLock(string comapanyid, string resid, int timeout);

        /// <summary>
        /// Release the lock ; so other people can upgate the resource ; when we do not call this function explicitly
        /// other people also has the chance to upate the resource after the time out in GetResourceLock is triggered (Automatically cleaned
        /// by at least one server in the server farm)
        /// </summary>
        /// <param name="lockid"></param>
        void ReleaseResourceLock(string lockid);

        #endregion

        /// <summary>
        /// Returns time zones as key and value pairs.
        /// </summary>
        Zenlanix.Standard.StringKeyValue[] GetSystemTimeZones();


        #region Mobile Devices registration for push notification 

        /// <summary>
        /// oldtoken lets a device whose push token changed replace its earlier registration.
        /// </summary>
        void RegisterMobileDevice(string oldtoken, string newtoken, string devicetype, string ver, string loginsession);
        /// <summary>
        /// Sets the badge count shown on the device for the given push token.
        /// </summary>
        void UpdateMobileBadgeNumber(string devicetoken, int badgenumber);

        #endregion
        #region 

        /// <summary>
        /// Set a value to the global cache ; 
        /// Global Cache is a {db:string -> {key:string -> {expire:datetime,value:byte[];key:string}}}
        /// During system initialization the cache was set to empty ; 
        /// key can not contains "\r\n" so we encoded the value in hex strings 
        /// Each record size can not exceed 1mb 
        /// </summary>
        /// <param name="custid">database</param>
        /// <param name="key">key ; can not contain "\r\n" ; not case sensitive</param>
        /// <param name="buffer">data to put into the cache ; size not exceeds 1mb</param>
        /// <param name="expireseconds">expired time in seconds</param>
        void SetCache(string custid, string key, byte[] buffer, int expireseconds);

        /// <summary>
        /// Get the cache by key ; return null when expired or not exists
        /// </summary>
        /// <param name="custid">db</param>
        /// <param name="key">key; case insensitive</param>
        /// <returns></returns>
        byte[] GetCache(string custid, string key);

        /// <summary>
        /// Remove cache by key ; Nothing hapens if not exists OR does not match
        /// </summary>
        /// <param name="custid">db</param>
        /// <param name="key">key</param>
        void RemoveCache(string custid, string key);

        #endregion
    }
}
