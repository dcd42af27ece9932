/*
 * Forwards user-account and session operations to a remote service. Each public method passes its
 * own name as a string, then its arguments in order, to the base class's Invoke_, typed by the
 * result it expects, and returns what comes back. The service is named by the full name of
 * IUserQueryClient, which ServiceTypeClassName supplies. The static constructor registers the data
 * types the calls carry before the class is first used. The class declares no instance fields, so
 * all it holds is the server list and optional channel handed to the base.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Client proxy for the user accounts and contacts of a company: users, their sign-in sessions,
    /// passwords, avatars, languages, time zones and additional attributes.
    /// </summary>
    public class UserQueryClient : Zenlanix.Standard.RemoteClientBase, IUserQueryClient
    {
        /// <summary>
        /// Computed once from the interface type, so renaming or moving IUserQueryClient changes
        /// the service name every call addresses.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IUserQueryClient).FullName;

        /// <summary>
        /// Pairs each data class these calls send or receive with its array form, matching methods
        /// such as GetUsersByCustomerID and GetUserAdditionalAttributeByCustomer that return
        /// arrays.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(UserInfo), typeof(UserInfo[]),
            typeof(LoginSession), typeof(LoginSession[]),
            typeof(UserAdditionalAttribute), typeof(UserAdditionalAttribute[]),
            typeof(Zenlanix.Standard.StringKeyValue), typeof(Zenlanix.Standard.StringKeyValue[])
        };

        /// <summary>
        /// Runs before the first instance is built or any static member is used, so the types are
        /// registered before any call below can be made.
        /// </summary>
        static UserQueryClient()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so the types can be registered without constructing a client; it passes the same
        /// DataTypes array the static constructor uses.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public UserQueryClient(string[] servers)
            : base(servers) { }

        public UserQueryClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        /// <summary>
        /// Supplies the base class with the service name, which pairs with the method-name strings
        /// below to pick one remote operation.
        /// </summary>
        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Method names are passed as string literals, so each must match the remote operation
        /// exactly; renaming a C# method here does not rename the call it makes.
        /// </summary>
        public UserInfo AddNewUser(UserInfo user, string password, string addedby)
        {
            return Invoke_<UserInfo>("AddNewUser", user, password, addedby);
        }

        /// <summary>
        /// True when the session may enter the site of the given company (a user of another company,
        /// e.g. a dealer's user on a contractor site).
        /// </summary>
        public bool CanEnterSite(string sessionid, string companyid)
        {
            return Invoke_<bool>("CanEnterSite", sessionid, companyid);
        }

        public void ChangePassword(string useriid, string oldpassword, string newpassword, string sessionid)
        {
            // Both passwords and the session id are sent as given; nothing here compares them or
            // checks them before the call.
            Invoke_("ChangePassword", useriid, oldpassword, newpassword, sessionid);
        }

        /// <summary>
        /// Copies the rights of the user copyuseriid to a new user; returns the new user's IID.
        /// </summary>
        public string CopyUser(string companyid, string copyuseriid, string userid, string username, string password, string mobile, string fob, string copiedby)
        {
            // The eight arguments are positional and mostly strings, so swapping userid and
            // username would still compile yet send each value to the other parameter.
            return Invoke_<string>("CopyUser", companyid, copyuseriid, userid, username, password, mobile, fob, copiedby);
        }

        public void DeleteUser(string useriid, string deletedby, string notes)
        {
            Invoke_("DeleteUser", useriid, deletedby, notes);
        }

        public LoginSession GetLoginSession(string sessionid)
        {
            return Invoke_<LoginSession>("GetLoginSession", sessionid);
        }

        /// <summary>
        /// Opens a new session from an access token issued to another application.
        /// </summary>
        public LoginSession GetNewLoginSession(string accesstoken, string appname)
        {
            return Invoke_<LoginSession>("GetNewLoginSession", accesstoken, appname);
        }

        public UserAdditionalAttribute GetUserAdditionalAttribute(string useriid)
        {
            return Invoke_<UserAdditionalAttribute>("GetUserAdditionalAttribute", useriid);
        }

        public UserAdditionalAttribute[] GetUserAdditionalAttributeByCustomer(string companyid)
        {
            return Invoke_<UserAdditionalAttribute[]>("GetUserAdditionalAttributeByCustomer", companyid);
        }

        public byte[] GetUserAvatar(string useriid)
        {
            return Invoke_<byte[]>("GetUserAvatar", useriid);
        }

        public UserInfo GetUserByIID(string useriid)
        {
            return Invoke_<UserInfo>("GetUserByIID", useriid);
        }

        public UserInfo GetUserByUserID(string userid)
        {
            return Invoke_<UserInfo>("GetUserByUserID", userid);
        }

        /// <summary>
        /// Key is the user IID, Value the user's preferred language.
        /// </summary>
        public Zenlanix.Standard.StringKeyValue[] GetUserLanguages()
        {
            // Sends only the method name, with no company or user to narrow the result.
            return Invoke_<Zenlanix.Standard.StringKeyValue[]>("GetUserLanguages");
        }

        public string GetUserPreferredLanguageByIID(string useriid)
        {
            return Invoke_<string>("GetUserPreferredLanguageByIID", useriid);
        }

        public string GetUserTimeZoneByIID(string useriid)
        {
            return Invoke_<string>("GetUserTimeZoneByIID", useriid);
        }

        public UserInfo[] GetUsersByCustomerID(string companyid, string filter)
        {
            // filter is forwarded unchanged; this class applies no filtering of its own to the
            // returned users.
            return Invoke_<UserInfo[]>("GetUsersByCustomerID", companyid, filter);
        }

        public void LogoutWithSessionID(string sessionid)
        {
            Invoke_("LogoutWithSessionID", sessionid);
        }

        /// <summary>
        /// mustchange is passed through as given (the caller sends true).
        /// </summary>
        public void ResetPassword(string useriid, string password, bool mustchange, string resetby)
        {
            Invoke_("ResetPassword", useriid, password, mustchange, resetby);
        }

        public void SetUserAvatar(string useriid, byte[] avatar)
        {
            // The avatar bytes are sent as given, with no size or format check here.
            Invoke_("SetUserAvatar", useriid, avatar);
        }

        public void UpdateUser(UserInfo user, string updatedby)
        {
            Invoke_("UpdateUser", user, updatedby);
        }

        public void UpdateUserAdditionalAttribute(string useriid, UserAdditionalAttribute attribute)
        {
            Invoke_("UpdateUserAdditionalAttribute", useriid, attribute);
        }

        public void UpdateUserPreferredLanguage(string useriid, string language)
        {
            Invoke_("UpdateUserPreferredLanguage", useriid, language);
        }

        /// <summary>
        /// Takes the time zone as a string, the same form GetUserTimeZoneByIID returns and
        /// UserInfo.TimeZone holds, rather than a TimeZoneInfo.
        /// </summary>
        public void UpdateUserTimeZone(string useriid, string timezone)
        {
            Invoke_("UpdateUserTimeZone", useriid, timezone);
        }
    }
}
