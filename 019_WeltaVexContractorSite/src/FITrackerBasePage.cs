/*
 * Serves tracker page calls: ProcessRequest reads the MethodName request parameter, runs the
 * matching handler, writes the returned object as JSON and ends the response. Handlers first look
 * up the current login session and read their arguments from the ClientData form field, which is
 * usually a JSON string array. Device, message and accuracy calls go to FITrackerManagement with
 * the session ID, and job sites come from a JobSiteProvider client. Results are copied into the
 * nested view classes before serialization. Without a session, handlers return an empty array,
 * null or "Failed".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.JobSite;
using WeltaVex.Contractor.MapView;
using System.Web.UI;
using System.Drawing;

namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// Base page of trackers
    /// </summary>
    public class FITrackerBasePage : ContractorBasePage
    {
        #region Server Methods

        /// <summary>
        /// With an unknown or missing MethodName, result stays null and the body is the JSON text
        /// null. A handler exception is logged and rethrown before anything is written. GetJobsites
        /// catches its own exceptions, so its errors never reach this log.
        /// </summary>
        protected void ProcessRequest()
        {
            object result = null;
            try
            {
                string method = this.Request.Params["MethodName"];
                switch (method)
                {
                    case "GetTrackers":
                        {
                            result = GetTrackers();
                        }
                        break;
                    case "GetMessages":
                        {
                            result = GetMessages();
                        }
                        break;
                    case "PostMessage":
                        {
                            result = PostMessage();
                        }
                        break;
                    case "GetJobsites":
                        {
                            result = GetJobsites();
                        }
                        break;
                    case "ChangeAcceptableAccuracy":
                        {
                            result = ChangeAcceptableAccuracy();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                SystemParams.WriteLog("error", "FITrackerBasePage", e.Message, e.ToString());
                throw e;
            }

            //Encode the result using JSON.NET when we send it back.
            var resultText = JsonConvert.SerializeObject(result);
            // Response.End stops the rest of the page lifecycle, so nothing else is appended after
            // the JSON.
            this.Response.Write(resultText);
            this.Response.End();
        }

        /// <summary>
        /// Each device record from FITrackerManagement is copied into a TrackerDeviceItem with
        /// Helper.CloneProperty, so only matching properties reach the client. Without a session
        /// the client gets an empty JSON array.
        /// </summary>
        object GetTrackers()
        {
            var session = this.GetCurrentLoginSession();
            TrackerDeviceItem[] result = null;
            if (session != null)
            {
                string clientDataText = this.Request.Form["ClientData"];
                clientDataText = HttpUtility.HtmlDecode(clientDataText);

                List<TrackerDeviceItem> trackers = new List<TrackerDeviceItem>();

                var trackerData = WeltaVex.Contractor.FITracker.FITrackerManagement.GetTrackerDevices(session.SessionID, "");
                foreach (var td in trackerData)
                {
                    TrackerDeviceItem item = new TrackerDeviceItem();
                    Helper.CloneProperty(item, td);
                    trackers.Add(item);
                }

                // Sorting by DeviceName uses the default culture-aware string comparison, and null
                // names sort first.
                result = trackers.OrderBy(d=>d.DeviceName).ToArray();
            }
            else
            {
                result = new TrackerDeviceItem[] { };
            }

            return result;
        }

        /// <summary>
        /// ClientData is read as [deviceID, lastID] and is not HTML-decoded here. Without a session
        /// this returns null, so the client receives null rather than an empty array.
        /// </summary>
        object GetMessages()
        {
            TrackerChatMessage[] result = null;

            var session = this.GetCurrentLoginSession();
            if (session != null)
            {
                string clientDataText = this.Request.Form["ClientData"];
                var info = JsonConvert.DeserializeObject<string[]>(clientDataText);
                string deviceID = info[0];
                long lastID = -1;
                // long.TryParse sets 0 on failure, so -1 is restored explicitly. For example "42"
                // gives 42, while "" or "abc" gives -1.
                if (long.TryParse(info[1], out lastID) == false) { lastID = -1; }

                List<FITrackerBasePage.TrackerChatMessage> messages = new List<TrackerChatMessage>();
                var msgs = WeltaVex.Contractor.FITracker.FITrackerManagement.GetMessages(session.SessionID, deviceID, lastID);
                foreach (var msg in msgs)
                {
                    TrackerChatMessage m = new TrackerChatMessage();
                    Helper.CloneProperty(m, msg);
                    // DateTime.MinValue marks a missing time and is not converted, so TimeText
                    // later renders it as an empty string.
                    if (m.Time != DateTime.MinValue)
                        m.Time = SystemParams.ConvertToUserTimeFromUtc(session.User, m.Time);
                    // IsSelf compares UIDs case-insensitively, so "ABC" and "abc" count as the
                    // same sender.
                    m.IsSelf = session.User.UID.Equals(m.SenderID, StringComparison.OrdinalIgnoreCase);
                    messages.Add(m);
                }

                result = messages.ToArray();
            }
            return result;
        }


        /// <summary>
        /// ClientData is a three-string array. The first two strings are passed through with the
        /// user's UID and name, and the third is the message type. The stored message comes back
        /// with IsSelf set, and "Failed" is returned when there is no session.
        /// </summary>
        object PostMessage()
        {
            var session = this.GetCurrentLoginSession();
            if (session != null)
            {
                string clientDataText = this.Request.Form["ClientData"];
                clientDataText = HttpUtility.HtmlDecode(clientDataText);
                var info = JsonConvert.DeserializeObject<string[]>(clientDataText);
                int messageType = 0;
                // If the third string is not an integer, TryParse leaves messageType at 0. For
                // example "x" becomes 0.
                int.TryParse(info[2], out messageType);

                var msg=WeltaVex.Contractor.FITracker.FITrackerManagement.PostMessage(session.SessionID, info[0], session.User.UID,
                        session.User.Name, info[1], messageType);

                FITrackerBasePage.TrackerChatMessage result = new TrackerChatMessage();
                Helper.CloneProperty(result, msg);
                result.IsSelf = session.User.UID.Equals(result.SenderID, StringComparison.OrdinalIgnoreCase);
                return result;
            }
            else
            {
                return "Failed";
            }
        }

        /// <summary>
        /// ClientData is a three-string array. The second string is parsed as the accuracy value,
        /// and the first and third are passed through with the user's UID.
        /// </summary>
        object ChangeAcceptableAccuracy()
        {
            var session = this.GetCurrentLoginSession();
            if (session != null)
            {
                string clientDataText = this.Request.Form["ClientData"];
                clientDataText = HttpUtility.HtmlDecode(clientDataText);
                var info = JsonConvert.DeserializeObject<string[]>(clientDataText);

                double acceptableaccuracy = 0;
                // A value that does not parse becomes 0. For example "abc" sends 0 and "12.5"
                // sends 12.5.
                double.TryParse(info[1], out acceptableaccuracy);

                WeltaVex.Contractor.FITracker.FITrackerManagement.ChangeAcceptableAccuracy(session.SessionID, info[0],  acceptableaccuracy,
                    info[2], session.User.UID);

                // Success serializes as an empty JSON string, which lets the client tell it apart
                // from "Failed".
                return "";
            }
            else
            {
                return "Failed";
            }
        }

        /// <summary>
        /// Job sites are fetched for SystemParams.CompanyID rather than from the session, and the
        /// session only decides whether any are returned. Any exception is caught and its message
        /// returned as a plain string, so the client must handle either an array or a string.
        /// </summary>
        object GetJobsites()
        {
            try
            {
                JobSiteViewItem[] result = null;
                var currentSession = this.GetCurrentLoginSession();
                if (currentSession != null)
                {
                    var jobsites = this.CreateClient<JobSiteProvider>(null).GetJobSiteItems(SystemParams.CompanyID, "", false);
                    List<JobSiteViewItem> jobsiteItems = new List<JobSiteViewItem>();
                    foreach (var jobsite in jobsites)
                    {
                        JobSiteViewItem item = new JobSiteViewItem();
                        item.ID = jobsite.ID;
                        item.Code = jobsite.Code;
                        item.BaseOnMachineID = jobsite.BaseonMachineID;
                        item.Name = jobsite.Name;
                        item.Types = new string[] { jobsite.JobSiteTypes };
                        item.ColorString = jobsite.Color;
                        // Orange is the fallback when ColorTranslator.FromHtml throws on an
                        // unreadable color string. For example "#FF0000" yields Alpha 255, Red
                        // 255, Green 0, Blue 0.
                        Color c = Color.Orange;
                        try
                        {
                            c = ColorTranslator.FromHtml(item.ColorString);
                        }
                        catch { }
                        item.Color = new IIColor { Alpha = c.A, Red = c.R, Green = c.G, Blue = c.B };

                        item.Latitude = jobsite.Latitude;
                        item.Longitude = jobsite.Longitude;
                        // Missing start or end dates are sent as DateTime.MinValue instead of
                        // null.
                        item.StartDate = jobsite.StartDate.HasValue == false ? DateTime.MinValue : jobsite.StartDate.Value;
                        item.EndDate = jobsite.EndDate.HasValue == false ? DateTime.MinValue : jobsite.EndDate.Value;
                        item.Radius = jobsite.Radius;
                        item.Radius_UOM = jobsite.RadiusUOM;

                        //set polygon
                        if (jobsite.Polygon != null && jobsite.Polygon.Length > 0)
                        {
                            // Points are copied in their original order. When the source polygon
                            // is null or empty, item.Polygon is left unset.
                            List<PostionItem> ret = new List<PostionItem>();
                            foreach (var point in jobsite.Polygon)
                            {
                                ret.Add(new PostionItem(point.Latitude, point.Longtitude));
                            }

                            item.Polygon = ret.ToArray();
                        }

                        jobsiteItems.Add(item);
                    }

                    result = jobsiteItems.ToArray();

                }
                else
                {
                    result = new JobSiteViewItem[] { };
                }

                return result;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        #endregion
        #region Class

        /// <summary>
        /// This is the client-facing shape of a tracker device. GetTrackers fills it property by
        /// property from FITrackerManagement records and sorts the list by DeviceName.
        /// </summary>
        public class TrackerDeviceItem
        {

            public string DeviceID { get; set; }
            public string DeviceName { get; set; }
            public string DeviceType { get; set; }
            public long AssetID { get; set; }
            public string VIN { get; set; }
            public string Name { get; set; }
            public string Make { get; set; }
            public string Model { get; set; }
            public string Type { get; set; }
            public string ContractorID { get; set; }
            public string DealerID { get; set; }

            public long ShiftHistoryID { get; set; }
            public bool ThirdPartyMode { get; set; }
            public double AcceptableAccuracy { get; set; }

        }

        /// <summary>
        /// This is the client-facing shape of a chat message, filled by Helper.CloneProperty from
        /// management records. GetMessages converts its Time to the user's zone, and both handlers
        /// set IsSelf.
        /// </summary>
        public class TrackerChatMessage
        {

            public long AssetID { get; set; }
            public string ReceiverName { get; set; }

            public string ReceiverID { get; set; }

            public string SenderType { get; set; }

            public string SenderName { get; set; }

            public string SenderID { get; set; }

            public string ContractorID { get; set; }

            public string TextMessage { get; set; }

            public int MessageType { get; set; }

            public DateTime Time { get; set; }

            public long ID { get; set; }

            public string ReceiverType { get; set; }

            /// <summary>
            /// IsSelf is computed by the page from the session user and is not copied from the
            /// source record.
            /// </summary>
            public bool IsSelf { get; set; }

            /// <summary>
            /// TimeText is serialized alongside Time. It returns an empty string for
            /// DateTime.MinValue and otherwise the current thread culture's default date-time text.
            /// </summary>
            public string TimeText {
                get {
                    if(Time!=DateTime.MinValue)
                    {
                        return Time.ToString();
                    }
                    return "";
                }
            }


        }
        #endregion
    }
}
