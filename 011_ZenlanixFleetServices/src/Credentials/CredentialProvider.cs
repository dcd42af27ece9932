using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Credentials
{
    /// <summary>
    /// Client proxy for the credentials a company keeps for outside data feeds: AEMP logins and API
    /// credentials. The AEMP record is Zenlanix.Service.Credential.Common.AEMPInfo (part 013).
    /// </summary>
    public class CredentialProvider : Zenlanix.Standard.RemoteClientBase, ICredentialProvider
    {
        private static readonly string CLASSNAME = typeof(ICredentialProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(APICredentialDef), typeof(APICredentialDef[]),
            typeof(APIDictionaryItem), typeof(APIDictionaryItem[]),
            typeof(Zenlanix.Service.Credential.Common.AEMPInfo), typeof(Zenlanix.Service.Credential.Common.AEMPInfo[])
        };

        static CredentialProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public CredentialProvider(string[] servers)
            : base(servers) { }

        public CredentialProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public void DeleteAEMPCredential(string companyid, string id)
        {
            Invoke_("DeleteAEMPCredential", companyid, id);
        }

        public void DeleteApiCredential(string companyid, int id, string useriid)
        {
            Invoke_("DeleteApiCredential", companyid, id, useriid);
        }

        public Zenlanix.Service.Credential.Common.AEMPInfo[] GetAEMPCredentials(string companyid)
        {
            return Invoke_<Zenlanix.Service.Credential.Common.AEMPInfo[]>("GetAEMPCredentials", companyid);
        }

        public APICredentialDef[] GetAPICredentialDefs(string companyid)
        {
            return Invoke_<APICredentialDef[]>("GetAPICredentialDefs", companyid);
        }

        /// <summary>
        /// The API dictionary entries (Key, Value); IsEnabled tells which are in use.
        /// </summary>
        public APIDictionaryItem[] GetAPIDictionaries(string companyid)
        {
            return Invoke_<APIDictionaryItem[]>("GetAPIDictionaries", companyid);
        }

        /// <summary>
        /// Adds or updates the AEMP credential (the caller gives a new one a new Guid as ID).
        /// </summary>
        public void UpdateAEMPCredential(string companyid, Zenlanix.Service.Credential.Common.AEMPInfo credential)
        {
            Invoke_("UpdateAEMPCredential", companyid, credential);
        }

        public void UpdateApiCredentialDefs(string companyid, APICredentialDef credential, string useriid)
        {
            Invoke_("UpdateApiCredentialDefs", companyid, credential, useriid);
        }
    }
}
