/*
 * Answers client calls for speeding and harsh-driving events. ProcessRequest picks a handler from
 * the "MethodName" request parameter, serializes whatever that handler returns to JSON, writes it
 * and ends the response. Each handler first needs a current login session, then reads its input
 * from the "ClientData" form field: either HTML-encoded pieces split on 'ª', or one HTML-encoded
 * JSON object. Handlers turn their own failures into a returned exception message rather than
 * throwing, so the client gets that message as a JSON string.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using WeltaVex.Contractor.Users;
using WeltaVex.Contractor.OTRConfig;
using Zenlanix.Fleet.Services.User;

namespace WeltaVex.Contractor.Site.OTRConfig {
    public class OTRConfigBasePage : ContractorBasePage {
        protected void ProcessRequest(string method) {
            object result = null;

            try {
                string methodName = Request.Params["MethodName"];

                // The null-conditional call lets a missing MethodName match no case. Matching
                // ignores case, so "getspeedingevents" also dispatches, while an unknown name
                // leaves result null and the reply is the JSON literal null.
                switch(methodName?.ToUpper()) {
                    case "GETSPEEDINGEVENTS":
                        result = GetSpeedingEvents();
                        break;
                    case "EXCLUDEDSPEEDINGEVENTS":
                        result = ExcludedSpeedingEvents();
                        break;
                    case "GETHARSHDRIVINGEVENTS":
                        result = GetHarshDrivingEvents();
                        break;
                    case "EXCLUDEDHARSHDRIVINGEVENTS":
                        result = ExcludedHarshDrivingEvents();
                        break;
                }
               
            } catch(Exception ex) {
                SystemParams.WriteLog("error", "OTRConfigBasePage", ex.Message, ex.ToString());
                throw(ex);
            }

            // This runs only when no exception escaped the try, so a logged and rethrown error
            // writes nothing here; a string result such as OK is sent quoted, as "OK".
            string sResult = JsonConvert.SerializeObject(result);
            Response.Write(sResult);
            Response.End();
        }

        /// <summary>
        /// 得到限速时间列表  return:SpeedingItem[]
        /// </summary>
        private object GetSpeedingEvents() {
            try {
                LoginSession loginSession = base.GetCurrentLoginSession();
                if(loginSession != null) {
                    // Needs at least two 'ª'-separated pieces, start then end. A missing field or
                    // too few pieces raises an exception that the catch below turns into the
                    // returned message.
                    string[] sClientData = Request.Form["ClientData"].Split('ª');

                    string startTime = HttpUtility.HtmlDecode(sClientData[0]);
                    string endTime = HttpUtility.HtmlDecode(sClientData[1]);

                    List<SpeedingItem> speedingItems = new List<SpeedingItem>();

                    return speedingItems.ToArray();
                }
                // Without a session this returns an empty string, whereas GetHarshDrivingEvents
                // returns an empty array in the same case.
                return string.Empty;
            } catch(Exception ex) {
                SystemParams.WriteLog("error", "OTRConfigBasePage.GetSpeedingList", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        private object ExcludedSpeedingEvents() {
            try {
                LoginSession loginSession = base.GetCurrentLoginSession();
                if(loginSession != null) {
                    string[] sClientData = Request.Form["ClientData"].Split('ª');

                    string sStartTime = HttpUtility.HtmlDecode(sClientData[0]);
                    string sEndTime = HttpUtility.HtmlDecode(sClientData[1]);

                    return "OK";
                } else {
                    return "Failed";
                }
            } catch(Exception ex) {
                // Unlike the other handlers here, this catch returns the message without logging
                // it.
                return ex.Message;
            }
        }

        /// <summary>
        /// 得到驾驶事件列表 Return:HarshDrivingItem[]
        /// </summary>
        private object GetHarshDrivingEvents() {
            try {
                LoginSession loginSession = base.GetCurrentLoginSession();
                if(loginSession != null) {
                    string[] sClientData = Request.Form["ClientData"].Split('ª');

                    string sStartTime = HttpUtility.HtmlDecode(sClientData[0]);
                    string sEndTime = HttpUtility.HtmlDecode(sClientData[1]);
                    // A third piece, the equipment ID, is required here, so the client must send
                    // three 'ª'-separated values.
                    string sEquipIID = HttpUtility.HtmlDecode(sClientData[2]);

                    DateTime startTime = Helper.DBMinDateTime;
                    DateTime endTime = DateTime.MaxValue;

                    // TryParse overwrites the out variable even on failure, so the initial values
                    // set above do not survive; these fallbacks restore them. A blank or
                    // unparseable start becomes Helper.DBMinDateTime and a blank end becomes
                    // DateTime.MaxValue, which leaves that side of the range open.
                    if(!DateTime.TryParse(sStartTime, out startTime)) startTime = Helper.DBMinDateTime;
                    if(!DateTime.TryParse(sEndTime, out endTime)) endTime = DateTime.MaxValue;

                    return HarshDrivingManagement.GetHarshDrivingEvents(loginSession.SessionID, startTime, endTime, sEquipIID, loginSession.User.UID);
                }
                return new HarshDrivingItem[] { };
            } catch(Exception ex) {
                SystemParams.WriteLog("error", "OTRConfigBasePage.GetHarshDrivingEvents", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// 保存急转弯例外车辆
        /// </summary>
        private object ExcludedHarshDrivingEvents() {
            try {
                LoginSession loginSession = base.GetCurrentLoginSession();
                if(loginSession != null) {
                    // The whole field is one JSON object after HTML-decoding. Malformed JSON
                    // throws during deserialization and comes back as the error message rather
                    // than "OK".
                    string sClientData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    HarshDrivintClient client = JsonConvert.DeserializeObject<HarshDrivintClient>(sClientData);
                    HarshDrivingManagement.ExcludedHarshDrivingEvents(loginSession.SessionID, client, loginSession.User.UID);

                    return "OK";
                } else {
                    return "Failed";
                }
            } catch(Exception ex) {
                return ex.Message;
            }
        }
    }
}
