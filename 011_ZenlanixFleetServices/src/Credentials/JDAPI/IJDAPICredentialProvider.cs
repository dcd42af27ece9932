/*
 * Declares the John Deere credential operations that JDAPICredentialProvider implements: building
 * sign-in addresses, listing and deleting tokens and notification subscriptions, and reading
 * organizations.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Credentials.JDAPI
{
    /// <summary>
    /// The remote service that JDAPICredentialProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IJDAPICredentialProvider
    {
        string CreateJDLinkAuthUrl(string companyid, string redirecturl);
        /// <summary>
        /// Unlike the other two Create methods, this one also takes a credential string.
        /// </summary>
        string CreateJDSubPubAuthUrl(string companyid, string redirecturl, string credential);
        string CreateMyJDAPIAuthUrl(string companyid, string redirecturl);
        void DeleteNotificationSubscription(string companyid, string subscriptionid);
        /// <summary>
        /// Takes the acting user's iid and notes along with the token id.
        /// </summary>
        void DeleteToken(string companyid, string tokenid, string useriid, string notes);
        Zenlanix.Service.Credential.JDAPI.AuthTokenItem[] GetJDLinkTokenItems(string companyid);
        string GetJDOrganizationUrl(string companyid, string organizationid);
        Zenlanix.Service.Credential.JDAPI.AuthTokenItem[] GetMyJDAPITokenItems(string companyid);
        Zenlanix.Service.Credential.JDAPI.SubscriptionItem[] GetNotificationSubscriptions(string companyid);
        JDOrganizationInfo[] GetOrganizations(string companyid, string tokenid);
    }
}
