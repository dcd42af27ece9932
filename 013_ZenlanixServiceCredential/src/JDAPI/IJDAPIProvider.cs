/*
 * Declares the token, authorization-link and notification-subscription operations of the JDAPI
 * credential service, which JDAPIProvider implements as remote calls.
 */
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.JDAPI
{
    public interface IJDAPIProvider
    {
        //get uri for JDAPI authorize
        StringKeyValue CreateAuthUrl(string custid, string jdappclientid, string apitype, string redirecturl, string tag);

        //get token info
        AuthTokenData GetTokenData(string custid, string tokenid);
        /// <summary>
        /// Lists the token summaries of one API type for a customer.
        /// </summary>
        AuthTokenItem[] GetTokenItems(string custid, string apitype);

        //subscriptions
        SubscriptionItem[] GetNotificationSubscriptions(string custid);
        void DeleteNotificationSubscription(string custid, string subid);

        //others
        string[] GetCustormsByOauth2();
    }

}
