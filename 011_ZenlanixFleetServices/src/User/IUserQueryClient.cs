/*
 * Declares user account and session operations: adding, copying, updating and deleting users,
 * along with passwords, avatars, languages, time zones, extra attributes and sign-in sessions.
 * Many calls address a user only by useriid, and a company id appears only where users or their
 * attributes are listed or copied, or where site entry is checked. The changing calls take the
 * acting user (addedby, updatedby, deletedby, resetby, copiedby) as a separate string.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// The remote service that UserQueryClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IUserQueryClient
    {
        UserInfo AddNewUser(UserInfo user, string password, string addedby);
        bool CanEnterSite(string sessionid, string companyid);
        void ChangePassword(string useriid, string oldpassword, string newpassword, string sessionid);
        /// <summary>
        /// The source is named by copyuseriid and the new account's login, name, password, mobile
        /// and fob are given directly; it returns a string, whereas AddNewUser returns a UserInfo.
        /// </summary>
        string CopyUser(string companyid, string copyuseriid, string userid, string username, string password, string mobile, string fob, string copiedby);
        void DeleteUser(string useriid, string deletedby, string notes);
        LoginSession GetLoginSession(string sessionid);
        /// <summary>
        /// Starts a session from an access token and an app name, whereas GetLoginSession looks up
        /// an existing session id.
        /// </summary>
        LoginSession GetNewLoginSession(string accesstoken, string appname);
        UserAdditionalAttribute GetUserAdditionalAttribute(string useriid);
        UserAdditionalAttribute[] GetUserAdditionalAttributeByCustomer(string companyid);
        byte[] GetUserAvatar(string useriid);
        UserInfo GetUserByIID(string useriid);
        UserInfo GetUserByUserID(string userid);
        Zenlanix.Standard.StringKeyValue[] GetUserLanguages();
        string GetUserPreferredLanguageByIID(string useriid);
        string GetUserTimeZoneByIID(string useriid);
        UserInfo[] GetUsersByCustomerID(string companyid, string filter);
        void LogoutWithSessionID(string sessionid);
        void ResetPassword(string useriid, string password, bool mustchange, string resetby);
        void SetUserAvatar(string useriid, byte[] avatar);
        void UpdateUser(UserInfo user, string updatedby);
        void UpdateUserAdditionalAttribute(string useriid, UserAdditionalAttribute attribute);
        void UpdateUserPreferredLanguage(string useriid, string language);
        void UpdateUserTimeZone(string useriid, string timezone);
    }
}
