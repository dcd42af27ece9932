/*
 * Declares the customer-scoped AEMP and alert-mailbox operations that CommonCredentialProvider
 * implements as remote calls.
 */
using Zenlanix.Standard;

namespace Zenlanix.Service.Credential.Common
{
    public interface ICommonCredentialProvider
    {
        MailboxInfo[] GetAlertMailBoxes(string custid);
        void UpdateAlertMailBox(string custid, MailboxInfo box);

        AEMPInfo[] GetAEMPItems(string custid);
        void UpdateAEMPItem(string custid, AEMPInfo aemp);   
    }
}
