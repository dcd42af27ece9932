/*
 * Declares the generic customer-scoped credential operations, which CredentialProviderBase
 * implements for every client derived from it.
 */
namespace Zenlanix.Service.Credential
{
    public interface ICredentialProviderBase
    {
        CredentialItem[] GetCredentialItems(string custid, string credentialtype);
        CredentialData GetCredentialData(string custid, string credentialtype, string id);
        void DeleteCredential(string custid, string id, string deletedby, string deletenotes);
        void UpdateCredential(string custid, string id, string credentialtype, byte[] data);
    }
}
