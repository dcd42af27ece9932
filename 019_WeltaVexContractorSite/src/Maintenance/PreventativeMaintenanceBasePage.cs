/*
 * Serves the preventative maintenance page's form posts by mapping a method name to a private
 * handler and writing that handler's result back as JSON. Each handler reads its single argument
 * from the "ClientData" form field, either as a raw ID or as JSON (some of it HTML-decoded first).
 * It checks for a current login session or user, then calls MaintenanceManagement or a PMClient
 * service client. A handler returns data, a new ID, an empty string for success, or an error
 * message, and ProcessRequest serializes it and ends the response. The nested argument classes
 * define the JSON shapes the page posts, and schedule saves create GUIDs for new schedules and
 * intervals.
 */
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.User;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace WeltaVex.Contractor.Site.Maintenance
{
    /// <summary>
    /// GetCurrentLoginSession, GetCurrentUser, CreateClient and AddLog are not declared here, so
    /// they come through ContractorBasePage.
    /// </summary>
    public class PreventativeMaintenanceBasePage : ContractorBasePage
    {
        /// <summary>
        /// The single entry point for every request. Whatever the chosen handler returns becomes
        /// the whole response body, and Response.End stops any further page processing once it is
        /// written.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            dynamic result = null;
            try
            {
                // The name is upper-cased, so matching ignores case. A null or unknown name
                // matches no case and leaves result null, which serializes to the JSON literal
                // null.
                switch (methodName?.ToUpper())
                {
                    case "GETPMSCHEDULE":
                        result = GetPmSchedule();
                        break;
                    case "ADDPMINTERVAL":
                        result = AddPmInterval();
                        break;
                    case "DELETEPMSCHEDULE":
                        result = DeletePmScheule();
                        break;
                    case "DELETEPMINTERVAL":
                        result = DeletePmInterval();
                        break;
                    case "UPDATEPMINTERVAL":
                        result = UpdatePmInterval();
                        break;
                    case "SAVEPMSCHEDULE":
                        result = SavePmSchedule();
                        break;
                    case "GETMACHINELIST":
                        result = GetMachineList();
                        break;
                    case "GETMACHINETYPES":
                        // Refreshes the machine types before reading them, so the list reflects
                        // current data. They are then sorted by name and sent as ID/name pairs.
                        Machines.MachineManagement.RefreshMachineTypes();
                        result = Machines.MachineManagement.GetMachineTypes().OrderBy(m => m.Name).Select(t => new KeyValueObject<int, string>(t.ID, t.Name));
                        break;
                    case "GETSELECTEDMACHINES":
                        result = GetSelectedMachines();
                        break;
                    case "SAVEMACHINES":
                        result = SaveMachines();
                        break;
                    case "GETPMINTERVALBYSCHEDULEID":
                        result = GetPmIntervalByScheduleID();
                        break;
                    case "GETPMSCHEDULEBYID":
                        result = GetPMScheduleByID();
                        break;
                    case "GETMAINTENANCESCHEDULES":
                        result = GetMaintenanceSchedules();
                        break;
                    case "REMOVEPMASSETS":
                        result = RemovePMAssets();
                        break;

                }
            }
            catch (Exception ex)
            {
                // Most handlers catch their own exceptions. This block mainly catches errors from
                // GETMACHINETYPES, GetMachineList, SaveMachines and RemovePMAssets, and sends the
                // message to the client as a JSON string.
                result = ex.Message;
                SystemParams.WriteLog("Error", "PreventativeMaintenanceBasePage.ProcessRequest", ex.Message, ex.ToString());
            }
            // A plain string result is sent as a JSON string, so "Failed" arrives with its quotes
            // and an empty success string arrives as "".
            string serializedData = JsonConvert.SerializeObject(result);
            Response.Write(serializedData);
            Response.End();
        }

        /// <summary>
        /// ClientData holds the schedule ID as posted, with no parsing. Without a session an empty
        /// array is returned, so the client gets [] rather than null.
        /// </summary>
        private object GetPmIntervalByScheduleID()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string arg = Request.Form["ClientData"];
                    return MaintenanceManagement.GetPmInterval(loginSession.SessionID, arg);
                }

                return new PmIntervalItem[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "PreventativeMaintenanceBasePage.GetPmIntervalByScheduleID", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData holds only the schedule type, and a blank value falls back to "PM". Group
        /// name and search term are passed as empty strings, which GetMaintenanceSchedules fills in
        /// instead.
        /// </summary>
        private object GetPmSchedule()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string scheduleType = Request.Form["ClientData"];
                    if (string.IsNullOrWhiteSpace(scheduleType)) scheduleType = "PM";
                    return MaintenanceManagement.GetPmSchedule(loginSession.SessionID, scheduleType, string.Empty, string.Empty);
                }

                return new PmScheduleInfo[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "PreventativeMaintenanceBasePage.GetPmSchedule", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData must be a JSON array of three strings: type, group name and search term. For
        /// example, ["PM","Fleet A","oil &amp;amp; filter"] searches for "oil &amp; filter" after
        /// HtmlDecode. Fewer than three elements makes the indexing throw, and the message is
        /// logged and returned.
        /// </summary>
        private object GetMaintenanceSchedules()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string scheduleIds = Request.Form["ClientData"];
                    string[] arrays = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(scheduleIds);

                    string scheduleType = arrays[0];
                    string groupName = arrays[1];
                    string serachterm = HttpUtility.HtmlDecode(arrays[2]);

                    return MaintenanceManagement.GetPmSchedule(loginSession.SessionID, scheduleType, groupName, serachterm);
                }

                return new PmScheduleInfo[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "PreventativeMaintenanceBasePage.GetPmSchedule", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns null when there is no session, which the client receives as the JSON literal
        /// null.
        /// </summary>
        private object GetPMScheduleByID()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string scheduleID = Request.Form["ClientData"];
                    return MaintenanceManagement.GetPMScheduleByID(loginSession.SessionID, scheduleID);
                }

                return null;
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "PreventativeMaintenanceBasePage.GetPMScheduleByID", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes the schedule through PMClient directly, scoped by SystemParams.CompanyID and
        /// recording the user's UID. An empty string means success, "Failed" means no session, and
        /// any exception text is prefixed for display.
        /// </summary>
        private object DeletePmScheule()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string scheduleId = Request.Form["ClientData"];

                    var pmClient = CreateClient<PMClient>();
                    pmClient.DeletePMSchedule(SystemParams.CompanyID, scheduleId, loginSession.User.UID);
                    return string.Empty;
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                return "Failed to delete schedule: " + ex.Message;
            }
        }

        /// <summary>
        /// Creates or updates a whole schedule with its intervals. It returns the schedule ID so
        /// the client learns the ID assigned to a new schedule, and returns any other string as a
        /// validation or error message.
        /// </summary>
        private object SavePmSchedule()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // The entire payload is HTML-decoded before JSON parsing, so encoded
                    // characters in any field are restored.
                    string args = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    ScheduleSaveArgs saveArg = Newtonsoft.Json.JsonConvert.DeserializeObject<ScheduleSaveArgs>(args);
                    if (string.IsNullOrWhiteSpace(saveArg.Name))
                    {
                        return "The schedule name cannot be empty or just whitespaces.";
                    }

                    // A missing interval list becomes an empty array, so the saved schedule never
                    // carries a null Intervals value.
                    if (saveArg.Intervals == null)
                    {
                        saveArg.Intervals = new PmIntervalItem[0];
                    }
                    else
                    {
                        for (int i = 0; i < saveArg.Intervals.Length; i++)
                        {
                            // Intervals without an ID get a new GUID, while posted IDs are kept so
                            // existing intervals retain their identity. A null ServiceName makes
                            // Trim throw, and that message is returned.
                            if (string.IsNullOrEmpty(saveArg.Intervals[i].PmIntervalID))
                                saveArg.Intervals[i].PmIntervalID = Guid.NewGuid().ToString();

                            saveArg.Intervals[i].ServiceName = saveArg.Intervals[i].ServiceName.Trim();
                        }
                    }

                    // A blank IID marks a new schedule and gets a fresh GUID. The name is trimmed
                    // only after the whitespace check above has passed.
                    PmScheduleInfo schedule = new PmScheduleInfo
                    {
                        PmScheduleID = string.IsNullOrWhiteSpace(saveArg.IID) ? Guid.NewGuid().ToString() : saveArg.IID,
                        PmScheduleName = saveArg.Name.Trim(),
                        PmScheduleType = saveArg.Type,
                        PmScheduleUom = saveArg.ScheduleUom,
                        Notes = saveArg.Notes,
                        Intervals = saveArg.Intervals
                    };

                    MaintenanceManagement.UpdatePmSchedule(loginSession.SessionID, schedule, loginSession.User.UID);

                    return schedule.PmScheduleID;
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The JSON shape posted for SAVEPMSCHEDULE. Json.NET matches these property names to the
        /// client's keys without regard to case by default.
        /// </summary>
        class ScheduleSaveArgs
        {
            public string IID { get; set; }
            public string Name { get; set; }
            public string ScheduleUom { get; set; }
            public string Type { get; set; }
            public string Notes { get; set; }
            public PmIntervalItem[] Intervals { get; set; }
        }

        /// <summary>
        /// The payload is a schedule wrapper whose first interval is the one to add. That interval
        /// always gets a new GUID, discarding any posted ID, and is bound to the wrapper's
        /// PmScheduleID. An empty Intervals array makes the index throw, and the message is
        /// returned.
        /// </summary>
        private string AddPmInterval()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string args = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    PmScheduleInfo schedule = Newtonsoft.Json.JsonConvert.DeserializeObject<PmScheduleInfo>(args);
                    PmIntervalItem interval = schedule.Intervals[0];

                    interval.PmIntervalID = Guid.NewGuid().ToString();
                    interval.ScheduleId = schedule.PmScheduleID;
                    // Validation runs before UpdatePmInterval, so a rejected service name writes
                    // nothing.
                    if (string.IsNullOrWhiteSpace(interval.ServiceName))
                    {
                        return "Service Name cannot be empty.";
                    }
                    interval.ServiceName = interval.ServiceName.Trim();
                    MaintenanceManagement.UpdatePmInterval(loginSession.SessionID, interval, loginSession.User.UID);

                    return string.Empty;
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Unlike AddPmInterval, the payload is the interval itself, and its posted PmIntervalID
        /// and ScheduleId are used as they are. Only the service name is checked and trimmed before
        /// the same UpdatePmInterval call.
        /// </summary>
        private object UpdatePmInterval()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string args = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    PmIntervalItem interval = Newtonsoft.Json.JsonConvert.DeserializeObject<PmIntervalItem>(args);
                    if (string.IsNullOrWhiteSpace(interval.ServiceName))
                    {
                        return "Service Name cannot be empty.";
                    }
                    interval.ServiceName = interval.ServiceName.Trim();
                    MaintenanceManagement.UpdatePmInterval(loginSession.SessionID, interval, loginSession.User.UID);

                    return string.Empty;
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData is one interval ID. It is wrapped in a one-element array because
        /// DeletePMIntervals takes a collection.
        /// </summary>
        private string DeletePmInterval()
        {
            try
            {
                LoginSession loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string intervalId = Request.Form["ClientData"];
                    var pmclient = CreateClient<PMClient>();
                    pmclient.DeletePMIntervals(SystemParams.CompanyID, new[] { intervalId }, loginSession.User.UID);
                    return string.Empty;
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                return "Failed to delete interval: " + ex.Message;
            }
        }

        /// <summary>
        /// ClientData is a MachineItem serialized as JSON and used only as a filter. Its MachineID,
        /// cast to int, and its Name are passed with the user's UID, and the results are sorted by
        /// VIN. There is no try/catch here, so failures are reported by ProcessRequest.
        /// </summary>
        private MaintenanceMachineInfo[] GetMachineList()
        {
            LoginSession loginSession = GetCurrentLoginSession();
            string arg = Request.Form["ClientData"];

            MachineItem exsampleMachine = Newtonsoft.Json.JsonConvert.DeserializeObject<MachineItem>(arg);

            MaintenanceMachineInfo[] assetIfs = MaintenanceManagement
                .GetMaintenanceMachines(
                    loginSession.SessionID,
                    (int)exsampleMachine.MachineID,
                    exsampleMachine.Name,
                    loginSession.User.UID)
                    .OrderBy(m => m.VIN).ToArray();

            return assetIfs;
        }




        /// <summary>
        /// JSON shape for REMOVEPMASSETS: the schedule ID and the IDs of the assets to detach from
        /// it.
        /// </summary>
        class RemovePMAssetsArgs
        {
            public string ScheduleID { get; set; }
            public long[] Assets { get; set; }
        }

        /// <summary>
        /// JSON shape for SAVEMACHINES: the schedule IID and the list of assets to store for it.
        /// </summary>
        class ScheduleAssetArgs
        {
            public string IID { get; set; }
            public PMAssetItem[] Assets { get; set; }
        }

        /// <summary>
        /// View model sent to the client by GetSelectedMachines and posted back through
        /// SaveMachines. SaveMachines reads only AssetId and the four start values from it.
        /// </summary>
        class PMAssetItem
        {
            public string ModelName { get; set; }
            public string Notes { get; set; }

            private double? _StartOdometer;
            public double? StartOdometer
            {
                get { return _StartOdometer; }
                // Rounds any assigned value to two decimals, for example 1234.567 becomes 1234.57,
                // and stores null unchanged.
                set
                {
                    if (value.HasValue)
                        _StartOdometer = Math.Round(value.Value, 2);
                    else
                        _StartOdometer = value;
                }
            }

            public double? StartHours { get; set; }

            public DateTime? StartDate { get; set; }

            public int TypeID { get; set; }

            public string TypeName { get; set; }

            public int AlertsCount { get; set; }

            public int UnMaintainedAlert { get; set; }

            public string MakeName { get; set; }

            public string Name { get; set; }

            public string VIN { get; set; }

            public long AssetId { get; set; }

            public double? EngineHours { get; set; }


            /// <summary>
            /// Uses the same two-decimal rounding as StartOdometer. Because GetSelectedMachines
            /// assigns the current odometer through this setter, the client always sees the rounded
            /// value.
            /// </summary>
            private double? _odometer;
            public double? Odometer
            {
                get
                {
                    return _odometer;
                }
                set
                {
                    if (value.HasValue)
                        _odometer = Math.Round(value.Value, 2);
                    else
                        _odometer = value;
                }
            }

            public string PMScheduleId { get; set; }
            public int? StartIntervalValue { get; set; }
            /// <summary>
            /// Read-only, so it is serialized out but ignored on input. It formats the date as
            /// month/day/year without leading zeros, or returns an empty string when no start date
            /// is set.
            /// </summary>
            public string StartDateString
            {
                get
                {
                    if (StartDate == null)
                        return "";
                    else
                        return StartDate.Value.ToString("M/d/yyyy");
                }
            }
        }

        /// <summary>
        /// ClientData is the schedule ID, and the assets assigned to that schedule are returned as
        /// view models. Both a missing session and any exception return null, so the client cannot
        /// tell these cases apart.
        /// </summary>
        private PMAssetItem[] GetSelectedMachines()
        {
            try
            {
                var validator = GetCurrentLoginSession();
                if (validator != null)
                {
                    string arg = Request.Form["ClientData"];
                    var result = new List<PMAssetItem>();
                    var pmclient = CreateClient<PMClient>();

                    PMAssetInfo[] pmUnits = pmclient.GetPMAssets(SystemParams.CompanyID, arg);

                    // Relies on the numeric order of UserTypes, so every type below Admin is
                    // limited to the assets returned for that user. Admins and above see all of
                    // them.
                    if (validator.User.UserType < Zenlanix.Fleet.Services.User.UserTypes.Admin)
                    {
                        //check if user can view the equipment 
                        var allAssets = CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>(SystemParams.CompanyID)
                            .GetAssetBasicInfoByUser(SystemParams.CompanyID, string.Empty, validator.User.UID);
                        var allassetids = allAssets.Select(a => a.ID).ToList();
                        // Keeps only the PM assets whose AssetId appears among the IDs the user
                        // may view.
                        pmUnits = pmUnits.Where(a => allassetids.Contains(a.AssetId)).ToArray();
                    }

                    foreach (var u in pmUnits)
                    {
                        var vm = new PMAssetItem();
                        // After CloneProperty, EngineHours and Odometer are set explicitly from
                        // CurrentEngineHours and CurrentOdometer, and Odometer passes through its
                        // rounding setter.
                        Helper.CloneProperty(vm, u);

                        vm.EngineHours = u.CurrentEngineHours;
                        vm.Odometer = u.CurrentOdometer;
                        result.Add(vm);
                    };

                    return result.ToArray();
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Sends the schedule's full asset list to UpdatePMScheduleAssets, forwarding only the
        /// asset ID and start values. Names, notes and counts posted by the client are dropped. It
        /// returns an empty string whether or not a user was found, and records the user by IID.
        /// </summary>
        private string SaveMachines()
        {
            var user = GetCurrentUser();
            if (user != null)
            {
                string arg = Request.Form["ClientData"];

                ScheduleAssetArgs scheduleAssetArg = Newtonsoft.Json.JsonConvert.DeserializeObject<ScheduleAssetArgs>(arg);

                List<Zenlanix.Fleet.Services.AssetHealth.PMAssetInfo> assetInfos = new List<PMAssetInfo>();
                // A missing Assets list sends an empty array rather than null.
                if (scheduleAssetArg.Assets != null)
                {
                    foreach (PMAssetItem unit in scheduleAssetArg.Assets)
                    {
                        Zenlanix.Fleet.Services.AssetHealth.PMAssetInfo pmU = new Zenlanix.Fleet.Services.AssetHealth.PMAssetInfo();
                        pmU.AssetId = unit.AssetId;
                        pmU.StartHours = unit.StartHours;
                        pmU.StartOdometer = unit.StartOdometer;
                        pmU.StartDate = unit.StartDate;
                        pmU.StartIntervalValue = unit.StartIntervalValue;

                        assetInfos.Add(pmU);
                    }
                }

                var pmclient = CreateClient<PMClient>();
                pmclient.UpdatePMScheduleAssets(SystemParams.CompanyID, scheduleAssetArg.IID, assetInfos.ToArray(), user.IID);
            }

            return string.Empty;
        }

        /// <summary>
        /// Forwards the schedule ID and asset IDs to DeleteAssetsFromSchedule under the company ID.
        /// It returns an empty string even when no current user is found.
        /// </summary>
        private string RemovePMAssets()
        {
            var user = GetCurrentUser();
            if (user != null)
            {
                string arg = Request.Form["ClientData"];
                var removeArgs = Newtonsoft.Json.JsonConvert.DeserializeObject<RemovePMAssetsArgs>(arg);

                var pmclient = CreateClient<PMClient>();
                pmclient.DeleteAssetsFromSchedule(SystemParams.CompanyID, removeArgs.ScheduleID, removeArgs.Assets, user.IID);
            }

            return string.Empty;
        }
    }
}
