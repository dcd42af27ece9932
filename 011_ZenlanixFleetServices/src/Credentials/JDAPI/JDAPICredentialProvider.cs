/*
 * Forwards John Deere credential calls to a remote service through the inherited Invoke_. Each
 * method sends its own name as a literal, with its arguments, and returns the typed result if
 * there is one. The Create methods return a sign-in address built by the service for the given
 * redirect. The static constructor registers DataTypes before first use, and ServiceTypeClassName
 * gives the interface's full name.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Credentials.JDAPI
{
    /// <summary>
    /// Client proxy for a company's John Deere API sign-ins (JDLink, MyJohnDeere, notification
    /// subscriptions) and organizations. Token and subscription records are those of part 013
    /// (Zenlanix.Service.Credential.JDAPI).
    /// </summary>
    public class JDAPICredentialProvider : Zenlanix.Standard.RemoteClientBase, IJDAPICredentialProvider
    {
        /// <summary>
        /// Full name of the interface, namespace included, so moving the interface changes this
        /// value.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IJDAPICredentialProvider).FullName;

        /// <summary>
        /// Token and subscription records come from another namespace but are listed here, each
        /// with its array, alongside the local organization type.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(JDOrganizationInfo), typeof(JDOrganizationInfo[]),
            typeof(Zenlanix.Service.Credential.JDAPI.AuthTokenItem), typeof(Zenlanix.Service.Credential.JDAPI.AuthTokenItem[]),
            typeof(Zenlanix.Service.Credential.JDAPI.SubscriptionItem), typeof(Zenlanix.Service.Credential.JDAPI.SubscriptionItem[])
        };

        /// <summary>
        /// Runs once before the first instance is created or a static member is used, so
        /// registration precedes any call.
        /// </summary>
        static JDAPICredentialProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// Passes the servers to the base class; the other constructor also takes a transfer
        /// channel.
        /// </summary>
        public JDAPICredentialProvider(string[] servers)
            : base(servers) { }

        public JDAPICredentialProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// The address to send the user to for the JDLink sign-in, which returns to redirecturl.
        /// </summary>
        public string CreateJDLinkAuthUrl(string companyid, string redirecturl)
        {
            return Invoke_<string>("CreateJDLinkAuthUrl", companyid, redirecturl);
        }

        /// <summary>
        /// As CreateJDLinkAuthUrl, for the notification subscription of the given credential.
        /// </summary>
        public string CreateJDSubPubAuthUrl(string companyid, string redirecturl, string credential)
        {
            return Invoke_<string>("CreateJDSubPubAuthUrl", companyid, redirecturl, credential);
        }

        /// <summary>
        /// Same pattern as CreateJDLinkAuthUrl, for the MyJohnDeere API sign-in; only the operation
        /// name differs.
        /// </summary>
        public string CreateMyJDAPIAuthUrl(string companyid, string redirecturl)
        {
            return Invoke_<string>("CreateMyJDAPIAuthUrl", companyid, redirecturl);
        }

        public void DeleteNotificationSubscription(string companyid, string subscriptionid)
        {
            Invoke_("DeleteNotificationSubscription", companyid, subscriptionid);
        }

        /// <summary>
        /// Forwards the acting user's iid and notes with the token id; this proxy keeps no record
        /// of them.
        /// </summary>
        public void DeleteToken(string companyid, string tokenid, string useriid, string notes)
        {
            Invoke_("DeleteToken", companyid, tokenid, useriid, notes);
        }

        /// <summary>
        /// JDLink and MyJohnDeere tokens come from separate calls, though both return the same item
        /// type.
        /// </summary>
        public Zenlanix.Service.Credential.JDAPI.AuthTokenItem[] GetJDLinkTokenItems(string companyid)
        {
            return Invoke_<Zenlanix.Service.Credential.JDAPI.AuthTokenItem[]>("GetJDLinkTokenItems", companyid);
        }

        /// <summary>
        /// Returns the address as the service gives it; organizationid is passed through unchanged.
        /// </summary>
        public string GetJDOrganizationUrl(string companyid, string organizationid)
        {
            return Invoke_<string>("GetJDOrganizationUrl", companyid, organizationid);
        }

        public Zenlanix.Service.Credential.JDAPI.AuthTokenItem[] GetMyJDAPITokenItems(string companyid)
        {
            return Invoke_<Zenlanix.Service.Credential.JDAPI.AuthTokenItem[]>("GetMyJDAPITokenItems", companyid);
        }

        public Zenlanix.Service.Credential.JDAPI.SubscriptionItem[] GetNotificationSubscriptions(string companyid)
        {
            return Invoke_<Zenlanix.Service.Credential.JDAPI.SubscriptionItem[]>("GetNotificationSubscriptions", companyid);
        }

        /// <summary>
        /// The organizations that the token (id) gives access to.
        /// </summary>
        public JDOrganizationInfo[] GetOrganizations(string companyid, string tokenid)
        {
            return Invoke_<JDOrganizationInfo[]>("GetOrganizations", companyid, tokenid);
        }
    }
}
