/*
 * Client for the user password service. It derives from RemoteClientBase directly rather than from
 * CredentialProviderBase, so it registers its own DTO types and takes no application name. Each
 * method forwards its arguments in order to Invoke_ under its own name.
 */
using System;

using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.User
{
    public class UserCredentialProvider : RemoteClientBase,IUserCredentialProvider
    {
        private static readonly string CLASSNAME = typeof(IUserCredentialProvider).FullName;

        public static readonly Type[] DataObjects =
        {
            typeof(CredentialVerifyResult),typeof(CredentialVerifyResult[])
        };
        /// <summary>
        /// Runs once before the type is first used, so CredentialVerifyResult is registered before
        /// Verify or Change can return one.
        /// </summary>
        static UserCredentialProvider()
        {
            RegisterKnownTypes(DataObjects);
        }

        /// <summary>
        /// Passes on a null channel, as CredentialProviderBase also does.
        /// </summary>
        public UserCredentialProvider(string[] servers) : this(servers, null) { }

        public UserCredentialProvider(string[] servers, TransferChannelBase channel)
            : base(servers,channel)
        {
        }

        protected override string ServiceTypeClassName
        {
            get {return CLASSNAME;}
        }

        public CredentialVerifyResult Verify(string uid, string pwd)
        {
            return Invoke_<CredentialVerifyResult>("Verify", uid,pwd);
        }

        public void Reset(string uid, string pwd, int expireminutes, string notes)
        {
            Invoke_("Reset", uid,pwd,expireminutes,notes);
        }

        public CredentialVerifyResult Change(string uid, string oldpwd, string newpwd, int expireminites, string notes)
        {
            return Invoke_<CredentialVerifyResult>("Change", uid,oldpwd,newpwd,expireminites,notes);
        }
    }
}
