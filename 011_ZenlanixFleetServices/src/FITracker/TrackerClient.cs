/*
 * Forwards the tracker calls to the remote service by passing each method's name and arguments, in
 * declared order, to Invoke_ and returning its typed result. The static constructor registers
 * MobileDeviceInfo and ChatMessageInfo, with their arrays, before first use, and
 * ServiceTypeClassName names ITrackerClient.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.FITracker
{
    /// <summary>
    /// Client proxy for the FI Tracker mobile devices and the chat messages sent to and from them.
    /// </summary>
    public class TrackerClient : Zenlanix.Standard.RemoteClientBase, ITrackerClient
    {
        private static readonly string CLASSNAME = typeof(ITrackerClient).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(MobileDeviceInfo), typeof(MobileDeviceInfo[]),
            typeof(ChatMessageInfo), typeof(ChatMessageInfo[])
        };

        static TrackerClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public TrackerClient(string[] servers)
            : base(servers) { }

        public TrackerClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public void ChangeAcceptableAccuracy(string deviceid, double accuracy, string notes, string useriid)
        {
            // accuracy is a double, matching MobileDeviceInfo.AcceptableAccuracy, and notes and
            // the user id are sent with it.
            Invoke_("ChangeAcceptableAccuracy", deviceid, accuracy, notes, useriid);
        }

        /// <summary>
        /// The messages of the device with ids greater than lastmsgid.
        /// </summary>
        public ChatMessageInfo[] GetChatMessages(string deviceid, string companyid, long lastmsgid)
        {
            // deviceid comes before companyid, and both are strings, so swapping them still
            // compiles but sends each value in the other's slot.
            return Invoke_<ChatMessageInfo[]>("GetChatMessages", deviceid, companyid, lastmsgid);
        }

        public MobileDeviceInfo[] GetMobileDevices(string companyid)
        {
            return Invoke_<MobileDeviceInfo[]>("GetMobileDevices", companyid);
        }

        public ChatMessageInfo PostChatMessage(string deviceid, string senderiid, string sendername, string message, int messagetype)
        {
            // Returns the posted message as a ChatMessageInfo; no company id is sent.
            return Invoke_<ChatMessageInfo>("PostChatMessage", deviceid, senderiid, sendername, message, messagetype);
        }
    }
}
