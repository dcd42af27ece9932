/*
 * Forwards requests to a remote service to e-mail or text asset locations, routes and dispatch
 * requests. Each method makes one Invoke_ call, with the operation name as a literal string, and
 * none returns a value. The static constructor registers DataTypes before first use, and
 * ServiceTypeClassName gives the interface's full name.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Attachment
{
    /// <summary>
    /// Client proxy that e-mails or texts locations, routes and dispatch requests to people.
    /// </summary>
    public class AttachmentClient : Zenlanix.Standard.RemoteClientBase, IAttachmentClient
    {
        private static readonly string CLASSNAME = typeof(IAttachmentClient).FullName;

        /// <summary>
        /// Empty: every method passes only strings, string arrays and a long, so no item type is
        /// listed.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {

        };

        static AttachmentClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public AttachmentClient(string[] servers)
            : base(servers) { }

        public AttachmentClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// The literal, spelled exactly as the method, is what reaches Invoke_; renaming the C#
        /// method does not change it.
        /// </summary>
        public void SendAssetLoationEmail(string companyid, long objectid, string subject, string body, string[] emailaddresses, string senderiid)
        {
            Invoke_("SendAssetLoationEmail", companyid, objectid, subject, body, emailaddresses, senderiid);
        }

        public void SendAssetLoationText(string companyid, long objectid, string subject, string body, string[] phonenumbers, string senderiid)
        {
            Invoke_("SendAssetLoationText", companyid, objectid, subject, body, phonenumbers, senderiid);
        }

        /// <summary>
        /// Unlike the asset location calls, this one takes no object id.
        /// </summary>
        public void SendDispathRequestsEmail(string companyid, string subject, string body, string[] emailaddresses, string senderiid)
        {
            Invoke_("SendDispathRequestsEmail", companyid, subject, body, emailaddresses, senderiid);
        }

        public void SendRoutesEmail(string companyid, string subject, string body, string[] emailaddresses, string senderiid)
        {
            Invoke_("SendRoutesEmail", companyid, subject, body, emailaddresses, senderiid);
        }
    }
}
