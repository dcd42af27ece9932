/*
 * Client for the common credential service. It inherits the generic credential calls from
 * CredentialProviderBase and adds reads and updates for AEMP items and alert mailboxes. Each of
 * these calls forwards to Invoke_ with the customer id first and an operation name that matches
 * the method name.
 */
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.Common
{
    public class CommonCredentialProvider : CredentialProviderBase, ICommonCredentialProvider
    {
        /// <summary>
        /// Computed once per type, this full name of the interface, not of this class, is what
        /// ServiceTypeClassName returns.
        /// </summary>
        private static readonly string CLASSNAME = typeof(ICommonCredentialProvider).FullName;


        public CommonCredentialProvider(string appname, string[] serviceaddresses)
            :base(appname,serviceaddresses)       
        {
        }

        public CommonCredentialProvider(string appname, string[] servers, TransferChannelBase channel)
            : base(appname, servers, channel)
        {
        }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public AEMPInfo[] GetAEMPItems(string custid)
        {
            return Invoke_<AEMPInfo[]>("GetAEMPItems", custid);
        }

        public void UpdateAEMPItem(string custid,AEMPInfo aemp)
        {
            Invoke_("UpdateAEMPItem", custid,aemp);
        }

        public MailboxInfo[] GetAlertMailBoxes(string custid)
        {
            return Invoke_<MailboxInfo[]>("GetAlertMailBoxes", custid);
        }

        public void UpdateAlertMailBox(string custid,MailboxInfo box)
        {
             Invoke_("UpdateAlertMailBox", custid,box);
        }
    }
}
