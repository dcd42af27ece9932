using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Credentials
{
    /// <summary>
    /// The remote service that CredentialProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface ICredentialProvider
    {
        void DeleteAEMPCredential(string companyid, string id);
        void DeleteApiCredential(string companyid, int id, string useriid);
        Zenlanix.Service.Credential.Common.AEMPInfo[] GetAEMPCredentials(string companyid);
        APICredentialDef[] GetAPICredentialDefs(string companyid);
        APIDictionaryItem[] GetAPIDictionaries(string companyid);
        void UpdateAEMPCredential(string companyid, Zenlanix.Service.Credential.Common.AEMPInfo credential);
        void UpdateApiCredentialDefs(string companyid, APICredentialDef credential, string useriid);
    }
}
