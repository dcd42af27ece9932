/*
 * CredentialVerifyResult sends these integer values over the wire, so keep them fixed.
 */
namespace Zenlanix.Service.Credential.User
{
    public enum VerifyResults:int 
    {
        NotExists = 0,
        Invalid = 1,
        Locked = 2,
        Expired =3,
        OK = 4
    }
}
