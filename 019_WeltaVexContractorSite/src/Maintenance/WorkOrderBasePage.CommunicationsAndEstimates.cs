/*
 * Handlers for a work order's internal and customer messages, inspection links, history and
 * estimates. Each reads its input from the request's form or params, returns early when there is
 * no current user or login session, and calls WorkOrderProvider or AssetInspectClient with
 * SystemParams.CompanyID. Service results are copied into client item types with
 * Helper.CloneProperty before being returned. An empty string or a result object means success,
 * while caught exceptions come back as their message text. AddWorkOrderCommunication and
 * PublishEstimateToCustomer share the same attachment rules: only the first uploaded file is used,
 * a stored attachment is the fallback, and MaxAttachmentSize caps what may be sent.
 */
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.Inspection;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Standard;
using WeltaVex.Contractor.Assets;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.Users;
using WeltaVex.Contractor.Inspect;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using StringKeyValue = Zenlanix.ServiceModel.StringKeyValue;

namespace WeltaVex.Contractor.Site.Maintenance
{
	public partial class WorkOrderBasePage : ContractorBasePage
	{
		/// <summary>
		/// Sends an internal text message on a work order with an optional single file, returning
		/// an empty string when done or the exception message if reading the input fails.
		/// </summary>
		private object SendInternalComments()
		{
			try
			{
				var user = GetCurrentUser();
				// With no signed-in user nothing is sent, and the empty string looks the same as
				// success to the caller.
				if (user == null) return "";

                var workorderId = Convert.ToInt64(Request.Form["WorkorderId"]);
                var comment = HttpUtility.UrlDecode(Request.Form["Comment"]);
                var Emails = Request.Form["Emails"];
                var Phones = Request.Form["Phones"];
				StringKeyValue[] EmailValue = null;
				StringKeyValue[] PhoneValue = null;
                // Emails and Phones are JSON arrays of key/value entries; a missing or empty field
                // leaves its array null.
                if (!string.IsNullOrEmpty(Emails))
                {
                    EmailValue = Newtonsoft.Json.JsonConvert.DeserializeObject<StringKeyValue[]>(Emails);
                }
                if (!string.IsNullOrEmpty(Phones))
                {
                    PhoneValue = Newtonsoft.Json.JsonConvert.DeserializeObject<StringKeyValue[]>(Phones);
                }

                string fileName = null;
                byte[] fileData = null;
                // The loop breaks after its first pass, so only Request.Files[0] is read even when
                // several files are posted.
                if (Request.Files.Count > 0)
                {
                    for (var i = 0; i < Request.Files.Count; i++)
                    {
                        var file = Request.Files[i];
                        fileName = file.FileName;
                        fileData = ConvertFile2bytes(file);
                        break;
                    }
                }

                string[] ids = null;
                string outs = null;

				// Recipients are built only when both lists arrived. If either is missing, ids and
				// outs stay null and the message below is still sent with them.
				if (EmailValue != null && PhoneValue != null)
				{
					var client = CreateClient<WorkOrderProvider>();
                    var workorder = client.GetWorkOrderInfo(SystemParams.CompanyID, workorderId);

                    var language = GetLanguageCookie();
                    var subject = SystemParams.GetTextByKey(language, "P_WO_INTERNALCOMMUNICATIONADDED", "Internal communication added");
                    var wonum = workorder.WorkOrderNumber;
                    // A blank work order number falls back to the id, so work order 123 gives "WO
                    // 123" and the subject "WO 123: Internal communication added" in the default
                    // text.
                    if (string.IsNullOrWhiteSpace(wonum)) wonum = string.Format("WO {0}", workorderId);

                    subject = string.Format("{0}: {1}", wonum, subject);
					// Email entries come first, then phone entries. With one email valued "E1" and
					// one phone valued "P1", outs becomes "E1;P1" and ids holds their Tag1 values
					// in the same order.
					var l = new List<StringKeyValue>();
					l.AddRange(EmailValue);
					l.AddRange(PhoneValue);
					var displayNumbers = l.Select(m => m.Value).ToArray();
					ids = l.Select(m => m.Tag1).ToArray();
					outs = string.Join(";", displayNumbers);
				}
                // A failed send is logged and swallowed, so the method still returns an empty
                // string.
                try
                {
                    var client = CreateClient<WorkOrderProvider>();
                    client.SendInternalTextMessage(SystemParams.CompanyID, workorderId, outs, ids, comment, false, fileName, fileData);
                }
                catch (Exception eexx)
                {
                    AddLog("ERROR", "WorkOrderBasePage.SendInternalComments.SendTextMessage", eexx.Message, eexx.ToString());
                }
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Lists the text messages of the work order whose id is posted as ClientData. Without a
		/// login session it returns an empty array.
		/// </summary>
		private object GetCommunications()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Form["ClientData"];
					var client = CreateClient<WorkOrderProvider>();
					// A non-numeric ClientData throws here and is returned as the error message
					// after being logged.
					var textMessages = client.GetTextMessages(SystemParams.CompanyID, Convert.ToInt64(ClientData));
					var list = new List<TextMessageClient>();
					foreach (var msg1 in textMessages)
					{
						var msg = new TextMessageClient();
						Helper.CloneProperty(msg, msg1);
						// Participants are appended into the new message's own list separately
						// from the property copy on the line above.
						msg.Participator.AddRange(msg1.Participator);
						list.Add(msg);
					}
					return list.ToArray();
				}
				return new TextMessageClient[0];
			}
			catch (Exception ex)
			{
				AddLog("ERROR", "WorkOrderBasePage.GetCommunications", ex.Message, ex.ToString());
				return ex.Message;
			}
		}

		/// <summary>
		/// Sends a work order message to chosen users, with either an uploaded file or a stored
		/// attachment. It returns an empty string on success or when not allowed, and the size
		/// warning text when the file is too large.
		/// </summary>
		private object AddWorkOrderCommunication()
		{
			try
			{
				var user = GetCurrentUser();
                if (user == null) return "";

                var isCompanyHasContact = SystemParams.HasLicense("CustomerRecord");
                var initCustomerContract = CheckRight(SystemParams.CompanyID, ProductRights.CustomerInfoViewDlg, Permissions.advanced);
                var hasContact = isCompanyHasContact && initCustomerContract;
                // Sending requires the CustomerRecord license together with the advanced
                // AccessChat right. Without both, the method returns an empty string and sends
                // nothing.
                var canSendContactMessage = isCompanyHasContact && CheckRight(SystemParams.CompanyID, ProductRights.AccessChat, Permissions.advanced);
                if (!canSendContactMessage) return "";

                var workorderId = Convert.ToInt64(Request.Form["WorkorderId"]);
                // PMEmails holds the recipients, with Key as the user id and Value as the address.
                var pmUsers = JsonConvert.DeserializeObject<StringKeyValue[]>(Request.Form["PMEmails"]);
                var comment = HttpUtility.UrlDecode(Request.Form["Comment"]);
                var includeStatusLink = Request.Form["IncludeStatusLink"] == "1";
                var isAttachment = Request.Form["IsAttachment"] == "1";
                AttaDataInfo attaInfo = null;
                // AttaData is URL-decoded here, whereas PublishEstimateToCustomer HTML-decodes the
                // same field.
                string strAtta = HttpUtility.UrlDecode(Request.Params["AttaData"]);
                if (!string.IsNullOrWhiteSpace(strAtta)) attaInfo = JsonConvert.DeserializeObject<AttaDataInfo>(strAtta);

                string fileName = null;
                byte[] fileData = null;
                bool fileTooBig = false;
                // An uploaded file takes priority. The stored attachment named by AttaData is read
                // only when no file was posted.
                if (Request.Files.Count > 0)
                {
                    for (var i = 0; i < Request.Files.Count; i++)
                    {
                        var file = Request.Files[i];
                        fileName = file.FileName;
                        fileData = ConvertFile2bytes(file);
                        break;
                    }
                }
                else if (attaInfo != null)
                {
                    // The caption is preferred over the stored file name.
                    fileName = string.IsNullOrWhiteSpace(attaInfo.Caption) ? attaInfo.FileName : attaInfo.Caption;
                    var fileInfo = GetAttachmentContent(attaInfo.AttaType, attaInfo.Id);
                    if (fileInfo != null)
                    {
                        // The returned file type is appended when the name does not already end
                        // with it, so a caption "Report" with type ".pdf" becomes "Report.pdf".
                        if (!fileName.EndsWith(fileInfo.Item1)) fileName += fileInfo.Item1;
                        fileData = fileInfo.Item2;
                    }
                    // Only a stored attachment flagged by IsAttachment="1" is checked against
                    // MaxAttachmentSize. An uploaded file is not size-checked in this method.
                    if (isAttachment)
                    {
                        if (fileData != null && fileData.Length > MaxAttachmentSize)
                        {
                            fileTooBig = true;
                        }
                    }
                }
                var language = GetLanguageCookie();
                if (fileTooBig)
                {
                    return SystemParams.GetTextByKey(language, "P_WO_ATTACHMENTSIZEEXCEEDSTHEMAXIMUMTIPS", "Attachment size exceeds the maximum allowed to be sent (1.2MB).");
                }
				
                var client = CreateClient<WorkOrderProvider>();
				// With no recipients nothing is sent and the method returns an empty string.
				if (pmUsers != null && pmUsers.Length > 0)
				{
					// Recipients with keys "7" and "9" give uid "7;9", and their values go in the
					// same order as the address array.
					var uids = pmUsers.Select(m => m.Key).ToArray();
					var emails = pmUsers.Select(m => m.Value).ToArray();
					var uid = string.Join(";", uids);
                    try
                    {
                        client.SendTextMessage(SystemParams.CompanyID, workorderId, uid, emails, comment, includeStatusLink, fileName, fileData);
                    }
                    catch (BusinessException bex)
                    {
                        AddLog("ERROR", "WorkOrderBasePage.AddWorkOrderCommunication.SendTextMessage", bex.Message, bex.ToString());
                        // Business error code 101 is answered with the attachment-size text. Any
                        // other failure is only logged, and the method still returns an empty
                        // string.
                        if (bex.ErrorCode == 101)
                        {
                            return SystemParams.GetTextByKey(language, "P_WO_ATTACHMENTSIZEEXCEEDSTHEMAXIMUMTIPS", "Attachment size exceeds the maximum allowed to be sent (1.2MB).");
                        }
                    }
                    catch (Exception eexx)
                    {
                        AddLog("ERROR", "WorkOrderBasePage.AddWorkOrderCommunication.SendTextMessage", eexx.Message, eexx.ToString());
                    }
				}
                return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Loads a stored attachment's bytes and file type, choosing the source by the at code. The
		/// result is always a tuple, never null. It holds (null, null) when a numeric id does not
		/// parse, when the code is unknown, or when the service returns nothing.
		/// </summary>
		private Tuple<string, byte[]> GetAttachmentContent(string at, string attaid)
		{
            //1 = AssetAttachment
            //2 = WorkOrderAttachment
            //3 = inspection media
            byte[] bytes = null;
            string fileType = null;
			if (at == "1" || at == "2")
            {
                long refid = 0;
                // Codes "1" and "2" need a numeric id, so an id like "abc" yields (null, null)
                // without calling the service.
                if (!long.TryParse(attaid, out refid)) return new Tuple<string, byte[]>(null, null);
                // The provider is built from the current login session's id, so a login session is
                // needed here.
                var provider = FleetServiceClientHelper.CreateClient<WorkOrderProvider>(SystemParams.CompanyID, GetCurrentLoginSession().SessionID);
                Tuple<string, byte[]> fileInfo = null;
                if (at == "1")
                {
                    fileInfo = provider.GetAssetAttachmentData(SystemParams.CompanyID, refid);
                }
                else
                {
                    fileInfo = provider.GetWorkOrderAttachmentData(SystemParams.CompanyID, refid);
                }
                if (fileInfo != null)
                {
                    bytes = fileInfo.Item2;
                    fileType = fileInfo.Item1;
                }
			}
            else if (at == "3")
            {
                var client = FleetServiceClientHelper.CreateClient<AssetInspectClient>(SystemParams.CompanyID, GetCurrentLoginSession().SessionID);
                // Inspection media is looked up with the raw string id, which is not parsed.
                var mi = client.DownloadMediaContent(SystemParams.CompanyID, attaid);
                if (mi != null)
                {
                    bytes = mi.Content;
                    fileType = mi.FileType;
                }
			}
            // Item1 is the file type and Item2 the content, matching the order of the provider's
            // tuples above.
            return new Tuple<string, byte[]>(fileType, bytes);
		}

		/// <summary>
		/// Returns the inspection items for an inspection together with the asset's work orders.
		/// The result has the shape { InspectionID, Items }, or { Code = -1, Items } when there is
		/// no login session.
		/// </summary>
		private object GetWOInspectItems()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Form["ClientData"];
					// ClientData is a JSON array of [inspection id, asset id]. An unparseable
					// entry leaves that id at 0 instead of failing.
					string[] json = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(ClientData);
                    long inspectionId = 0;
                    long assetId = 0;
                    long.TryParse(json[0], out inspectionId);
                    long.TryParse(json[1], out assetId);
					var client = CreateClient<WorkOrderProvider>();
					var items = client.GetWOInspectItems(SystemParams.CompanyID, inspectionId);
					if (items == null || items.Length == 0)
						return new
						{
							InspectionID = inspectionId,
							Items = new AssetInspectItem[0]
						};
					var list = new List<AssetInspectInfo>();
					foreach (var ai in items)
					{
						var inspectInfo = new AssetInspectInfo();
						Helper.CloneProperty(inspectInfo, ai);
						list.Add(inspectInfo);
					}
					// The asset's work orders are attached only to the first item of the list.
					if (list.Count > 0)
					{
                        var wos = client.GetWorkOrderItemsByAsset(SystemParams.CompanyID, assetId);
                        // Open orders sort before completed ones because true ranks above false,
                        // and each group then sorts by number. Open B and C with completed A gives
                        // B, C, A.
                        wos = wos.OrderByDescending(w => !w.Completed).ThenBy(w => w.WorkOrderNumber).ToArray();
						list[0].WorkOrders = wos;
					}
					return new
					{
						InspectionID = inspectionId,
						Items = list.ToArray()
					};
				}
				return new
				{
					Code = -1,
					Items = new AssetInspectItem[0]
				};
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Links an inspection defect to a work order. It returns an empty array on success and
		/// FailedResult without a login session.
		/// </summary>
		private object UpdateInspectionWorkOrder()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Params["ClientData"];
					// inspection Number, defect id, work order id
					string[] json = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(ClientData);
					var inspectionNo = json[0];
					long defectId = 0;
					long workorderId = 0;
					long.TryParse(json[1], out defectId);
					long.TryParse(json[2], out workorderId);
					var client = CreateClient<AssetInspectClient>();
					client.UpdateInspectionWorkOrder(SystemParams.CompanyID, inspectionNo, defectId, workorderId);
					return new string[0];
				}
				return FailedResult;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Without a login session, this method and the two lookups below return null rather than
		/// an empty list.
		/// </summary>
		private object GetWorkOrderTypes()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					var client = CreateClient<WorkOrderProvider>();
					return client.GetWorkOrderTypes(SystemParams.CompanyID);
				}
				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		private object GetPartsStatuses()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					var client = CreateClient<WorkOrderProvider>();
					return client.GetPartsStatuses(SystemParams.CompanyID);
				}
				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		private object GetWorkOrderNumbers()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					var client = CreateClient<WorkOrderProvider>();
					return client.GetWorkOrderNumbers(SystemParams.CompanyID);
				}
				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Returns a work order's history entries within an optional date range, or an empty array
		/// when there are none or no login session.
		/// </summary>
		private object GetWorkOrderHistorys()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Params["ClientData"];
					// workorder id, startDate, endDate
					string[] json = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(ClientData);
					// The work order id is converted strictly, so a bad value throws and its
					// message is returned.
					var workorderId = Convert.ToInt64(json[0]);
                    var startDate = Helper.DBMinDateTime;
                    var endDate = DateTime.MaxValue;
                    // A date that fails to parse opens that end of the range: the start becomes
                    // Helper.DBMinDateTime and the end becomes DateTime.MaxValue.
                    if (!DateTime.TryParse(json[1], out startDate)) startDate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(json[2], out endDate)) endDate = DateTime.MaxValue;
                    var client = CreateClient<WorkOrderProvider>();
                    var historys = client.GetWorkOrderHistorys(SystemParams.CompanyID, workorderId, startDate, endDate, "");
					if (historys == null || historys.Length == 0) return new WorkOrderHistoryItem[0];
					var list = new List<WorkOrderHistoryItem>();
					foreach (var ai in historys)
					{
						var historyItem = new WorkOrderHistoryItem();
						Helper.CloneProperty(historyItem, ai);
						list.Add(historyItem);
					}
					return list.ToArray();
				}
				return new WorkOrderHistoryItem[0];
			}
			catch (Exception ex)
			{
                return ex.Message;
			}
		}

		/// <summary>
		/// Returns { WorkorderID, Estimates } for the work order id in ClientData, attaching each
		/// estimate's files. Without a login session the result is { Code = -1, Estimates }.
		/// </summary>
		private object GetWorkOrderEstimates()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Form["ClientData"];
					var workorderId = Convert.ToInt64(HttpUtility.HtmlDecode(ClientData));
					var client = CreateClient<WorkOrderProvider>();
					var estimates = client.GetWorkOrderEstimates(SystemParams.CompanyID, workorderId);
					if (estimates == null || estimates.Length == 0)
						return new { WorkorderID = workorderId, Estimates = new WorkOrderEstimateItem[0] };
					var list = new List<WorkOrderEstimateItem>();
					foreach (var ai in estimates)
					{
						var ei = new WorkOrderEstimateItem();
						Helper.CloneProperty(ei, ai);

						// Attachments are fetched with one service call per estimate. When an
						// estimate has none, its Attachments keep whatever the property copy set.
						var attas = client.GetWorkOrderEstimateAttachments(SystemParams.CompanyID, ei.Id);
                        if (attas != null && attas.Length > 0)
                        {
                            var ais = new List<WorkOrderAttachmentItem>();
                            foreach (var a in attas)
                            {
                                var ai1 = new WorkOrderAttachmentItem();
                                Helper.CloneProperty(ai1, a);
                                ais.Add(ai1);
                            }
                            ei.Attachments = ais.ToArray();
                        }
                        list.Add(ei);
					}
					return new { WorkorderID = workorderId, Estimates = list.ToArray() };
				}
				return new { Code = -1, Estimates = new WorkOrderEstimateItem[0] };
			}
			catch (Exception ex)
			{
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderEstimates", ex.Message, ex.ToString());
                return ex.Message;
			}
		}

		/// <summary>
		/// Saves an estimate posted as HTML-encoded JSON and returns its id, or FailedResult
		/// without a login session.
		/// </summary>
		private object SaveWorkOrderEstimate()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Form["ClientData"];
                    ClientData = HttpUtility.HtmlDecode(ClientData);
                    var estimate = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkOrderEstimateInfo>(ClientData);
                    // An id of -1 marks a new estimate, so the id assigned by the service replaces
                    // it in the returned value. Any other id updates the existing estimate.
                    if (estimate.Id == -1)
                    {
                        estimate.Id = CreateClient<WorkOrderProvider>().AddNewWorkOrderEstimate(SystemParams.CompanyID, estimate);
                    }
                    else
                    {
                        CreateClient<WorkOrderProvider>().UpdateWorkOrderEstimate(SystemParams.CompanyID, estimate);
					}
					return estimate.Id;
				}
				return FailedResult;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

        /// <summary>
        /// Publishes an estimate to the customer and can message chosen customer users with a file.
        /// It returns an empty string on success and also when there is no login session.
        /// </summary>
        private object PublishEstimateToCustomer()
        {
            try
            {
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    string ClientData = Request.Params["ClientData"];
                    ClientData = HttpUtility.HtmlDecode(ClientData);
                    // ClientData is a JSON array of [estimate id, work order id, customer users
                    // JSON, comment, "1" to include the status link]. A shorter array throws and
                    // its message is returned.
                    var jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(ClientData);
                    var estimateId = Convert.ToInt64(jsonData[0]);
                    var workorderId = Convert.ToInt64(jsonData[1]);
                    var customerUsers = JsonConvert.DeserializeObject<StringKeyValue[]>(jsonData[2]);
                    var comment = jsonData[3];
                    var includeStatusLink = jsonData[4] == "1";

                    AttaDataInfo attaInfo = null;
                    string strAtta = HttpUtility.HtmlDecode(Request.Params["AttaData"]);
                    if (!string.IsNullOrWhiteSpace(strAtta)) attaInfo = JsonConvert.DeserializeObject<AttaDataInfo>(strAtta);

                    var provider = CreateClient<WorkOrderProvider>();
                    string fileName = null;
                    byte[] fileData = null;
                    bool fileTooBig = false;
                    if (Request.Files.Count > 0)
                    {
                        for (var i = 0; i < Request.Files.Count; i++)
                        {
                            var file = Request.Files[i];
                            fileName = file.FileName;
                            fileData = ConvertFile2bytes(file);
                            // An uploaded file is size-checked unless its content type starts with
                            // "image/". A missing content type counts as not an image.
                            if (file.ContentType?.StartsWith("image/") != true && fileData.Length > MaxAttachmentSize)
                            {
                                fileTooBig = true;
                            }
                            break;
                        }
                    }
                    else if (attaInfo != null)
                    {
                        fileName = string.IsNullOrWhiteSpace(attaInfo.Caption) ? attaInfo.FileName : attaInfo.Caption;
                        // A stored attachment is read from the estimate's attachments, not through
                        // GetAttachmentContent, and is always size-checked.
                        var fileInfo = provider.GetWorkOrderEstimateAttachmentData(SystemParams.CompanyID, attaInfo.Id);
                        if (fileInfo != null)
                        {
                            if (!fileName.EndsWith(fileInfo.Item1)) fileName += fileInfo.Item1;
                            fileData = fileInfo.Item2;
                            if (fileData != null && fileData.Length > MaxAttachmentSize)
                            {
                                fileTooBig = true;
                            }
                        }
                    }

                    var language = GetLanguageCookie();
                    // The size check runs before publishing, so an oversized file stops the
                    // estimate from being published at all.
                    if (fileTooBig)
                    {
                        return SystemParams.GetTextByKey(language, "P_WO_ATTACHMENTSIZEEXCEEDSTHEMAXIMUMTIPS", "Attachment size exceeds the maximum allowed to be sent (1.2MB).");
                    }
                    // Publishing happens before messaging. A failed message afterwards is logged
                    // but does not undo the publish.
                    provider.PublishEstimateToCustomer(SystemParams.CompanyID, estimateId);

                    if (customerUsers != null && customerUsers.Length > 0)
                    {
                        var uids = customerUsers.Select(m => m.Key).ToArray();
                        var emails = customerUsers.Select(m => m.Value).ToArray();
                        var uid = string.Join(";", uids);
                        try
                        {
                            provider.SendTextMessage(SystemParams.CompanyID, workorderId, uid, emails, comment, includeStatusLink, fileName, fileData);
                        }
                        catch (BusinessException bex)
                        {
                            AddLog("ERROR", "WorkOrderBasePage.PublishEstimateToCustomer.SendTextMessage", bex.Message, bex.ToString());
                            // Error code 101 maps to the attachment-size text, as in
                            // AddWorkOrderCommunication. Other errors return an empty string after
                            // logging.
                            if (bex.ErrorCode == 101)
                            {
                                return SystemParams.GetTextByKey(language, "P_WO_ATTACHMENTSIZEEXCEEDSTHEMAXIMUMTIPS", "Attachment size exceeds the maximum allowed to be sent (1.2MB).");
                            }
                        }
                        catch (Exception eexx)
                        {
                            AddLog("ERROR", "WorkOrderBasePage.PublishEstimateToCustomer.SendTextMessage", eexx.Message, eexx.ToString());
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sets whether an estimate is visible to the customer. ClientData is [estimate id, flag],
        /// and the flag is read with Helper.IsTrue.
        /// </summary>
        private object UpdateWOEstimateVisibleToCustomer()
        {
            try
            {
                var login = GetCurrentLoginSession();
                if (login != null)
                {
                    string ClientData = Request.Params["ClientData"];
                    ClientData = HttpUtility.HtmlDecode(ClientData);
                    var jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(ClientData);
                    var estimateId = Convert.ToInt64(jsonData[0]);
                    var visibleToCustomer = Helper.IsTrue(jsonData[1]);
                    var client = CreateClient<WorkOrderProvider>();
                    client.UpdateWOEstimateVisibleToCustomer(SystemParams.CompanyID, estimateId, visibleToCustomer);
                }
                // The empty string comes back whether or not a login session existed.
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

		/// <summary>
		/// Deletes the estimate whose id is posted as HTML-encoded ClientData, returning OkResult
		/// or FailedResult.
		/// </summary>
		private object DeleteWorkOrderEstimate()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Form["ClientData"];
					var estimateId = Convert.ToInt64(HttpUtility.HtmlDecode(ClientData));
					CreateClient<WorkOrderProvider>().DeleteWorkOrderEstimate(SystemParams.CompanyID, estimateId);
					return OkResult;
				}
				return FailedResult;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Revokes an estimate using the same input and result rules as DeleteWorkOrderEstimate.
		/// </summary>
		private object RevokeWorkOrderEstimate()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Form["ClientData"];
					var estimateId = Convert.ToInt64(HttpUtility.HtmlDecode(ClientData));
					CreateClient<WorkOrderProvider>().RevokeWorkOrderEstimate(SystemParams.CompanyID, estimateId);
					return OkResult;
				}
				return FailedResult;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Lists an estimate's attachments as client items, giving an empty array when there are
		/// none or no login session, and logging any failure before returning its message.
		/// </summary>
		private object GetEstimateAttachment()
		{
			try
			{
				var login = GetCurrentLoginSession();
				if (login != null)
				{
					string ClientData = Request.Form["ClientData"];
					var estimateId = Convert.ToInt64(HttpUtility.HtmlDecode(ClientData));
					var client = CreateClient<WorkOrderProvider>();
					var attachments = client.GetWorkOrderEstimateAttachments(SystemParams.CompanyID, estimateId);
					if (attachments == null || attachments.Length == 0) return new WorkOrderAttachmentItem[0];
					var list = new List<WorkOrderAttachmentItem>();
					foreach (var ai in attachments)
					{
						var attaItem = new WorkOrderAttachmentItem();
						Helper.CloneProperty(attaItem, ai);
						list.Add(attaItem);
					}
					return list.ToArray();
				}
				return new WorkOrderAttachmentItem[0];
			}
			catch (Exception ex)
			{
                AddLog("ERROR", "WorkOrderBasePage.GetEstimateAttachment", ex.Message, ex.ToString());
                return ex.Message;
			}
		}
	}
}
