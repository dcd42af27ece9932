using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.FITracker
{
    /// <summary>
    /// The remote service that TrackerClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface ITrackerClient
    {
        void ChangeAcceptableAccuracy(string deviceid, double accuracy, string notes, string useriid);
        ChatMessageInfo[] GetChatMessages(string deviceid, string companyid, long lastmsgid);
        MobileDeviceInfo[] GetMobileDevices(string companyid);
        ChatMessageInfo PostChatMessage(string deviceid, string senderiid, string sendername, string message, int messagetype);
    }
}
