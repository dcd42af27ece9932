/*
 * Serves the maintenance-records page's AJAX calls: a derived page passes an operation name to
 * ProcessRequest, which routes it to one handler. Handlers either write their own JSON and end the
 * response, or return an object that ProcessRequest serializes and writes. The handlers cover
 * listing and filtering maintenance logs, reading machine and asset-type data, saving or deleting
 * a log while keeping its linked PM alert's completed flag in step, and listing, adding and
 * deleting attachments under the "MaintenanceLog" module. Form-posted arguments arrive in the
 * "ClientData" field, sometimes as several values joined by the 'ª' separator character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Zenlanix;
using Zenlanix.ServiceModel;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.User;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;



namespace WeltaVex.Contractor.Site.Maintenance
{
    /// <summary>
    /// Base class for maintenance pages; derived pages call ProcessRequest with the operation name
    /// taken from the request.
    /// </summary>
    public class MaintanceRecordsBasePage : ContractorBasePage
    {
        /// <summary>
        /// Matching is case-insensitive because the name is upper-cased first. A null or unknown
        /// name leaves result null, so the client receives the JSON literal null.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            object result = null;

            try
            {
                if (methodName != null)
                {
                    // Cases that assign result rely on the shared serialization below. The void
                    // cases write their own output and call Response.End, which in ASP.NET aborts
                    // the thread, so the shared Write below is never reached for them.
                    switch (methodName.ToUpper())
                    {
                        case "GETTYPESDATA":
                            GetTypesData();
                            break;
                        case "GETRECORDS":
                            GetRecords();
                            break;
                        case "GETRECORDSBYMACHINEID":
                            GetRecordsbymachineID();
                            break;
                        case "GETUNCOMPLETEDPMALERTS":
                            result = GetUnCompletedPMAlerts();
                            break;
                        case "GETMAINTANENCELOGATTACHLIST":
                            result = GetMaintanenceLogAttachList();
                            break;
                        case "GETMAINTENANCEINFO":
                            result = GetMaintenanceInfo();
                            break;
                        case "ADDATTACHMENT":
                            result = AddAttachment();
                            break;
                        case "GETMACHINEINFO":
                            GetmachineInfo();
                            break;
                        case "SEARCHMACHINELIST":
                            SearchmachineList();
                            break;
                        case "ADDMAINTENANCE":
                            result = Addmaintenance();
                            break;
                        case "DELETEATTACHMENT":
                            result = DeleteAttachment();
                            break;
                        case "DELETEMAINTENANCE":
                            Deletemaintenance();
                            break;
                        case "GETUSERSDATA":
                            GetUsersData();
                            break;
                        case "GETATTACHMENTS":
                            result = GetAttachments();
                            break;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Response.End works by raising ThreadAbortException; rethrowing it keeps the
                // general handler below from logging it as an error and from writing a second JSON
                // body.
                throw;
            }
            catch (System.Exception e)
            {
                // Only exceptions escaping a handler land here: they are logged and the response
                // is the JSON null.
                SystemParams.WriteLog("error", "MaintanceRecordsBasePage" + methodName, e.Message, e.ToString());
            }

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(result);
            Response.Write(json);
            Response.End();
        }

        /// <summary>
        /// Returns every asset type of SystemParams.CompanyID as a JSON array of {"Key": id,
        /// "Value": name}, ordered by name.
        /// </summary>
        private void GetTypesData()
        {
            string result = "";

            //Uses names of asset types as their values   
            List<KeyValuePair<int, string>> typeslist = new List<KeyValuePair<int, string>>();


            AssetType[] types = this.CreateClient<AssetClassProvider>().GetAssetTypes(SystemParams.CompanyID);

            foreach (AssetType type in types)
            {
                typeslist.Add(new KeyValuePair<int, string>(type.ID, type.Name));
            }

            if (typeslist.Count > 0)
            {
                typeslist = typeslist.OrderBy(t => t.Value).ToList();
            }

            result += Newtonsoft.Json.JsonConvert.SerializeObject(typeslist);

            Response.Write(result);
            Response.End();
        }

        /// <summary>
        /// Reads optional filters from the request, fetches the matching logs for the current
        /// session and user, and optionally sorts them before writing the JSON array.
        /// </summary>
        private void GetRecords()
        {
            var sessionInfo = GetCurrentLoginSession();
            string result = "";

            long assetId = -1;

            // long.TryParse sets its out value to 0 when parsing fails, so a missing or
            // non-numeric assetid reaches the service as 0, not -1.
            long.TryParse(Request.Params["assetid"], out assetId);

            string maintenancetype = Request.Params["maintenancetype"];

            string machinetype = Request.Params["type"];

            string searchtxt = HttpUtility.UrlDecode(Request.Params["searchtxt"]);

            var sortype = HttpUtility.UrlDecode(Request.Params["sortype"]);

            var sortdata = HttpUtility.UrlDecode(Request.Params["sortdata"]);

            var startdate = HttpUtility.UrlDecode(Request.Params["startdate"]);

            var enddate = HttpUtility.UrlDecode(Request.Params["enddate"]);

            DateTime maintenancestartdate = Helper.DBMinDateTime;

            DateTime maintenanceenddate = DateTime.MaxValue;

            // DateTime.TryParse writes DateTime.MinValue into the out variable on failure, so the
            // defaults above are lost and must be set again here; a blank start date therefore
            // becomes Helper.DBMinDateTime and a blank end date DateTime.MaxValue.
            if (!DateTime.TryParse(startdate, out maintenancestartdate))
                maintenancestartdate = Helper.DBMinDateTime;

            if (!DateTime.TryParse(enddate, out maintenanceenddate))
                maintenanceenddate = DateTime.MaxValue;

            // Get MaintenanceLog
            var maintenancelog = MaintenanceManagement.GetMaintenanceLog(
                     sessionInfo.SessionID,
                     assetId, maintenancetype,
                     string.IsNullOrWhiteSpace(machinetype) ? -1 : Convert.ToInt32(machinetype),
                     searchtxt,
                     maintenancestartdate,
                     maintenanceenddate, sessionInfo.User.UID);

            // sortype "1" sorts by MaintenanceDate and "2" by AlertTime. sortdata "DESC" (any
            // case) sorts descending and any other value ascending. Other sortype values keep the
            // service's order; for example sortype=2&sortdata=desc returns the latest AlertTime
            // first.
            if (!string.IsNullOrWhiteSpace(sortype))
            {
                if (string.Compare(sortype, "1", true) == 0)
                {
                    if (string.Compare(sortdata, "DESC", true) == 0)
                    {
                        maintenancelog = maintenancelog.OrderByDescending(m => m.MaintenanceDate).ToArray();
                    }
                    else
                    {
                        maintenancelog = maintenancelog.OrderBy(m => m.MaintenanceDate).ToArray();
                    }
                }
                if (string.Compare(sortype, "2", true) == 0)
                {
                    if (string.Compare(sortdata, "DESC", true) == 0)
                    {
                        maintenancelog = maintenancelog.OrderByDescending(m => m.AlertTime).ToArray();
                    }
                    else
                    {
                        maintenancelog = maintenancelog.OrderBy(m => m.AlertTime).ToArray();
                    }
                }
            }

            result += JsonConvert.SerializeObject(maintenancelog);
            Response.Write(result);
            Response.End();
        }

        /// <summary>
        /// Passes the raw ClientData string to the service. Without a login session it returns an
        /// empty MaintenanceLogInfo, and on failure it returns the exception message, which
        /// ProcessRequest serializes like any other result.
        /// </summary>
        private object GetMaintenanceInfo()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    string clientData = Request.Form["ClientData"];


                    return MaintenanceManagement.GetMaintenanceInfo(clientData);
                }

            }
            catch (Exception ex)
            {

                AddLog("ERROR", "MaintanceRecordsBasePage.GetMaintenanceInfo", ex.Message, ex.ToString());

                return ex.Message;
            }

            return new MaintenanceLogInfo();
        }

        /// <summary>
        /// Returns a machine's logs of one maintenance type, newest MaintenanceDate first.
        /// </summary>
        private void GetRecordsbymachineID()
        {
            string result = "";
            long machineId = -1;

            // A missing machineID parameter makes ToString throw; ProcessRequest logs it and
            // answers null. A non-numeric value parses to 0.
            long.TryParse(Request.Params["machineID"].ToString(), out machineId);
            string maintenancetype = Request.Params["maintenancetype"];

            var maintananceloginfo = MaintenanceManagement.GetMaintenanceLogByMachineID(machineId, maintenancetype).OrderByDescending(log => log.MaintenanceDate).ToArray();


            result += JsonConvert.SerializeObject(maintananceloginfo);
            Response.Write(result);
            Response.End();
        }

        /// <summary>
        /// Looks up one asset by machineID and reshapes its basic info into a
        /// MaintenanceMachineInfo for the page.
        /// </summary>
        private void GetmachineInfo()
        {
            string result = "";
            long machineId = -1;
            long.TryParse(Request.Params["machineID"].ToString(), out machineId);


            //Get Machin Info
            var client = CreateClient<AssetQueryClient>();


            AssetBasicInfo machine = client.GetAssetBasicInfoByID(SystemParams.CompanyID, machineId);

            //Make Machn Basic Info
            MaintenanceMachineInfo result2 = new MaintenanceMachineInfo();
            result2.MachineID = machine.ID;
            result2.MachineName = machine.Name;
            result2.MachineName2 = machine.Name2;
            result2.VIN = machine.VIN;
            // Assets without recorded engine hours report 0 rather than null.
            result2.EngineHours = machine.EngineHours == null ? 0 : machine.EngineHours.Value;
            result2.Make = machine.MakeName;
            result2.Model = machine.ModelName;
            result2.TypeID = machine.TypeID;
            result2.MachineType = machine.TypeName;




            result += Newtonsoft.Json.JsonConvert.SerializeObject(result2);


            Response.Write(result);
            Response.End();
        }

        /// <summary>
        /// Searches machines of an optional type by text for the current session and user.
        /// </summary>
        private void SearchmachineList()
        {
            var sessionInfo = GetCurrentLoginSession();
            string result = "";

            var machinetype = Request.Params["type"];

            // searchtxt is HTML-decoded here, unlike GetRecords, which URL-decodes it.
            var searchtxt = HttpUtility.HtmlDecode(Request.Params["searchtxt"]);

            var machines = MaintenanceManagement.GetMaintenanceMachines(
                sessionInfo.SessionID,
                string.IsNullOrWhiteSpace(machinetype) ? -1 : Convert.ToInt32(machinetype),
                searchtxt, sessionInfo.User.UID, null);

            // When nothing matches, the body stays empty instead of being "[]", so the client must
            // handle an empty response.
            if (machines.Length != 0)
            {
                result = Newtonsoft.Json.JsonConvert.SerializeObject(machines);
            }


            Response.Write(result);
            Response.End();
        }

        /// <summary>
        /// Saves a log posted as JSON in ClientData. It updates the stored log when MaintenanceID
        /// names one, and otherwise creates a new log with a fresh upper-case GUID. It returns
        /// [MaintenanceID, message] on success and a plain string otherwise.
        /// </summary>
        private object Addmaintenance()
        {
            try
            {
                var user = GetCurrentUser();

                if (user != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    MaintenanceLogInfo log = Newtonsoft.Json.JsonConvert.DeserializeObject<MaintenanceLogInfo>(clientData);

                    MaintenanceLogInfo saveLog = null;
                    // A non-empty ID that is not found also falls through to creating a new log,
                    // so the posted ID is replaced and the client learns the real one from the
                    // returned array.
                    if (!string.IsNullOrEmpty(log.MaintenanceID))
                    {
                        saveLog = MaintenanceManagement.GetMaintenanceLogByMaintenanceID(log.MaintenanceID);
                    }
                    if (saveLog == null)
                    {
                        saveLog = new MaintenanceLogInfo();
                        saveLog.MaintenanceID = Guid.NewGuid().ToString().ToUpper();
                    }

                    saveLog.MachineID = log.MachineID;
                    saveLog.MaintenanceDate = log.MaintenanceDate;
                    saveLog.MaintenanceHours = log.MaintenanceHours;
                    saveLog.ODOMeter = log.ODOMeter;
                    saveLog.ODOMemterUOM = log.ODOMemterUOM;

                    // The whole payload was HTML-decoded before deserializing, and Notes is
                    // decoded a second time here.
                    saveLog.Notes = System.Web.HttpUtility.HtmlDecode(log.Notes);

                    saveLog.LogType = log.LogType;
                    saveLog.Cost = log.Cost;
                    saveLog.InvoiceNumber = log.InvoiceNumber;

                    saveLog.AttachmentIDs = log.AttachmentIDs;

                    // This comparison must run before saveLog.AlertID is overwritten below. For
                    // example, if the stored log points to alert 5 and the post sends 7, alert 5
                    // is reopened and alert 7 completed. If the post sends 0, alert 5 is reopened
                    // and none is completed.
                    if (saveLog.AlertID != log.AlertID && saveLog.AlertID > 0)
                    {
                        //To reset the alert which removed
                        MaintenanceManagement.SetPMAlertCompleted(saveLog.AlertID, false, "");
                    }

                    // When the alert is unchanged and positive it is marked completed again,
                    // carrying the latest CompletedByName.
                    if (log.AlertID > 0)
                    {
                        MaintenanceManagement.SetPMAlertCompleted(log.AlertID, true, log.CompletedByName);
                    }

                    saveLog.CompletedByName = log.CompletedByName;
                    // Completed is derived only from whether a completer name was given, not from
                    // the posted flag.
                    saveLog.Completed = !string.IsNullOrWhiteSpace(log.CompletedByName);
                    saveLog.AlertID = log.AlertID;

                    // Attachments are linked after the log is written, using the final
                    // MaintenanceID, so new logs get their generated ID.
                    MaintenanceManagement.UpdateMaintenanceLog(saveLog, user.IID);

                    //save attach file
                    AttachmentsManagement.SaveAttach(saveLog.MaintenanceID, user.IID, saveLog.AttachmentIDs, "MaintenanceLog");

                    return new string[] { saveLog.MaintenanceID, "Saved Successfully." };
                }
                else
                {
                    return "Failed to save,The user is not logged.";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Reopens the log's PM alert before deleting the log, because the alert ID can only be
        /// read while the log still exists. The outcome is written as a JSON string.
        /// </summary>
        private void Deletemaintenance()
        {
            // A missing maintenanceid parameter throws here, before the login check;
            // ProcessRequest logs it and answers null.
            string maintenanceid = Request.Params["maintenanceid"].ToString();

            var user = GetCurrentUser();
            if (user != null)
            {
                MaintenanceLogInfo maintlog = MaintenanceManagement.GetMaintenanceLogByMaintenanceID(maintenanceid);
                if (maintlog != null && maintlog.AlertID > 0)
                    MaintenanceManagement.SetPMAlertCompleted(maintlog.AlertID, false, "");

                MaintenanceManagement.DeleteMaintenanceLog(maintenanceid);
                Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject("Deleted Successfully."));
            }
            else
                Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject("Failed to delete record."));
            Response.End();
        }
        /// <summary>
        /// ClientData holds the asset ID and a second value joined by 'ª'. Fewer than two parts
        /// raise an index error, whose message is returned instead of alerts. Without a session it
        /// returns an empty PMAlert array.
        /// </summary>
        private object GetUnCompletedPMAlerts()
        {
            try
            {
                var sessionmodel = GetCurrentLoginSession();
                if (sessionmodel != null)
                {
                    var clientData = Request.Form["ClientData"].Split('ª');
                    long assetId = -1;
                    // A non-numeric asset ID part becomes 0 through TryParse.
                    long.TryParse(clientData[0], out assetId);

                    string sId = clientData[1];

                    return MaintenanceManagement.GetUnCompletedPMAlerts(assetId, sId);
                }
                else
                {
                    return new PMAlert[0];
                }
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "MaintanceRecordsBasePage.GetUnCompletedPMAlerts", ex.Message, ex.ToString());

                return ex.Message;
            }
        }

        /// <summary>
        /// Writes all users from UserManagement.GetUsers(null, null), ordered by DisplayName.
        /// </summary>
        private void GetUsersData()
        {
            var list = UserManagement.GetUsers(null,null);
			list = list.OrderBy(u => u.DisplayName).ToArray();
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(list);

            Response.Write(json);
            Response.End();

        }

        /// <summary>
        /// ClientData holds the module name and the reference ID joined by 'ª', each HTML-decoded.
        /// Without a session the result is an empty StringKeyValue array; on failure it is the
        /// exception message.
        /// </summary>
        private object GetMaintanenceLogAttachList()
        {
            try
            {
                var sessionmodel = GetCurrentLoginSession();
                if (sessionmodel != null)
                {
                    var clientData = Request.Form["ClientData"].Split('ª');
                    string moduleName = HttpUtility.HtmlDecode(clientData[0]);

                    string referenceID = HttpUtility.HtmlDecode(clientData[1]);


                    return AttachmentsManagement.GetAttachList(moduleName, referenceID);
                }
                else
                {
                    return new StringKeyValue[0];
                }
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "MaintanceRecordsBasePage.GetMaintanenceLogAttachList", ex.Message, ex.ToString());

                return ex.Message;
            }
        }

        /// <summary>
        /// Lists the attachments stored under module "MaintenanceLog" for the reference ID in the
        /// first ClientData part, ordered by AddedOn.
        /// </summary>
        private object GetAttachments()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    var clientData = Request.Form["ClientData"].Split('ª');

                    string attachid = HttpUtility.HtmlDecode(clientData[0]);


                    var attachmentclient = this.CreateClient<AttachmentProvider>();

                    AttachmentItem[] livestreamattachcpy = attachmentclient.GetAttachmentItems(SystemParams.CompanyID, "MaintenanceLog", attachid);

                    // A null or empty service result becomes an empty array, so the client always
                    // receives an array on success.
                    if (livestreamattachcpy == null || livestreamattachcpy.Length == 0)
                        return new AttachmentItem[0];

                    List<AttachmentItem> attchmentList = new List<AttachmentItem>();
                    // Each fetched item is passed with a new AttachmentItem to
                    // Helper.CloneProperty, and the new objects are the ones returned.
                    foreach (AttachmentItem item in livestreamattachcpy)
                    {
                        AttachmentItem newItem = new AttachmentItem();
                        Helper.CloneProperty(newItem, item);
                        attchmentList.Add(newItem);
                    }

                    return attchmentList.OrderBy(m => m.AddedOn).ToArray();
                }
                else
                {
                    return new AttachmentItem[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Stores the first uploaded file under module "MaintenanceLog", with the decoded
        /// ClientData as its reference ID. Additional files in the request are not read.
        /// </summary>
        private object AddAttachment()
        {
            try
            {
                var sessionmodel = GetCurrentLoginSession();
                if (sessionmodel != null)
                {
                    var clientData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    HttpPostedFile file = null;
                    byte[] filedata = null;
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        filedata = ConvertFile2bytes(file);
                    }


                    // With no uploaded file the attachment is still added, with an empty file name
                    // and null data.
                    string filename = file == null ? "" : file.FileName;

                    var attachmentclient = this.CreateClient<AttachmentProvider>();
                    long attachmentid = attachmentclient.AddAttachment(SystemParams.CompanyID,
                        "MaintenanceLog", clientData, filename, "", filedata);

                    // The new attachment's ID is not returned; the client gets only "OK", "Failed"
                    // without a session, or an exception message.
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// ClientData must be the numeric attachment ID after HTML-decoding. long.Parse throws on
        /// anything else, and the handler then returns that exception's message.
        /// </summary>
        private object DeleteAttachment()
        {
            try
            {
                var sessionmodel = GetCurrentLoginSession();
                if (sessionmodel != null)
                {
                    var clientData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    var attachmentclient = this.CreateClient<AttachmentProvider>();

                    attachmentclient.DeleteAttachment(SystemParams.CompanyID, long.Parse(clientData));

                    return "OK";
                }
                else
                {
                    return "Failed";

                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
