/*
 * Server-side request handlers for the work-order page cover job sites, active users, inspection
 * templates, segments, attachments and work-order statuses. Each handler first checks for a
 * logged-in session or user. It then reads the posted "ClientData" form field, HTML-decodes it,
 * and parses it as a plain number, a JSON string array or a JSON object. The parsed values go to a
 * service client from CreateClient<T>, scoped to SystemParams.CompanyID, and the handler returns a
 * plain value, an array, an anonymous object, OkResult or FailedResult. Every handler catches
 * exceptions and returns the exception message text in place of its normal result, so callers must
 * tell an error string apart from data.
 */
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.Inspection;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.User;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.Maintenance;
using WeltaVex.Contractor.MapView;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using ContactTypes = Zenlanix.Fleet.Services.User.ContactTypes;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public partial class WorkOrderBasePage : ContractorBasePage
    {
        /// <summary>
        /// Builds a list of job sites that carries only ID and Name for each. Without a session it
        /// returns a new, empty SegmentClient rather than a list, so callers get a different shape
        /// in that case. On failure it logs the error and returns the message text.
        /// </summary>
        private Object GetJobsites()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // The empty string and false are passed through to the provider unchanged; the
                    // full job site items are fetched and then trimmed to ID and Name below.
                    var jobsites = CreateClient<JobSiteProvider>().GetJobSiteItems(SystemParams.CompanyID, string.Empty, false);

                    var jsList = new List<JobSiteViewItem>();
                    foreach (var ji in jobsites)
                    {
                        var js = new JobSiteViewItem();
                        js.ID = ji.ID;
                        js.Name = ji.Name;
                        jsList.Add(js);
                    }

                    return jsList;
                }
                else return new SegmentClient();
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetJobsites", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the company's users as key/value pairs, with the UID as Key and the display name
        /// as Value. Without a session it returns an empty array.
        /// </summary>
        private Object GetSalespersons()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var allUsers = CreateClient<UserQueryClient>().GetUsersByCustomerID(SystemParams.CompanyID, string.Empty);

                    var userList = new List<StringKeyValue>();
                    foreach (var ui in allUsers)
                    {
                        // Inactive users are skipped, so the array holds active users only and can
                        // be shorter than the list the service returns.
                        if (!ui.Active) continue;

                        var sp = new StringKeyValue();
                        sp.Key = ui.UID;
                        sp.Value = ui.Name;
                        userList.Add(sp);
                    }

                    return userList.ToArray();
                }
                else return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetSalespersons", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns inspection templates as key/value pairs whose Key is the numeric template Id
        /// converted to text. The query is made on behalf of the logged-in user's UID. Errors are
        /// logged under the label "GetAssetTemplateItems".
        /// </summary>
        private Object GetInspectionTemplateItems()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // The three -1 arguments and the trailing 1 are passed to the client exactly
                    // as written.
                    var items = CreateClient<AssetInspectClient>().GetAssetTemplateItems(SystemParams.CompanyID, string.Empty, -1, -1, -1, loginSession.User.UID, 1);

                    var itList = new List<StringKeyValue>();
                    foreach (var it in items)
                    {
                        var sp = new StringKeyValue();
                        sp.Key = it.Id.ToString();
                        sp.Value = it.Name;
                        itList.Add(sp);
                    }

                    return itList.ToArray();
                }
                else return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetAssetTemplateItems", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Gathers everything a segment editor needs into one SegmentClient: users, job sites,
        /// components and segment types. It makes one call to the user store, one to the job site
        /// provider and two to a single WorkOrderProvider client.
        /// </summary>
        private Object GetSegmentDataSource()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var data = new SegmentClient();
                    data.Users = UserManagement.GetUsers(null, null);
                    // A null user list is replaced with an empty array so the client can loop over
                    // Users without a null check.
                    if (data.Users == null) data.Users = new WeltaVex.Contractor.Users.UserInfo[0];

                    var jobsites = CreateClient<JobSiteProvider>().GetJobSiteItems(SystemParams.CompanyID, string.Empty, false);

                    var jsList = new List<JobSiteViewItem>();
                    foreach (var ji in jobsites)
                    {
                        var js = new JobSiteViewItem();
                        js.ID = ji.ID;
                        js.Name = ji.Name;
                        jsList.Add(js);
                    }
                    data.JobSites = jsList.ToArray();
                    if (data.JobSites == null) data.JobSites = new JobSiteViewItem[0];

                    var wom = CreateClient<WorkOrderProvider>();
                    // Components are requested with 0 as the second argument, and that same call
                    // is made in GetSegmentDataSource1.
                    data.Components = wom.GetComponents(SystemParams.CompanyID, 0);
                    data.SegmentTypes = wom.GetSegmentTypes(SystemParams.CompanyID);
                    return data;
                }
                else return new SegmentClient();
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetSegmentDataSource", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// A lighter form of GetSegmentDataSource that fills only Components and SegmentTypes and
        /// leaves Users and JobSites unset. Its errors are logged under the "GetSegmentDataSource"
        /// label, so log entries from both methods carry the same source text.
        /// </summary>
        private Object GetSegmentDataSource1()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var data = new SegmentClient();

                    var wom = CreateClient<WorkOrderProvider>();
                    data.Components = wom.GetComponents(SystemParams.CompanyID, 0);
                    data.SegmentTypes = wom.GetSegmentTypes(SystemParams.CompanyID);
                    return data;
                }
                else return new SegmentClient();
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetSegmentDataSource", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the segments of one customer, wrapped with the customer ID that was requested so
        /// the client can match the reply to its request. Without a session CustomerID is -1 and
        /// the list is empty.
        /// </summary>
        private Object GetSegments()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    // ClientData is a bare number, not JSON. A missing field decodes to null, and
                    // Convert.ToInt64 turns that into 0. Non-numeric text throws, and the catch
                    // returns the message.
                    long customerId = Convert.ToInt64(HttpUtility.HtmlDecode(clientData));

                    var wom = CreateClient<WorkOrderProvider>();
                    var segments = wom.GetSegments(SystemParams.CompanyID, customerId);

                    // A null or empty service result gives an empty array rather than null, so the
                    // Segments field is always an array.
                    if (segments == null || segments.Length == 0) return new { CustomerID = customerId, Segments = new SegmentInfo[0] };

                    List<SegmentInfo> tmpList = new List<SegmentInfo>();
                    foreach (var segment in segments)
                    {
                        var cd = new SegmentInfo();
                        // CloneProperty copies the matching properties. The segment's Id is then
                        // copied into SegmentID by hand because the two types name their key
                        // differently.
                        Helper.CloneProperty(cd, segment);
                        cd.SegmentID = segment.Id;
                        tmpList.Add(cd);
                    }

                    return new { CustomerID = customerId, Segments = tmpList.ToArray() };
                }
                else return new { CustomerID = -1, Segments = new SegmentInfo[0] };
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetSegments", ex.Message, ex.ToString());

                return ex.Message;
            }
        }

        /// <summary>
        /// Creates or updates a segment from a JSON SegmentInfo and returns the segment's Id. For a
        /// new segment that Id is the one assigned by AddNewSegment. Errors return the message but
        /// are not logged.
        /// </summary>
        private Object SaveSegment()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var cd = JsonConvert.DeserializeObject<SegmentInfo>(clientData);
                    var wm = new WorkOrderSegmentInfo();
                    Helper.CloneProperty(wm, cd);
                    // SegmentID maps back onto Id, the reverse of the mapping in GetSegments, so
                    // the Id the client sent decides between insert and update.
                    wm.Id = cd.SegmentID;
                    // A completion date forces Completed to true. Without a date, Completed keeps
                    // whatever value was copied from the client, so it is not reset to false.
                    if (wm.CompletedDate.HasValue) wm.Completed = true;
                    // An Id of -1 marks a new segment. Any other value, including 0, is treated as
                    // an existing segment and updated.
                    if (wm.Id == -1)
                    {
                        wm.Id = CreateClient<WorkOrderProvider>().AddNewSegment(SystemParams.CompanyID, wm);
                    }
                    else
                    {
                        CreateClient<WorkOrderProvider>().UpdateSegment(SystemParams.CompanyID, wm);
                    }
                    return wm.Id;
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes a segment whose Id is sent as a bare integer in ClientData. The third argument
        /// to DeleteSegment is always an empty string.
        /// </summary>
        private Object DeleteSegment()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    // The value is read as a 32-bit integer, so an Id above Int32.MaxValue throws
                    // and the message is returned.
                    int usageId = Convert.ToInt32(HttpUtility.HtmlDecode(clientData));

                    CreateClient<WorkOrderProvider>().DeleteSegment(SystemParams.CompanyID, usageId, string.Empty);
                    return OkResult;
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns three separate attachment groups for a work order: documents of the asset, files
        /// attached to the work order, and media from its inspections. Each item is tagged with
        /// AttachmentType 1, 2 or 3 so the client can tell the groups apart. The reply echoes the
        /// work order Id. Without a session it returns null.
        /// </summary>
        private Object GetAttachments()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    var tmp = JsonConvert.DeserializeObject<string[]>(clientData); // Work Order Id, Asset Id
                    long workOrderId = -1;
                    // long.TryParse sets the out value to 0 when parsing fails, so the -1 start
                    // values do not survive bad input. Either way the > 0 checks below skip the
                    // lookup, and that group stays empty. An array with fewer than two elements
                    // throws, and the message is returned.
                    long.TryParse(tmp[0], out workOrderId);
                    long assetId = -1;
                    long.TryParse(tmp[1], out assetId);

                    WOAttachments obj = new WOAttachments();

                    var wom = CreateClient<WorkOrderProvider>();
                    AssetDocumentInfo[] attachmentsOfAsset = new AssetDocumentInfo[0];
                    if (assetId > 0)
                    {
                        // Only asset documents flagged VisibleOnWorkOrder are included. An asset
                        // Id of 0 or less skips the call entirely.
                        attachmentsOfAsset = CreateClient<AssetDocumentProvider>().GetAssetDocuments(SystemParams.CompanyID, assetId).Where(m => m.VisibleOnWorkOrder).ToArray();
                    }
                    WorkOrderAttachmentInfo[] attachmentsOfWo = new WorkOrderAttachmentInfo[0];
                    MediaInfo[] attachmentsOfInspection = new MediaInfo[0];
                    if (workOrderId > 0)
                    {
                        attachmentsOfWo = wom.GetWorkOrderAttachments(SystemParams.CompanyID, workOrderId, false);
                        attachmentsOfInspection = wom.GetWOInspectMedias(SystemParams.CompanyID, workOrderId);
                    }

                    // Set Asset attachments
                    List<WorkOrderAttachmentItem> tmpList = new List<WorkOrderAttachmentItem>();
                    foreach (var wa in attachmentsOfAsset)
                    {
                        var wai = new WorkOrderAttachmentItem();
                        wai.FileName = wa.Name;
                        wai.FileType = wa.FileType;
                        wai.AttachmentId = wa.Id;
                        wai.AttachmentIdStr = wa.Id.ToString();
                        wai.AttachmentType = 1;
                        wai.Url = wa.Url;

                        tmpList.Add(wai);
                    }
                    // AddedOnLocal is not assigned in this loop. Because OrderBy is stable, items
                    // with equal keys keep the order in which the service returned them.
                    obj.AssetAttachments = tmpList.OrderBy(m => m.AddedOnLocal).ToArray();

                    // The list is reused for the next group. The earlier ToArray call already
                    // copied its items, so clearing the list does not empty AssetAttachments.
                    tmpList.Clear();
                    // Set Work Order attachments
                    foreach (var wa in attachmentsOfWo)
                    {
                        var wai = new WorkOrderAttachmentItem();
                        Helper.CloneProperty(wai, wa);
                        wai.AttachmentIdStr = wa.AttachmentId.ToString();
                        wai.AttachmentType = 2;
                        // The copied extensions are replaced with an empty list, so raw extension
                        // data is not sent to the client. Only the flag derived below is exposed.
                        wai.Extensions = new List<AttachmentExtensionInfo>();

                        wai.AvailableToCustomer = false;
                        // The customer-visibility flag comes from the extension with Key "1" and
                        // is parsed with Helper.IsTrue. If that extension is absent, the flag
                        // stays false.
                        if (wa.Extensions.Count > 0)
                        {
                            var ae = wa.Extensions.FirstOrDefault(m => m.Key == "1");
                            if (ae != null) wai.AvailableToCustomer = Helper.IsTrue(ae.Value);
                        }

                        tmpList.Add(wai);
                    }
                    obj.WorkOrderAttachments = tmpList.OrderBy(m => m.AddedOnLocal).ToArray();

                    tmpList.Clear();
                    // Set Inspection attachments
                    foreach (var im in attachmentsOfInspection)
                    {
                        var wai = new WorkOrderAttachmentItem();
                        wai.FileName = im.FileName;
                        wai.FileType = im.FileType;
                        // Inspection media Ids are already strings, so only AttachmentIdStr is set
                        // and the numeric AttachmentId keeps its default.
                        // UpdateInspectionVisibleToCustomer later receives this same string Id.
                        wai.AttachmentIdStr = im.Id;
                        wai.AttachmentType = 3;
                        wai.Url = im.Url;
                        wai.ThumbnailUrl = im.ThumbnailUrl;

                        tmpList.Add(wai);
                    }
                    obj.InspectionAttachments = tmpList.OrderBy(m => m.AddedOnLocal).ToArray();

                    return new { WorkOrderId = workOrderId, AttachmentList = obj };
                }
                else return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns only the work order's own attachments. The mapping is the same as the type-2
        /// group in GetAttachments, but the work order Id arrives as a bare number. An empty or
        /// null result gives an empty array; without a session the result is null.
        /// </summary>
        private Object GetWorkOrderAttachments()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    long workOrderId = Convert.ToInt64(clientData);

                    var wom = CreateClient<WorkOrderProvider>();
                    var attachments = wom.GetWorkOrderAttachments(SystemParams.CompanyID, workOrderId, false);

                    if (attachments == null || attachments.Length == 0) return new WorkOrderAttachmentItem[0];

                    List<WorkOrderAttachmentItem> tmpList = new List<WorkOrderAttachmentItem>();
                    foreach (var wa in attachments)
                    {
                        var wai = new WorkOrderAttachmentItem();
                        Helper.CloneProperty(wai, wa);
                        wai.AttachmentIdStr = wa.AttachmentId.ToString();
                        wai.AttachmentType = 2;
                        wai.Extensions = new List<AttachmentExtensionInfo>();

                        wai.AvailableToCustomer = false;
                        if (wa.Extensions.Count > 0)
                        {
                            var ae = wa.Extensions.FirstOrDefault(m => m.Key == "1");
                            if (ae != null) wai.AvailableToCustomer = Helper.IsTrue(ae.Value);
                        }

                        tmpList.Add(wai);
                    }

                    return tmpList.OrderBy(m => m.AddedOnLocal).ToArray();
                }
                else return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Adds one attachment to a work order. ClientData is a JSON array of [work order Id,
        /// description], and the file comes from the multipart upload.
        /// </summary>
        private Object AddAttachment()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var tmp = JsonConvert.DeserializeObject<string[]>(clientData); // Work Order Id, Attachment Description

                    var workOrderId = Convert.ToInt64(tmp[0]);
                    // The description is URL-decoded on top of the HTML decode, so the client is
                    // expected to URL-encode it before putting it in the JSON.
                    var description = HttpUtility.UrlDecode(tmp[1]);

                    HttpPostedFile uploadedFile = null;
                    byte[] fileData = null;
 
                    // Only the first uploaded file is used. When no file is posted, the service is
                    // still called, with an empty file name and null data.
                    if (Request.Files.Count > 0)
                    {
                        uploadedFile = Request.Files[0];
                        fileData = ConvertFile2bytes(uploadedFile);
                    }
                    string fileName = uploadedFile == null ? "" : uploadedFile.FileName;

                    var wom = CreateClient<WorkOrderProvider>();
                    var attachmentId = wom.AddWorkOrderAttachment(SystemParams.CompanyID, Convert.ToInt64(workOrderId), fileName, description, fileData);

                    return OkResult;
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes a work-order attachment whose Id is sent as a bare number in ClientData.
        /// </summary>
        private Object DeleteAttachment()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var attachmentId = Convert.ToInt64(clientData);

                    var wom = CreateClient<WorkOrderProvider>();
                    wom.DeleteWorkOrderAttachment(SystemParams.CompanyID, attachmentId);

                    return OkResult;
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Updates one extension entry on an attachment. ClientData is a JSON array whose first
        /// element is the attachment Id. Its second element is itself JSON text, which is
        /// deserialized a second time into an AttachmentExtensionInfo, so the client must encode
        /// that object as a string inside the array.
        /// </summary>
        private Object UpdateWOAttachmentExtension()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var wom = CreateClient<WorkOrderProvider>();

                    var tmp = JsonConvert.DeserializeObject<String[]>(clientData);
                    long attachmentId = Convert.ToInt64(tmp[0]);
                    AttachmentExtensionInfo extensionInfo = JsonConvert.DeserializeObject<AttachmentExtensionInfo>(tmp[1]);

                    wom.UpdateWOAttachmentExtension(SystemParams.CompanyID, attachmentId, extensionInfo);
                    return OkResult;
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Writes an audit-trail entry recording that the current user downloaded a file, and
        /// returns nothing from the file itself. Only the first element of the JSON array is read,
        /// as the file name. The user's UID is taken from the session, not from the request.
        /// </summary>
        private Object RecordDownloadLog()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var tmp = JsonConvert.DeserializeObject<string[]>(clientData); // FileName
                    string fileName = tmp[0];

                    // Write log
                    FI.FIC.FICHostEnvironment.WriteExportAuditTrail(loginSession.User.UID, "Download",
                    string.Empty, "Download", fileName, string.Empty, null);

                    return OkResult;
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Sets the caption of a work-order attachment. ClientData is [attachment Id, caption
        /// text], and the second element is passed to the service unchanged.
        /// </summary>
        private Object UpdateWorkOrderAttachmentCaption()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var tmp = JsonConvert.DeserializeObject<string[]>(clientData); //AttachmentId, ReferenceField
                    long attachmentId = Convert.ToInt64(tmp[0]);
                    string referenceField = tmp[1];

                    var wom = CreateClient<WorkOrderProvider>();

                    wom.UpdateWorkOrderAttachmentCaption(SystemParams.CompanyID, attachmentId, referenceField);

                    return OkResult;
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Changes whether one inspection media item is shown to the customer. The media Id stays a
        /// string, matching the AttachmentIdStr of type-3 items, and the flag text is interpreted
        /// by Helper.IsTrue.
        /// </summary>
        private Object UpdateInspectionVisibleToCustomer()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var tmp = JsonConvert.DeserializeObject<string[]>(clientData); //MediaId, IsCustomerVisible
                    string mediaId = tmp[0];
                    bool isCustomerVisible = Helper.IsTrue(tmp[1]);

                    var wom = CreateClient<WorkOrderProvider>();

                    wom.UpdateInspectionVisibleToCustomer(SystemParams.CompanyID, mediaId, isCustomerVisible);

                    return OkResult;
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reports whether a stored attachment is larger than MaxAttachmentSize. The check uses the
        /// length of Item2 from the fetched data and a strict comparison: with a limit of 1000, a
        /// length of 1000 gives false and 1001 gives true. Missing data gives false. Without a
        /// session the answer is true, so callers treat that case as over the limit.
        /// </summary>
        private Object IsAttachmentExceedsLimit()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    bool result = false;

                    var wom = CreateClient<WorkOrderProvider>();
                    var data = wom.GetWorkOrderAttachmentData(SystemParams.CompanyID, Convert.ToInt64(clientData));
                    if (data != null)
                    {
                        if (data.Item2.Length > MaxAttachmentSize) result = true;
                    }

                    return result;
                }
                else return true;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the company's work-order statuses. Users whose contact type is Mechanic see only
        /// the statuses flagged TechniciansAvailable; other users get the full list. Without a
        /// session the result is null.
        /// </summary>
        private Object GetWorkOrderStatuses()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var wom = CreateClient<WorkOrderProvider>();
                    var statuses = wom.GetWorkOrderStatuses(SystemParams.CompanyID);

                    if (loginSession.User.ContactType == ContactTypes.Mechanic)
                    {
                        statuses = statuses.Where(m => m.TechniciansAvailable).ToArray();
                    }

                    return statuses;
                }
                else return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Adds or updates a work-order status sent as a JSON WorkOrderStatus. An Id of -1 adds a
        /// new status. On success it returns an empty string array rather than OkResult.
        /// </summary>
        private Object SaveWorkOrderStatus()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);
                    var tmp = JsonConvert.DeserializeObject<WorkOrderStatus>(clientData);
                    if (tmp.Id == -1)
                    {
                        CreateClient<WorkOrderProvider>().AddWorkOrderStatus(SystemParams.CompanyID, tmp);
                    }
                    else
                    {
                        // Status 100 must keep status type 100. For example, {Id:100,
                        // StatusType:5} returns FailedResult without calling the service, while
                        // {Id:100, StatusType:100} is updated.
                        if (tmp.Id == 100 && tmp.StatusType != 100) return FailedResult;

                        CreateClient<WorkOrderProvider>().UpdateWorkOrderStatus(SystemParams.CompanyID, tmp);
                    }

                    return new string[0];
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes a work-order status. The number read into customerId is passed as the status Id
        /// to delete.
        /// </summary>
        private Object DeleteWorkOrderStatus()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string clientData = Request.Form["ClientData"];
                    int customerId = Convert.ToInt32(HttpUtility.HtmlDecode(clientData));

                    // Status 100 is never deleted. The same empty array is still returned in that
                    // case, so the reply does not reveal that nothing happened.
                    if (customerId != 100) CreateClient<WorkOrderProvider>().DeleteWorkOrderStatus(SystemParams.CompanyID, customerId);
                    return new string[0];
                }
                else return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sets the TechniciansAvailable flag of one status, the flag that GetWorkOrderStatuses
        /// uses to filter statuses for Mechanic users. This handler and the three after it check
        /// GetCurrentUser instead of the login session and return strings. ClientData is a JSON
        /// StringKeyValue, for example Key "7" with a flag text as Value.
        /// </summary>
        private string UpdateWOStatusTechniciansAvailable()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    var tmp = JsonConvert.DeserializeObject<StringKeyValue>(clientData);
                    // Key is converted to an int. Text that is not numeric throws, and the catch
                    // returns the message instead of FailedResult.
                    int statusId = Convert.ToInt32(tmp.Key);
                    bool statusValue = Helper.IsTrue(tmp.Value);

                    CreateClient<WorkOrderProvider>().UpdateWOStatusTechniciansAvailable(SystemParams.CompanyID, statusId, statusValue);
                    return OkResult;
                }
                else return FailedResult;

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sets the auto-text flag of one status, using the same Key/Value payload as
        /// UpdateWOStatusTechniciansAvailable. Key is the status Id, and Value is interpreted by
        /// Helper.IsTrue.
        /// </summary>
        private string UpdateWOStatusAutoText()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    var tmp = JsonConvert.DeserializeObject<StringKeyValue>(clientData);
                    int statusId = Convert.ToInt32(tmp.Key);
                    bool statusValue = Helper.IsTrue(tmp.Value);

                    CreateClient<WorkOrderProvider>().UpdateWOStatusAutoText(SystemParams.CompanyID, statusId, statusValue);
                    return OkResult;
                }
                else return FailedResult;

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Changes the type of one status. Here Value is an integer type code, not a flag.
        /// </summary>
        private string UpdateWOStatusType()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    var tmp = JsonConvert.DeserializeObject<StringKeyValue>(clientData);
                    int statusId = Convert.ToInt32(tmp.Key);
                    int statusTypeInt = Convert.ToInt32(tmp.Value);

                    // This is the same rule that SaveWorkOrderStatus enforces: Key "100" with
                    // Value "3" returns FailedResult, while Key "100" with Value "100" passes
                    // through to the service.
                    if (statusId == 100 && statusTypeInt != 100) return FailedResult;

                    CreateClient<WorkOrderProvider>().UpdateWOStatusType(SystemParams.CompanyID, statusId, statusTypeInt);
                    return OkResult;
                }
                else return FailedResult;

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sets whether a status is the default for newly opened work orders. Value is converted to
        /// an int, not parsed as a flag, so the client must send numeric text; anything else
        /// throws, and the message is returned.
        /// </summary>
        private string UpdateWODefaultOnOpen()
        {
            try
            {
                var user = GetCurrentUser();
                if (user != null)
                {
                    string clientData = Request.Form["ClientData"];
                    clientData = HttpUtility.HtmlDecode(clientData);

                    var tmp = JsonConvert.DeserializeObject<StringKeyValue>(clientData);
                    int statusId = Convert.ToInt32(tmp.Key);
                    int isDefault = Convert.ToInt32(tmp.Value);

                    CreateClient<WorkOrderProvider>().UpdateWODefaultOnOpen(SystemParams.CompanyID, statusId, isDefault);
                    return OkResult;
                }
                else return FailedResult;

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
