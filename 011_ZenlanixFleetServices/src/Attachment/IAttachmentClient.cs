using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Attachment
{
    /// <summary>
    /// The remote service that AttachmentClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IAttachmentClient
    {
        void SendAssetLoationEmail(string companyid, long objectid, string subject, string body, string[] emailaddresses, string senderiid);
        void SendAssetLoationText(string companyid, long objectid, string subject, string body, string[] phonenumbers, string senderiid);
        void SendDispathRequestsEmail(string companyid, string subject, string body, string[] emailaddresses, string senderiid);
        void SendRoutesEmail(string companyid, string subject, string body, string[] emailaddresses, string senderiid);
    }
}
