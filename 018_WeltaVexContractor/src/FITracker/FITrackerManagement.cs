using Zenlanix.Fleet.Services.FITracker;
using System.Linq;

namespace WeltaVex.Contractor.FITracker
{
    /// <summary>
    /// Thin wrappers over the tracker service; each call opens a client bound to the caller's
    /// session.
    /// </summary>
    public class FITrackerManagement
    {
        /// <summary>
        /// get fi tracker device list on route map
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="searchtext"></param>
        /// <returns></returns>
        public static MobileDeviceInfo[] GetTrackerDevices(string sessionid, string searchtext)
        {
            TrackerClient client = FleetServiceClientHelper.CreateClient<TrackerClient>(sessionid);
            return client.GetMobileDevices(SystemParams.CompanyID);
        }

        /// <summary>
        /// get last chat messages from tracker device
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="deviceid"></param>
        /// <param name="lastmsgid"></param>
        /// <returns></returns>
        public static ChatMessageInfo[] GetMessages(string sessionid, string deviceid, long lastmsgid)
        {
            TrackerClient client = FleetServiceClientHelper.CreateClient<TrackerClient>(sessionid);
            return client.GetChatMessages(deviceid, SystemParams.CompanyID, lastmsgid);
        }
        /// <summary>
        /// post message to the tracker device
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="deviceid"></param>
        /// <param name="senderiid"></param>
        /// <param name="sendername"></param>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ChatMessageInfo PostMessage(string sessionid, string deviceid, string senderiid, string sendername, string msg, int type)
        {
            TrackerClient client = FleetServiceClientHelper.CreateClient<TrackerClient>(sessionid);
            return client.PostChatMessage(deviceid, senderiid, sendername, msg, type);
        }

        public static void ChangeAcceptableAccuracy(string sessionid, string deviceid, double accuracy, string note, string userid)
        {
            TrackerClient client = FleetServiceClientHelper.CreateClient<TrackerClient>(sessionid);
            client.ChangeAcceptableAccuracy(deviceid, accuracy, note, userid);
        }
    }
}
