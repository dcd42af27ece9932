/*
 * Client for the JDAPI credential service. The core calls (CreateAuthUrl, GetTokenData,
 * GetTokenItems, the subscription calls and GetCustormsByOauth2) forward to Invoke_ under their
 * own names. The remaining helpers fix an API type from AuthTokenItem's constants and delegate to
 * those core calls. Generic credential operations, including the delete that DeleteToken uses,
 * come from CredentialProviderBase.
 */
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.JDAPI
{
    public class JDAPIProvider : CredentialProviderBase,IJDAPIProvider
    {
        /// <summary>
        /// ServiceTypeClassName returns the full name of IJDAPIProvider, not the name of this
        /// class.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IJDAPIProvider).FullName;
        public JDAPIProvider(string appname,string[] serviceaddresses)
            :base(appname,serviceaddresses)       
        {
        }
        public JDAPIProvider(string appname, string[] servers, TransferChannelBase channel)
            : base(appname, servers, channel)
        {
        }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public StringKeyValue CreateAuthUrl(string custid, string jdappclientid, string apitype, string redirecturl, string tag)
        {
            return this.Invoke_<StringKeyValue>("CreateAuthUrl", custid,jdappclientid,apitype,redirecturl,tag);
        }

        /// <summary>
        /// Each Create...AuthUrl helper fixes apitype and passes an empty tag, except the
        /// notification helper, which sends displayname as the tag.
        /// </summary>
        public StringKeyValue CreateMyJDAPIAuthUrl(string custid, string jdappclientid, string redirecturl)
        {
            return CreateAuthUrl(custid, jdappclientid, AuthTokenItem.APITYPE_MYJDAPI, redirecturl, string.Empty);
        }

        public StringKeyValue CreateJDLinkAuthUrl(string custid, string jdappclientid, string redirecturl)
        {
            return CreateAuthUrl(custid, jdappclientid, AuthTokenItem.APITYPE_JDLINK, redirecturl, string.Empty);
        }

        public StringKeyValue CreateNotificationSubscriptionAuthUrl(string custid, string jdappclientid, string redirecturl, string displayname)
        {
            return CreateAuthUrl(custid, jdappclientid, AuthTokenItem.APITYPE_PUBSUB,redirecturl, displayname);
        }

        public StringKeyValue CreateWarrantyAuthUrl(string custid, string jdappclientid, string redirecturl)
        {
            return CreateAuthUrl(custid, jdappclientid, AuthTokenItem.APITYPE_WARRANTY, redirecturl, string.Empty);
        }

        /// <summary>
        /// There is no separate token delete operation: the token id is passed as the credential id
        /// to the generic DeleteCredential.
        /// </summary>
        public void DeleteToken(string custid, string tokenid, string deletedby, string deletenotes)
        {
            DeleteCredential(custid, tokenid, deletedby, deletenotes);
        }

        public AuthTokenData GetTokenData(string custid, string tokenid)
        {
            return this.Invoke_<AuthTokenData>("GetTokenData", custid,tokenid);
        }

        public AuthTokenItem[] GetTokenItems(string custid, string apitype)
        {
            return this.Invoke_<AuthTokenItem[]>("GetTokenItems", custid,apitype);
        }


        /// <summary>
        /// Each Get...TokenItems helper is GetTokenItems with one fixed API type; for example,
        /// GetJDLinkTokenItems(c) sends apitype "JDLINK".
        /// </summary>
        public AuthTokenItem[] GetMyJDAPITokenItems(string custid)
        {
            return GetTokenItems(custid, AuthTokenItem.APITYPE_MYJDAPI);
        }

        public AuthTokenItem[] GetJDLinkTokenItems(string custid)
        {
            return GetTokenItems(custid, AuthTokenItem.APITYPE_JDLINK);
        }

        public AuthTokenItem[] GetWarrantyTokenItems(string custid)
        {
            return GetTokenItems(custid, AuthTokenItem.APITYPE_WARRANTY);
        }

        public AuthTokenItem[] GetNotificationTokenItems(string custid)
        {
            return GetTokenItems(custid, AuthTokenItem.APITYPE_PUBSUB);
        }

        /// <summary>
        /// Subscriptions are listed per customer only, with no API type filter sent.
        /// </summary>
        public SubscriptionItem[] GetNotificationSubscriptions(string custid)
        {
            return Invoke_<SubscriptionItem[]>("GetNotificationSubscriptions", custid);
        }

        public void DeleteNotificationSubscription(string custid, string subid)
        {
            Invoke_("DeleteNotificationSubscription", custid,subid);
        }


        /// <summary>
        /// Sends the operation with no arguments, so the result is not scoped to a customer.
        /// </summary>
        public string[] GetCustormsByOauth2()
        {
            return Invoke_<string[]>("GetCustormsByOauth2");
        }       
    }
}
