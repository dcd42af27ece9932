/*
 * Declares password verification, reset and change for a user id, each answered remotely by
 * UserCredentialProvider.
 */
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.User
{
    public interface IUserCredentialProvider 
    {             
        CredentialVerifyResult Verify(string uid, string pwd);
        void Reset(string uid, string pwd,int expireminutes, string notes);
        CredentialVerifyResult Change(string uid,string oldpwd,string newpwd,int expireminites, string notes);
    }
}
