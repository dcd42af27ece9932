/*
 * Base client for the credential services. It passes every DTO type the credential calls exchange
 * to RegisterKnownTypes and stores the caller's application name. It forwards the generic list,
 * fetch, update and delete operations to Invoke_ by name. Subclasses such as
 * CommonCredentialProvider and JDAPIProvider add their own operations and supply
 * ServiceTypeClassName.
 */
using System;
using System.Threading.Tasks;

using Zenlanix.Standard;
using Zenlanix.Service.Credential.JDAPI;
using Zenlanix.Service.Credential.Common;

namespace Zenlanix.Service.Credential
{
    public abstract class CredentialProviderBase : RemoteClientBase,ICredentialProviderBase
    {
        /// <summary>
        /// Each DTO is listed both as a single type and as an array, matching calls such as
        /// GetCredentialItems that return arrays.
        /// </summary>
        public static readonly Type[] DataObjects =
        {
            typeof(CredentialItem),          typeof(CredentialItem[]),
            typeof(CredentialData),          typeof(CredentialData[]),

            typeof(AuthTokenItem),           typeof(AuthTokenItem[]),            
            typeof(AuthTokenData),           typeof(AuthTokenData[]),

            typeof(MailboxInfo),             typeof(MailboxInfo[]),
            typeof(AEMPInfo),                typeof(AEMPInfo[]),

            typeof(SubscriptionItem),        typeof(SubscriptionItem[])
        };
        /// <summary>
        /// The static constructor runs once before the type is first used. The types are therefore
        /// registered before any instance, including a subclass instance, can call Invoke_.
        /// </summary>
        static CredentialProviderBase()
        {
            RegisterKnownTypes(DataObjects);
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataObjects);
        }

        public CredentialProviderBase(string appname,string[] serviceaddresses)
            :this(appname,serviceaddresses,null)       
        {
        }
        public CredentialProviderBase(string appname, string[] servers,TransferChannelBase channel)
            : base(servers, channel)
        {
            // appname is stored in the inherited AppName after the base constructor has run.
            AppName = appname;
        }

        public void DeleteCredential(string custid,string id, string deletedby, string deletenotes)
        {
            Invoke_("DeleteCredential", custid,id, deletedby, deletenotes);
        }

        public CredentialData GetCredentialData(string custid, string credentialtype, string id)
        {
            return Invoke_<CredentialData>("GetCredentialData", custid,credentialtype, id);
        }

        public CredentialItem[] GetCredentialItems(string custid, string credentialtype)
        {
            return Invoke_<CredentialItem[]>("GetCredentialItems", custid,credentialtype);
        }

        public async Task<CredentialItem[]> GetCredentialItemsAsync(string custid, string credentialtype)
        {
            // Uses the same GetCredentialItems operation name as the synchronous call; only the
            // invocation path differs.
            return await InvokeAsync_<CredentialItem[]>("GetCredentialItems", custid,credentialtype);
        }

        public void UpdateCredential(string custid, string id, string credentialtype, byte[] data)
        {
            Invoke_("UpdateCredential", custid,id, credentialtype, data);
        }

    }
}
