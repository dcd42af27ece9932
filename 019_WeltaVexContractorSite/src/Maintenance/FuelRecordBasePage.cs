/*
 * Answers fuel record requests posted to a page. ProcessRequest picks a private handler by method
 * name. The handler reads its input from the ClientData request field and calls a fuel, comment or
 * attachment service client made by CreateClient, always passing SystemParams.CompanyID.
 * ProcessRequest then serializes the handler's return value to JSON and writes it as the whole
 * response. All handlers except AddFuelRecordComment require a login session, and every handler
 * returns the exception message string on failure instead of throwing. Comments and attachments
 * are stored under the document type "FuelRecord" plus the record id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WeltaVex.Contractor.Maintenance;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.User;
using WeltaVex.Contractor.Machines;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.AssetHealth;
using System.Web.Security;
using System.Web.UI;
using WeltaVex.Contractor.Assets;

namespace WeltaVex.Contractor.Site.Maintenance
{
    /// <summary>
    /// ProcessRequest is the only non-private member, so a derived page passes it the requested
    /// method name and the handlers below are reached only through it.
    /// </summary>
    public class FuelRecordBasePage : ContractorBasePage
    {

        protected void ProcessRequest(string methodName)
        {
            object result = null;
            try
            {
                // A null method name skips dispatch, leaving result null, which is written out as
                // the JSON text null.
                if (methodName != null)
                {
                    // Upper-casing makes the match case-insensitive, so "getFuelTypes" and
                    // "GETFUELTYPES" both reach GetFuelTypes.
                    switch (methodName.ToUpper())
                    {
                        case "GETFUELRECORDS":
                            result = GetFuelRecords();
                            break;
                        case "GETFUELRECORDCHANGEHISTORY":
                            result = GetFuelRecordChangeHistory();
                            break;
                        case "SAVEFUELRECORD":
                            result = SaveFuelRecord();
                            break;
                        case "DELETEFUELRECORD":
                            result = DeleteFuelRecord();
                            break;
                        case "GETFUELTYPES":
                            result = GetFuelTypes();
                            break;
                        case "GETFUELRECORDCOMMENTS":
                            result = GetFuelRecordComments();
                            break;
                        case "ADDFUELRECORDCOMMENT":
                            result = AddFuelRecordComment();
                            break;
                        case "GETATTACHMENTS":
                            result = GetAttachments();
                            break;
                        case "ADDATTACHMENT":
                            result = AddAttachment();
                            break;
                        case "DELETEATTACHMENT":
                            result = DeleteAttachment();
                            break;

                        // Unknown names also leave result null and produce a JSON null response.
                        default:
                            break;
                    }
                }

            }
            catch (System.Threading.ThreadAbortException)
            {
                // A ThreadAbortException, which ASP.NET raises for Response.End or Redirect, is
                // rethrown so it ends the request without being logged as an error.
                throw;
            }
            catch (Exception ex)
            {
                // The log source joins the raw method name, as given, onto the prefix: input
                // "getFuelTypes" logs as "FuelRecordsBasePagegetFuelTypes". Result stays null, so
                // the client receives a JSON null.
                SystemParams.WriteLog("error", "FuelRecordsBasePage" + methodName, ex.Message, ex.ToString());
            }
            string json = JsonConvert.SerializeObject(result);
            Response.Write(json);
            // Ending the response here keeps any page markup from being appended after the JSON.
            Response.End();
        }

        private object GetFuelRecords()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string viewData = Request.Form["ClientData"];
                    // ClientData holds five fields split on this separator character: machine id,
                    // from date, to date, keyword, asset id. With fewer than five fields the
                    // indexing throws, and the exception message is returned.
                    string[] temp = viewData.Split('ª');
                    string strMachineId = HttpUtility.HtmlDecode(temp[0]);
                    string strFrom = HttpUtility.HtmlDecode(temp[1]);
                    string strTo = HttpUtility.HtmlDecode(temp[2]);
                    string strKeyWord = HttpUtility.HtmlDecode(temp[3]);
                    string strAssetID = HttpUtility.HtmlDecode(temp[4]);
                    long assetid = 0;
                    // A failed or empty parse leaves assetid at 0, which turns the asset filter
                    // below off.
                    Int64.TryParse(strAssetID, out assetid);

                    DateTime from = Helper.DBMinDateTime;
                    DateTime to = DateTime.MaxValue;
                    // A failed TryParse sets its out value to DateTime.MinValue, so the fallbacks
                    // are reassigned explicitly. An empty from and an empty to give the range
                    // Helper.DBMinDateTime to DateTime.MaxValue.
                    if (!DateTime.TryParse(strFrom, out from))
                        from = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(strTo, out to))
                        to = DateTime.MaxValue;

                    FuelManagementClient client = CreateClient<FuelManagementClient>();
                    // An empty or non-numeric machine id makes Convert.ToInt64 throw, and the
                    // catch returns that message as the response.
                    Zenlanix.Fleet.Services.AssetHealth.FuelRecord[] records2 = client.GetFuelRecords(
                        SystemParams.CompanyID, 
                        (Convert.ToInt64(strMachineId)), from, to, strKeyWord);

                    // The asset filter runs in memory on the service result. For example, an asset
                    // field of "42" keeps only records whose AssetID is 42, while 0 or a negative
                    // value keeps all records.
                    if (assetid > 0)
                        records2 = records2.Where(m => m.AssetID == assetid).ToArray();

                    List<FuelRecordInfo> list = new List<FuelRecordInfo>();
                    foreach (var item in records2)
                    {
                        var item2 = new FuelRecordInfo();
                        Helper.CloneProperty(item2, item);
                        // TransactionLocalDate is assigned separately after Helper.CloneProperty.
                        item2.TransactionLocalDate = item.TransactionLocalDate;
                        list.Add(item2);
                    }
                    return list.ToArray();
                }
                return new FuelRecordInfo[0];
            }
            catch (Exception ex) { AddLog("ERROR", "FuelRecordBasePage.GetFuelRecords", ex.Message, ex.ToString()); return ex.Message; }
        }

        private object GetFuelRecordChangeHistory()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string viewData = Request.Form["ClientData"];
                    // Here ClientData is only the fuel record id, and a non-numeric value makes
                    // Convert.ToInt64 throw.
                    long fuelRecordId = Convert.ToInt64(HttpUtility.HtmlDecode(viewData));

                    FuelManagementClient client = CreateClient<Zenlanix.Fleet.Services.AssetHealth.FuelManagementClient>();
                    FuelRecordAuditInfo[] records2 = client.GetFuelRecordAuditItems(
                        SystemParams.CompanyID, fuelRecordId);

                    List<FuelRecordAuditItem> list = new List<FuelRecordAuditItem>();
                    foreach (var item in records2)
                    {
                        var item2 = new FuelRecordAuditItem();
                        Helper.CloneProperty(item2, item);
                        item2.TransactionLocalDate = item.TransactionLocalDate;
                        list.Add(item2);
                    }
                    return list.ToArray();
                }
                return new WeltaVex.Contractor.Maintenance.FuelRecordInfo[0]; ;
            }
            catch (Exception ex) { AddLog("ERROR", "FuelRecordBasePage.GetFuelRecordChangeHistory", ex.Message, ex.ToString()); return ex.Message; }
        }

        private object SaveFuelRecord()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    // Request.Params searches the query string, form, cookies and server
                    // variables, while the other handlers read only Request.Form. The decoded
                    // value is a JSON FuelRecordInfo.
                    string viewData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    FuelRecordInfo info = JsonConvert.DeserializeObject<FuelRecordInfo>(viewData);

                    Zenlanix.Fleet.Services.AssetHealth.FuelRecord record = new Zenlanix.Fleet.Services.AssetHealth.FuelRecord();
                    Helper.CloneProperty(record, info);
                    long id = record.FuelID;
                    // A FuelID of -1 marks a new record. The id returned is the one on the record
                    // that AddNewFuelRecord gives back; for example, sending -1 and getting back
                    // FuelID 812 returns 812. Any other FuelID is updated in place and echoed back
                    // unchanged.
                    if (record.FuelID == -1)
                    {
                        var record2 = CreateClient<FuelManagementClient>().AddNewFuelRecord(SystemParams.CompanyID, record, session.User.UID);
                        id = record2.FuelID;
                    }
                    else
                        CreateClient<FuelManagementClient>().UpdateFuelRecord(SystemParams.CompanyID, record, session.User.UID);

                    return id;
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                // Failures here are not logged; only the message reaches the client.
                return ex.Message;
            }
        }

        private object DeleteFuelRecord()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string viewData = Request.Form["ClientData"];
                    // ClientData is the fuel record id to delete. The current user's UID is passed
                    // along with it.
                    long id = Convert.ToInt64(HttpUtility.HtmlDecode(viewData));
                    CreateClient<FuelManagementClient>().DeleteFuelRecord(SystemParams.CompanyID, id, session.User.UID);

                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object GetFuelTypes()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    // The three common fuel types go first, in a fixed order, followed by the rest
                    // alphabetically. For example, Diesel #1, Diesel #2, Propane, Unleaded Plus
                    // and Unleaded Regular become Unleaded Regular, Unleaded Plus, Diesel #1,
                    // Diesel #2, Propane.
                    var newList = FuelManagementClient.FuelTypes.OrderBy(m => m.Value).ToList();
                    var unLeaded = newList.FirstOrDefault(m => m.Value == "Unleaded Regular");
                    var plus = newList.FirstOrDefault(m => m.Value == "Unleaded Plus");
                    var diesel1 = newList.FirstOrDefault(m => m.Value == "Diesel #1");
                    // When one of the three named values is absent, FirstOrDefault yields null,
                    // Remove removes nothing, and a null entry is inserted at that position.
                    newList.Remove(unLeaded);
                    newList.Remove(plus);
                    newList.Remove(diesel1);
                    newList = newList.OrderBy(m => m.Value).ToList();
                    newList.Insert(0, unLeaded);
                    newList.Insert(1, plus);
                    newList.Insert(2, diesel1);
                    return newList.ToArray();
                }
                return new Zenlanix.ServiceModel.StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "FuelRecordBasePage.GetFuelTypes", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        private object GetFuelRecordComments()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    // The id is passed to the comment service as received, without HTML decoding.
                    string id = Request.Form["ClientData"];

                    var dc = CreateClient<DocCommentProvider>();
                    var comments = dc.GetComments(SystemParams.CompanyID, "FuelRecord", id);
                    List<CommentItem> list = new List<CommentItem>();
                    foreach (var item in comments)
                    {
                        var item2 = new CommentItem();
                        Helper.CloneProperty(item2, item);
                        list.Add(item2);
                    }

                    return list.ToArray();
                }
                return new CommentItem[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object AddFuelRecordComment()
        {
            try
            {
                // This handler checks GetCurrentUser rather than the login session and passes that
                // user's IID as the comment author.
                var session = GetCurrentUser();
                if (session != null)
                {
                    string viewData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    // ClientData is a JSON string array of record id and message text. An array
                    // with fewer than two elements throws, and that message is returned.
                    string[] p = JsonConvert.DeserializeObject<string[]>(viewData);
                    string id = p[0];
                    string message = p[1];

                    DocCommentProvider client = CreateClient<Zenlanix.Fleet.Services.DocCommentProvider>();
                    client.SubmitComment(SystemParams.CompanyID, session.IID, "FuelRecord", id.ToString(), message, false);
                }

                // The empty string is returned whether or not a user was found.
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object GetAttachments()
        {
            try
            {
                if (GetCurrentLoginSession() != null)
                {
                    string id = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    AttachmentProvider client = CreateClient<Zenlanix.Fleet.Services.AttachmentProvider>();
                    var items = client.GetAttachmentItems(SystemParams.CompanyID, "FuelRecord", id);
                    // A null or empty result from the service becomes an empty array, so the
                    // client always receives a JSON array on success.
                    if (items == null || items.Length == 0)
                        return new AttachmentItemClient[0];

                    List<AttachmentItemClient> list = new List<AttachmentItemClient>();
                    foreach (var item in items)
                    {
                        var item2 = new AttachmentItemClient();
                        Helper.CloneProperty(item2, item);
                        list.Add(item2);
                    }

                    // Attachments are returned in ascending AddedOn order.
                    return list.OrderBy(m => m.AddedOn).ToArray();
                }
                return new AttachmentItemClient[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object AddAttachment()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string id = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    HttpPostedFile file = null; byte[] data = null;
                    // Only the first uploaded file is used. With no file, an empty file name and
                    // null data are still passed to AddAttachment.
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        data = ConvertFile2bytes(file);
                    }
                    string fileName = (file == null) ? "" : file.FileName;

                    AttachmentProvider client = CreateClient<Zenlanix.Fleet.Services.AttachmentProvider>();
                    var id2 = client.AddAttachment(SystemParams.CompanyID, "FuelRecord", id, fileName, "", data);

                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object DeleteAttachment()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {
                    string id = HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    // ClientData here is the attachment id. long.Parse throws on empty or
                    // non-numeric input, and the message is returned.
                    CreateClient<Zenlanix.Fleet.Services.AttachmentProvider>().DeleteAttachment(SystemParams.CompanyID, long.Parse(id));
                    return "OK";
                }
                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }

    /// <summary>
    /// This is the attachment shape sent to the client. GetAttachments fills it from the service
    /// items through Helper.CloneProperty.
    /// </summary>
    public class AttachmentItemClient : AttachmentItem
    {
        public string AddedOnStr
        {
            // AddedOnStr exposes AddedOn as text, so the JSON carries a ready-made string
            // alongside the original value.
            get { return this.AddedOn.ToString(); }
        }
        public byte[] FileData { get; set; }
    }
}
