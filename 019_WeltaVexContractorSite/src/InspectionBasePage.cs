/*
 * Serves the inspection pages' AJAX calls and PDF downloads. ProcessRequest reads the MethodName
 * request parameter, runs the matching private handler and writes the returned object to the
 * response as JSON. ProcessFileRequest streams an inspection or fuel-report PDF chosen by the t
 * parameter. Most handlers read a ClientData parameter, often a JSON string array whose first
 * element picks the team-intelligence client or the asset-inspection client, and pass
 * SystemParams.CompanyID and the session user to that client. Handlers catch their own exceptions
 * and return the message text, so data and errors reach the browser through the same JSON reply.
 */
namespace WeltaVex.Contractor.Site
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    using Newtonsoft.Json;

    using Zenlanix;
    using Zenlanix.Fleet.Services;
    using Zenlanix.Fleet.Services.User;
    using Zenlanix.Fleet.Services.AssetHealth;
    using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
    using Zenlanix.Fleet.Services.Asset;
    using Zenlanix.Fleet.Services.Inspection;
    using Zenlanix.Standard;

    using FI.FIC;

    using WeltaVex.Contractor.Machines;
    using WeltaVex.Contractor.Inspect;
    using Zenlanix.Fleet.Services.Inspection.Package;

    /// <summary>
    /// Page base class whose request entry points, ProcessRequest and ProcessFileRequest, are
    /// protected for derived pages to call. It declares no fields, so every handler takes its state
    /// from the current request and session. It calls helpers such as CreateClient,
    /// GetCurrentLoginSession, CheckRight, AddLog and ConvertFile2bytes that it does not declare
    /// itself.
    /// </summary>
    public class InspectionBasePage : ContractorBasePage
    {
        /// <summary>
        /// Chooses the handler by the MethodName request parameter, not by the method argument. An
        /// unknown or missing name matches no case and leaves result null, so the reply body is the
        /// JSON literal null. Handlers return data, an empty array, null, a status word such as OK
        /// or Failed, or an exception message, and all of them are serialized the same way below.
        /// </summary>
        protected void ProcessRequest(string method)
        {
            // Stays null unless a case runs, and a handler may also return null on purpose, for
            // example when no session exists.
            Object result = null;
            try
            {
                // Names are matched exactly and case-sensitively. The public name does not always
                // equal the handler name: GetInspectLayouts runs GetInspectionLayouts.
                switch (this.Request.Params["MethodName"])
                {
                    case "GetInspectHistoryItems":
                        result = this.GetInspectHistoryItems();
                        break;

                    case "GetInspectItems":
                        result = this.GetInspectItems();
                        break;

                    case "UpdateInspectionWorkOrder":
                        result = this.UpdateInspectionWorkOrder();
                        break;
                    case "UpdateInspectionReport":
                        result = this.UpdateInspectionReport();
                        break;
                    case "GetInspectionReport":
                        result = this.GetInspectionReport();
                        break;
                    case "GetInspectionReportForEdit":
                        result = this.GetInspectionReportForEdit();
                        break;

                    case "GetAssetBasicInfoForEdit":
                        result = this.GetAssetBasicInfoForEdit();
                        break;

                    case "GetInspectEmailList":
                        result = this.GetInspectEmailList();
                        break;

                    case "GetTemplates":
                        result = this.GetTemplates();
                        break;

                    case "GetTemplate":
                        result = this.GetTemplate();
                        break;

                    case "TemplateSaveAs":
                        result = this.TemplateSaveAs();
                        break;

                    case "SaveTemplate":
                        result = SaveTemplate();
                        break;

                    case "DeleteTemplate":
                        result = this.DeleteTemplate();
                        break;

                    case "PublishTemplate":
                        result = this.PublishTemplate();
                        break;

                    case "GetGlobalSections":
                        result = this.GetGlobalSections();
                        break;
                    case "GetGlobalQuestions":
                        result = this.GetGlobalQuestions();
                        break;
                    case "GetGlobalSectionsByID":
                        result = this.GetGlobalSectionsByID();
                        break;
                    case "SaveGlobalSection":
                        result = this.SaveGlobalSection();
                        break;

                    case "SaveGlobalQuestion":
                        result = this.SaveGlobalQuestion();
                        break;

                    case "DeleteGlobalQuestion":
                        result = DeleteGlobalQuestion();
                        break;

                    case "DeleteGlobalSection":
                        result = this.DeleteGlobalSection();
                        break;

                    case "GetStaticPictureContent":
                        result = GetStaticPictureContent();
                        break;

                    case "UploadStaticPicture":
                        result = UploadStaticPicture();
                        break;

                    case "DeleteStaticPicture":
                        result = DeleteStaticPicture();
                        break;
                    case "GetAssetMakes":
                        result = GetAssetMakes();
                        break;
                    case "GetAssetModels":
                        result = GetAssetModels();
                        break;
                    case "GetAssetTypes":
                        result = GetAssetTypes();
                        break;
                    case "GetFuelTypes":
                        result = GetFuelTypes();
                        break;
                    case "GetFuelReportItems":
                        result = GetFuelReportItems();
                        break;
                    case "GetFuelReport":
                        result = this.GetFuelReport();
                        break;
                    case "GetFuelReportHeaderFooter":
                        result = this.GetFuelReportHeaderFooter();
                        break;
                    case "UpdateFuelReportHeaderFooter":
                        result = this.UpdateFuelReportHeaderFooter();
                        break;
                    case "GetFuelLogEmailList":
                        result = this.GetFuelLogEmailList();
                        break;
                    case "SendFuelTruckFuelReport":
                        result = SendFuelTruckFuelReport();
                        break;
                    case "GetCreatedPackages":
                        result = GetCreatedPackages();
                        break;
                    case "DeletePackage":
                        result = DeletePackage();
                        break;
                    case "CreatePackage":
                        result = CreatePackage();
                        break;
                    case "GetPackageData":
                        result = GetPackageData();
                        break;
                    case "ImportPackage":
                        result = ImportPackage();
                        break;
                    case "GetAssetWorkOrders":
                        result = GetAssetWorkOrders();
                        break;
                    case "GetInspectLayouts":
                        result = this.GetInspectionLayouts();
                        break;
                    case "GetInspectLayout":
                        result = GetInspectLayout();
                        break;
                    case "DeleteInspectLayout":
                        result = DeleteInspectLayout();
                        break;
                    case "SaveInspectLayout":
                        result = this.SaveInspectLayout();
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception that reaches this point is logged with its message and full text
                // and then thrown again, so no JSON is written for the request and the failure
                // goes up to the hosting page.
                SystemParams.WriteLog("error", "InspectionBasePage", e.Message, e.ToString());
                throw e;
            }

            // Serialization happens outside the try block, so a string result is sent as a quoted
            // JSON string and a Tuple is sent as an object with Item1 and Item2 properties. For
            // example, CreatePackage's result arrives as {"Item1": "..."}.
            string strResult = Newtonsoft.Json.JsonConvert.SerializeObject(result);
            this.Response.Write(strResult);
            // Ending the response stops the page pipeline, so the page's own markup is not added
            // after the JSON text.
            this.Response.End();
        }

        /// <summary>
        /// Streams a PDF picked by the t query parameter. The values 1 and 3 send the inspection
        /// and fuel-report PDFs as attachments with print false. The values 2 and 4 send the same
        /// documents without the attachment marker, using the default print flag of true. Any other
        /// value, or no t at all, leaves the bytes null, so the client gets only headers naming
        /// attachment.pdf and an empty body.
        /// </summary>
        protected void ProcessFileRequest()
        {
            // Decides whether the Content-Disposition header carries the attachment disposition
            // that makes the browser download the file.
            var isAtt = false;
            var fileName = "";
            byte[] imgBytes = null;
            try
            {
              
                // Only the exact strings 1 to 4 select a document. Number-like variants such as 01
                // fall through the switch.
                var type = this.Request.Params["t"];
                if (type != null)
                {
                    switch (type)
                    {
                        case "1":
                            // print is false here, so the export audit trail records a Download
                            // with the .pdf extension instead of a Print.
                            imgBytes = this.GetInspectionPDF(out fileName, false);
                            isAtt = true;
                            break;
                        case "2":
                            // The default print value of true makes the audit entry read Print
                            // with an empty extension.
                            imgBytes = this.GetInspectionPDF(out fileName);
                            break;
                        case "3":
                            // Same pattern as cases 1 and 2, but for the fuel log PDF built from
                            // the id query parameter.
                            imgBytes = this.GetFuelReportPDF(out fileName, false);
                            isAtt = true;
                            break;
                        case "4":
                            imgBytes = this.GetFuelReportPDF(out fileName);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                SystemParams.WriteLog("error", "InspectionBasePage", e.Message, e.ToString());
                throw e;
            }

            // An empty name falls back to attachment. The name is URL-encoded as UTF-8 before .pdf
            // is appended, so Fuel Log * Shipping Paper becomes Fuel+Log+*+Shipping+Paper.pdf in
            // the header. The asterisk stays as it is because UrlEncode leaves it unencoded.
            fileName = HttpUtility.UrlEncode(string.IsNullOrEmpty(fileName) ? "attachment" : fileName, System.Text.Encoding.UTF8) + ".pdf";

            this.Response.ContentType = "application/pdf";
            // With buffering off, the bytes are written straight to the client instead of being
            // held in the response buffer until the request ends.
            this.Response.BufferOutput = false;
            this.Response.ContentEncoding = System.Text.Encoding.UTF8;
            // With isAtt the header reads attachment;filename=name.pdf. Without it, only
            // filename=name.pdf is sent, with no disposition type.
            this.Response.AddHeader("Content-Disposition", string.Format("{0}filename={1}", isAtt ? "attachment;" : "", fileName));
            if (imgBytes != null)
            {
                // Content-Length and the body are written only when PDF bytes exist. When the
                // generator returned null, the response is flushed and ended with headers alone.
                this.Response.AddHeader("Content-Length", imgBytes.Length.ToString());
                this.Response.BinaryWrite(imgBytes);
            }

            this.Response.Flush();
            this.Response.End();
        }
        /// <summary>
        /// Looks up one inspection in the asset-inspection service first and asks the
        /// team-intelligence service only when that lookup returns null. Each branch then checks
        /// view rights for its own product: the asset branch uses ProductRights.AccessInspection
        /// and the team branch uses right 1201. Without the right it returns null, so null can mean
        /// either not found or not permitted. loginSession.User is read directly, so callers need a
        /// current login session.
        /// </summary>
        protected Object GetInspectItem(string inspectionid)
        {
            var loginSession = this.GetCurrentLoginSession();


          
            var client = this.CreateClient<AssetInspectClient>();
            // The user's UID is sent with the lookup together with the company ID.
            var itemResult = client.GetInspectItem(SystemParams.CompanyID, inspectionid, loginSession.User.UID);
            if (itemResult != null)
            {
                // The rights check runs after the lookup, so a user without the right still causes
                // the service call but receives null.
                if (!CheckRight(SystemParams.CompanyID, ProductRights.AccessInspection, Permissions.View)) return null;
                return itemResult;
            }
                
            var client2 = this.CreateClient<TeamIntelligenceClient>();
            // Reached only when the asset service found nothing. This result may itself be null,
            // and it is returned as is once the rights check passes.
            var itemResult2 = client2.GetInspectItem(SystemParams.CompanyID, inspectionid, loginSession.User.UID);
          
            // The team branch checks right 1201 with View permission instead of the
            // AccessInspection right used above.
            if (!CheckRight(SystemParams.CompanyID, 1201, Permissions.View)) return null;
            return itemResult2;
        }

        /// <summary>
        /// Lists inspections for a date range and status. ClientData is HTML-decoded and parsed as
        /// [isTeam, start, end, status]. Team results are copied into TeamInspectInfo. Asset
        /// results are copied into AssetInspectInfo, and each also gets a small work-order option
        /// list for the row's selector.
        /// </summary>
        private Object GetInspectItems()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // The whole ClientData string is HTML-decoded before JSON parsing, so entities
                    // inside the JSON text become plain characters first.
                    var datas = this.Request.Params["ClientData"];
                    datas = HttpUtility.HtmlDecode(datas);
                    // The code reads indexes 0 to 3, so the array needs at least four elements. A
                    // shorter array throws, and the catch returns the exception message.
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    DateTime startDate = Helper.DBMinDateTime;
                    DateTime endDate = DateTime.MaxValue;

                    // TryParse sets startDate to DateTime.MinValue on failure, so the value is
                    // reset to Helper.DBMinDateTime. An empty start string therefore means no
                    // lower bound, and the end date falls back to DateTime.MaxValue in the same
                    // way.
                    if (!DateTime.TryParse(paramData[1], out startDate))
                        startDate = Helper.DBMinDateTime;

                    if (!DateTime.TryParse(paramData[2], out endDate))
                        endDate = DateTime.MaxValue;

                    // The status text is decoded once more on its own and is passed to the service
                    // otherwise unchanged.
                    string status = HttpUtility.HtmlDecode(paramData[3]);
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        // The team lookup receives the session user's UID together with the date
                        // window and status.
                        TeamInspectItem[] result = client.GetInspectItems(SystemParams.CompanyID, startDate, endDate, status, loginSession.User.UID);
                        // A null or empty service result becomes an empty typed array, so the
                        // browser gets [] and not null.
                        if (result == null || result.Length == 0)
                            return new TeamInspectInfo[0];

                        List<TeamInspectInfo> data = new List<TeamInspectInfo>();
                        foreach (TeamInspectItem item in result)
                        {
                            TeamInspectInfo temp = new TeamInspectInfo();
                            Helper.CloneProperty(temp, item);
                            data.Add(temp);
                        }

                        return data.ToArray();
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        // The asset lookup takes the same arguments as the team lookup, but its
                        // items are enriched below.
                        AssetInspectItem[] result = client.GetInspectItems(SystemParams.CompanyID, startDate, endDate, status, loginSession.User.UID);
                        if (result == null || result.Length == 0)
                            return new AssetInspectInfo[0];

                        List<AssetInspectInfo> data = new List<AssetInspectInfo>();
                        foreach (AssetInspectItem item in result)
                        {
                            AssetInspectInfo temp = new AssetInspectInfo();
                            Helper.CloneProperty(temp, item);

                            // A work order ID of zero or less means none is linked, so the display
                            // number is replaced by the text Not Assigned.
                            if (temp.WorkOrderId <= 0)
                            {
                                temp.WorkOrderNumber = "Not Assigned";
                            }

                            // Each row gets its own option list. A Not Assigned entry with Id -1
                            // always comes first, then the current work order if there is one. For
                            // example, WorkOrderId 57 gives [{-1, Not Assigned}, {57, its
                            // number}], while 0 gives only the first entry.
                            List<WorkOrderListItem> workorders = new List<WorkOrderListItem>();
                            workorders.Add(new WorkOrderListItem() { Id = -1, WorkOrderNumber="Not Assigned"});

                            if(temp.WorkOrderId > 0)
                                workorders.Add(new WorkOrderListItem() { Id = temp.WorkOrderId, WorkOrderNumber = temp.WorkOrderNumber });

                            temp.WorkOrders = workorders.ToArray();

                            data.Add(temp);
                        }

                        return data.ToArray();
                    }
                }
                else
                {
                    // Without a session an empty AssetInspectItem array is returned, whatever the
                    // isTeam flag says.
                    return new AssetInspectItem[0];
                }
            }
            catch (Exception e)
            {
                // Errors come back as a bare message string, which ProcessRequest serializes like
                // any other result, so the caller has to tell a string reply from an array.
                return e.Message;
            }
        }

        /// <summary>
        /// Links an asset inspection to a work order through the asset-inspection client.
        /// ClientData is the JSON array [inspectionId, assetId, workOrderId] and is not
        /// HTML-decoded. On success it returns an empty array. Without a session it returns Failed,
        /// and on an exception it returns the message.
        /// </summary>
        private Object UpdateInspectionWorkOrder()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    // The first element is used as the inspection ID exactly as sent.
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var inspctionId = paramData[0];

                    long assetId = 0;
                    long WorkOrderId = 0;
                    // long.TryParse writes 0 when parsing fails and its return value is not
                    // checked, so a non-numeric asset or work order ID reaches the service as 0.
                    long.TryParse(paramData[1], out assetId);
                    long.TryParse(paramData[2], out WorkOrderId);

                    var client = this.CreateClient<AssetInspectClient>();
                    client.UpdateInspectionWorkOrder(SystemParams.CompanyID, inspctionId, assetId, WorkOrderId);
                    return new string[0];
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Fetches the inspection history of one asset. ClientData is [isTeam, assetId]. Only the
        /// asset ID is HTML-decoded, not the whole ClientData string. Both services return
        /// AssetInspectItem arrays, which are copied into AssetInspectInfo objects without the
        /// work-order option list that GetInspectItems adds.
        /// </summary>
        private Object GetInspectHistoryItems()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);

                    // The asset ID is passed on as a decoded string. It is not parsed as a number.
                    string assetid = HttpUtility.HtmlDecode(paramData[1]);

                    AssetInspectItem[] result = null;
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        // The team service is asked with the same company and asset arguments. Its
                        // result has the same item type, so both branches share the conversion
                        // below.
                        result = client.GetInspectHistoryItems(SystemParams.CompanyID, assetid);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        result = client.GetInspectHistoryItems(SystemParams.CompanyID, assetid);
                    }

                    if (result == null || result.Length == 0)
                    {
                        return new AssetInspectInfo[0];
                    }
                    else
                    {
                        List<AssetInspectInfo> data = new List<AssetInspectInfo>();
                        foreach (AssetInspectItem item in result)
                        {
                            AssetInspectInfo temp = new AssetInspectInfo();
                            Helper.CloneProperty(temp, item);
                            data.Add(temp);
                        }

                        return data.ToArray();
                    }
                }
                else
                {
                    return new AssetInspectItem[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Builds the editable form of an inspection: the inspection from the chosen service, the
        /// asset's basic info for asset inspections, and the pick lists its template's questions
        /// need. The template is scanned once to decide whether a user list or a job-site list must
        /// be downloaded. A list that is not needed stays unset. It returns null when there is no
        /// session or the inspection is not found.
        /// </summary>
        private Object GetInspectionReportForEdit()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    // paramData[1] is the inspection ID and is HTML-decoded before the lookup.
                    string inspectionid = HttpUtility.HtmlDecode(paramData[1]);

                    InspectReportInfo resultDetail = null;

                    string companyid = SystemParams.CompanyID;

                    var client = this.CreateClient<AssetInspectClient>();
                    if (IsTeam)
                    {
                        var teamClient = this.CreateClient<TeamIntelligenceClient>();
                        resultDetail = teamClient.GetInspection(companyid, inspectionid);
                    }
                    else
                        resultDetail = client.GetInspection(companyid, inspectionid);

                    // A missing inspection returns null, which ProcessRequest serializes as null.
                    // This null looks the same as the reply for a missing session.
                    if (resultDetail == null)
                        return null;

                    InspectReportEditItem data = new InspectReportEditItem();

                    Helper.CloneProperty(data, resultDetail);
                    // CommitTime is overwritten with the CommitTimeLocal value copied from the
                    // inspection, so the editor reads the local time from the field it uses.
                    data.CommitTime = data.CommitTimeLocal;

                    // AddRange needs data.Answers and data.Medias to be non-null lists after
                    // cloning. The inspection's answers and media are appended to whatever those
                    // lists already hold.
                    data.Answers.AddRange(resultDetail.Answers);
                    data.Medias.AddRange(resultDetail.Medias);

                    if (!IsTeam)
                    {
                        // This asset query client is built through FleetServiceClientHelper with
                        // the company and the session ID, not through CreateClient. Its result
                        // fills data.Asset for asset inspections only.
                        Zenlanix.Fleet.Services.Asset.AssetQueryClient assetQueryClient = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>(companyid, loginSession.SessionID);
                        data.Asset = assetQueryClient.GetAssetBasicInfoByID(companyid, data.AssetId);
                    }
                    
                    bool hasUserSelector = false;
                    bool hasJobSiteSelector = false;
                    // The walk needs Template, Pages, Sections and Questions to be non-null. A
                    // flag, once set, stays set, so one qualifying question anywhere in the
                    // template turns that download on.
                    foreach (Page page in resultDetail.Template.Pages)
                    {
                        foreach (Section section in page.Sections)
                        {
                            foreach (Question question in section.Questions)
                            {
                                // Only multi-choice questions are checked for a lookup source.
                                // Their TeamUser and JobSite sources map to the user list and the
                                // job-site list.
                                if (question.QuestionType == QuestionTypes.MultiChoice)
                                {
                                    if (question.LookupSource == LookupSources.TeamUser)
                                    {
                                        hasUserSelector = true;
                                    }
                                    else if (question.LookupSource == LookupSources.JobSite)
                                    {
                                        hasJobSiteSelector = true;
                                    }
                                }
                                else if (question.QuestionType == QuestionTypes.Email)
                                {
                                    // Email questions need the user list as well, so they set the
                                    // same flag as team-user lookups.
                                    hasUserSelector = true;
                                }
                            }
                        }
                    }

                    // One mobile client serves both optional downloads, and each download is
                    // retried by the generic Download helper.
                    InspectMobileClient client2 = this.CreateClient<InspectMobileClient>();
                    if (hasUserSelector)
                    {
                        // Users are sorted by UserName. If all five attempts in Download fail, it
                        // returns null, OrderBy then throws, and the catch sends the message back.
                        data.EmailList = Download(() => client2.DownloadTeamIntelligenceUsers(companyid)).OrderBy(e => e.UserName).ToArray();
                    }

                    if (hasJobSiteSelector)
                    {
                        // Job sites are fetched for the session user's UID and sorted by Name
                        // before being attached.
                        data.JobSiteList = Download(() => client2.DownloadJobSites(companyid, loginSession.User.UID)).OrderBy(j => j.Name).ToArray();
                    }

                    return data;

                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the assets the session user can download, sorted by Name, by paging
        /// DownloadAssets through the paged Download helper. It returns null when there is no
        /// session and the exception message on failure.
        /// </summary>
        private Object GetAssetBasicInfoForEdit()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    string companyid = SystemParams.CompanyID;

                    InspectMobileClient client = this.CreateClient<InspectMobileClient>();
                    List<AssetItem> items = new List<AssetItem>();

                    // The lambda asks for pages of 20000, while Download compares each batch with
                    // its default size of 100. So a batch of 20000 moves startid to the last
                    // item's Id and fetches again, and a batch of 37 ends the loop.
                    return Download((startid) => { return client.DownloadAssets(companyid, loginSession.User.UID, startid, 20000); }).OrderBy(e => e.Name).ToArray();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Pages through a source by start ID. Each call receives startid, starting at -1, and its
        /// batch is added to the result. A batch shorter than size returns everything gathered so
        /// far. Otherwise the last item's Id becomes the next startid. Each exception counts as one
        /// failure and repeats the same page. After five failures in total, not per page, it
        /// returns null and drops what it had collected. Example with size 100: batches of 100, 100
        /// and 40 take three calls and return 240 items.
        /// </summary>
        private List<AssetItem> Download(Func<long, AssetItem[]> download, long startid = -1, int size = 100)
        {
            List<AssetItem> result = new List<AssetItem>();
            int failedTimes = 0;
            while (failedTimes < 5)
            {
                try
                {
                    var items = download(startid);
                    // The batch is added before the size check, so the final short batch is part
                    // of the result.
                    result.AddRange(items);

                    // A batch exactly as long as size does not end the loop, so the next call must
                    // come back short or empty before the method returns.
                    if (items.Length < size)
                    {
                        return result;
                    }

                    // Only reached with at least size items, so with a positive size the batch is
                    // non-empty and its last element exists.
                    var lastItem = items[items.Length - 1];
                    startid = lastItem.Id;
                }
                catch
                {
                    // A failure does not change startid, so the retry asks for the same page
                    // again, with no delay between attempts.
                    failedTimes++;
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Calls download up to five times and returns the first result that does not throw. After
        /// five exceptions in a row it returns null, so callers that chain LINQ onto the result
        /// need it to succeed within those attempts.
        /// </summary>
        private IEnumerable<T> Download<T>(Func<IEnumerable<T>> download)
        {
            int failedTimes = 0;
            while (failedTimes < 5)
            {
                try
                {
                    return download();
                }
                catch
                {
                    failedTimes++;
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Saves an edited inspection. Unlike most handlers, ClientData here is a whole
        /// InspectReportInfo in JSON, HTML-decoded first, and its Target picks the service. The
        /// session user's UID goes with the update. It returns true on success, null without a
        /// session, or the exception message.
        /// </summary>
        private Object UpdateInspectionReport()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // The JSON text is HTML-decoded as a whole before it is deserialized into the
                    // report object.
                    var datas = this.Request.Params["ClientData"];
                    datas = HttpUtility.HtmlDecode(datas);
                    var paramData = JsonConvert.DeserializeObject<InspectReportInfo>(datas);

                    // Only the TeamIntelligence target goes to the team service. Every other
                    // target value is saved as an asset inspection.
                    var IsTeam = paramData.Target == TemplateTargets.TeamIntelligence;
                    string companyid = SystemParams.CompanyID;

                    // paramData.Answers must be non-null. An answer with a null or empty Id gets a
                    // new GUID string, and existing Ids are kept, so the service receives an Id
                    // for every answer.
                    foreach (var svr in paramData.Answers)
                    {
                        if (string.IsNullOrEmpty(svr.Id))
                        {
                            svr.Id = Guid.NewGuid().ToString();
                        }
                    }

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        // The team and asset services use differently named update methods but
                        // take the same arguments: company, report and user UID.
                        client.UpdateTeamInspect(companyid, paramData, loginSession.User.UID);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.UpdateAssetInspect(companyid, paramData, loginSession.User.UID);
                    }

                    return true;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Builds the read-only report view of an inspection. It loads the inspection and, only if
        /// that exists, its report layout; copies the inspection into an InspectReportItem; formats
        /// date and number answers; and collects each answered question that carries a severity
        /// into IdentifiedQuestions, sorted by severity descending. It then adds asset info for
        /// asset inspections and HTML-escapes the layout's header and footer texts. It returns null
        /// when the inspection is missing.
        /// </summary>
        private Object GetInspectionReport()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    // ClientData is [isTeam, inspectionId] and is not HTML-decoded as a whole.
                    // Only the ID is decoded below.
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string inspectionid = HttpUtility.HtmlDecode(paramData[1]);
                    InspectReportInfo resultDetail = null;
                    ReportLayoutInfo resultReportLayout = null;

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        resultDetail = client.GetInspection(SystemParams.CompanyID, inspectionid);
                        // The layout is requested only for an inspection that exists, because a
                        // missing inspection returns null right after this block.
                        if (resultDetail != null)
                            resultReportLayout = client.GetInspectReportLayout(SystemParams.CompanyID, inspectionid);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        resultDetail = client.GetInspection(SystemParams.CompanyID, inspectionid);
                        if (resultDetail != null)
                            resultReportLayout = client.GetInspectReportLayout(SystemParams.CompanyID, inspectionid);
                    }

                    // An unknown inspection ID gives null. In that case no layout or asset lookup
                    // takes place.
                    if (resultDetail == null)
                        return null;

                    InspectReportItem data = new InspectReportItem();

                    Helper.CloneProperty(data, resultDetail);
                    data.CommitTime = data.CommitTimeLocal;

                    data.Answers.AddRange(resultDetail.Answers);
                    data.Medias.AddRange(resultDetail.Medias);


                    // The list starts fresh here and is filled in template order by the loops
                    // below, then sorted by severity.
                    data.IdentifiedQuestions = new List<IdentifiedQuestionItem>();
                    foreach (Page page in resultDetail.Template.Pages)
                    {
                        foreach (Section section in page.Sections)
                        {
                            foreach (Question question in section.Questions)
                            {
                                // Rich-content questions are first mapped to a basic type, so the
                                // formatting and severity rules below treat, for example, a
                                // SubType 15 question as Media.
                                QuestionTypes type = ConvertQuestionType(question);
                                // Answers are matched to the question by QuestionId, ignoring
                                // case. The break after a match stops at the first matching
                                // answer, so later duplicates for the same question are not looked
                                // at. The Media case's continue skips that break and goes on to
                                // the next answer.
                                foreach (InspectResultItem item in data.Answers)
                                {
                                    // Question.Id must be non-null here, because Equals is called
                                    // on it.
                                    if (question.Id.Equals(item.QuestionId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (type == QuestionTypes.DateQuestion
                                            || type == QuestionTypes.DateTimeQuestion)
                                        {
                                            
                                            // TryParse replaces the initial value. An answer that
                                            // does not parse keeps its original text.
                                            DateTime time = DateTime.Now;
                                            if(DateTime.TryParse(item.Result, out time))
                                            {
                                                // The date pattern holds month, day, year and the
                                                // AM/PM designator but no hour. The date-time
                                                // pattern adds hours, minutes and seconds. Both use
                                                // the current culture's date separator and
                                                // designators.
                                                if (type == QuestionTypes.DateQuestion)
                                                    item.Result = time.ToString("M/d/yyyy tt");
                                                else if (type == QuestionTypes.DateTimeQuestion)
                                                    item.Result = time.ToString("M/d/yyyy h:mm:ss tt");
                                            }
                                        }
                                        else if(type == QuestionTypes.FloatQuestion
                                            || type == QuestionTypes.IntegerQuestion
                                            || type == QuestionTypes.Time
                                            || type == QuestionTypes.NumricQuestion)
                                        {
                                            // Numbers are reformatted with thousands separators
                                            // and at most two decimals, so 1234.567 becomes
                                            // 1,234.57 and 5.0 becomes 5. Text that does not parse
                                            // as a number is left alone.
                                            double i = 0;
                                            if(double.TryParse(item.Result, out i))
                                                item.Result = i.ToString("#,##0.##");
                                        }
                                        // Single-value questions carry severity on the answer
                                        // itself. Multi-choice, yes/no and ruler answers are
                                        // handled in the else branch, where selected items can
                                        // carry their own severity.
                                        if(type != QuestionTypes.MultiChoice
                                            && type != QuestionTypes.YesNo
                                            && type != QuestionTypes.Ruler
                                            )
                                        {
                                            if (item.SeverityLevel != SeverityLeveles.None)
                                            {
                                                // A flagged media answer is reported only when some
                                                // media record's AnswerId matches the answer Id as a
                                                // string. Otherwise continue moves on to the next
                                                // answer without adding the question.
                                                if (type == QuestionTypes.Media)
                                                {
                                                    // Both sides are compared through ToString, so the
                                                    // match is an exact, case-sensitive string
                                                    // comparison.
                                                    MediaInfo media = data.Medias.FirstOrDefault(m => m.AnswerId.ToString() == item.Id.ToString());
                                                    if (media == null)
                                                        continue;
                                                }

                                                // The entry takes the question's properties through
                                                // CloneProperty. Each static picture is copied into
                                                // a new PictureInfo before being added, so
                                                // identifiedQuestion.StaticPictures must already be
                                                // a list at this point.
                                                IdentifiedQuestionItem identifiedQuestion = new IdentifiedQuestionItem();
                                                Helper.CloneProperty(identifiedQuestion, question);
                                                if (question.StaticPictures != null && question.StaticPictures.Count > 0)
                                                {
                                                    foreach (PictureInfo pic in question.StaticPictures)
                                                    {
                                                        PictureInfo temp = new PictureInfo();
                                                        Helper.CloneProperty(temp, pic);
                                                        identifiedQuestion.StaticPictures.Add(temp);
                                                    }
                                                }
                                                // For single-value answers the reported level is the
                                                // answer's own SeverityLevel, unchanged.
                                                identifiedQuestion.IdentifiedSeverityLevel = item.SeverityLevel;
                                                data.IdentifiedQuestions.Add(identifiedQuestion);
                                            }
                                        }
                                        else
                                        {   
                                            // For choice-type answers that have selections, the
                                            // answer's own SeverityLevel is not checked. Only the
                                            // selected items decide whether the question is
                                            // reported.
                                            if (item.SelectedItems != null && item.SelectedItems.Count() > 0)
                                            {
                                                // The question is reported when at least one
                                                // selected item has a severity other than None.
                                                if (item.SelectedItems.Count(m => m.SeverityLevel != SeverityLeveles.None) > 0)
                                                {
                                                    IdentifiedQuestionItem identifiedQuestion = new IdentifiedQuestionItem();
                                                    Helper.CloneProperty(identifiedQuestion, question);

                                                    if (question.StaticPictures != null && question.StaticPictures.Count > 0)
                                                    {
                                                        foreach (PictureInfo pic in question.StaticPictures)
                                                        {
                                                            PictureInfo temp = new PictureInfo();
                                                            Helper.CloneProperty(temp, pic);
                                                            identifiedQuestion.StaticPictures.Add(temp);
                                                        }
                                                    }

                                                    // The level is the worst among the selections,
                                                    // checked from the top: any Highest wins, then any
                                                    // Severe, otherwise Warning. Selections at None,
                                                    // Warning and Severe give Severe. Selections at None
                                                    // and Warning give Warning.
                                                    identifiedQuestion.IdentifiedSeverityLevel = SeverityLeveles.Warning;
                                                    if (item.SelectedItems.Count(m => m.SeverityLevel == SeverityLeveles.Highest) > 0)
                                                        identifiedQuestion.IdentifiedSeverityLevel = SeverityLeveles.Highest;
                                                    else if (item.SelectedItems.Count(m => m.SeverityLevel == SeverityLeveles.Severe) > 0)
                                                        identifiedQuestion.IdentifiedSeverityLevel = SeverityLeveles.Severe;

                                                    data.IdentifiedQuestions.Add(identifiedQuestion);

                                                }
                                            }
                                            else
                                            {
                                                // A choice-type answer with no selections falls back
                                                // to the answer-level severity, the same as the
                                                // single-value branch.
                                                if (item.SeverityLevel != SeverityLeveles.None)
                                                {
                                                    IdentifiedQuestionItem identifiedQuestion = new IdentifiedQuestionItem();
                                                    Helper.CloneProperty(identifiedQuestion, question);

                                                    if (question.StaticPictures != null && question.StaticPictures.Count > 0)
                                                    {
                                                        foreach (PictureInfo pic in question.StaticPictures)
                                                        {
                                                            PictureInfo temp = new PictureInfo();
                                                            Helper.CloneProperty(temp, pic);
                                                            identifiedQuestion.StaticPictures.Add(temp);
                                                        }
                                                    }

                                                    identifiedQuestion.IdentifiedSeverityLevel = item.SeverityLevel;
                                                    data.IdentifiedQuestions.Add(identifiedQuestion);
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (!IsTeam)
                    {
                        // Asset info is loaded after the scan and only for asset inspections. Team
                        // reports keep whatever Asset value the clone produced.
                        Zenlanix.Fleet.Services.Asset.AssetQueryClient assetQueryClient = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>(SystemParams.CompanyID, loginSession.SessionID);
                        data.Asset = assetQueryClient.GetAssetBasicInfoByID(SystemParams.CompanyID, data.AssetId);
                    }


                    // OrderByDescending follows the numeric order of the SeverityLeveles values
                    // and puts the largest first. LINQ ordering is stable, so questions with equal
                    // levels keep their template order.
                    data.IdentifiedQuestions = data.IdentifiedQuestions.OrderByDescending(m => m.IdentifiedSeverityLevel).ToList();

                    if (resultReportLayout != null)
                    {
                        // Each header and footer text is HTML-encoded and its line breaks turned
                        // into <br/>, so the browser can insert it as markup while the user's text
                        // stays literal.
                        resultReportLayout.PageHeaderLeft = Escape(resultReportLayout.PageHeaderLeft);
                        resultReportLayout.PageHeaderCenter = Escape(resultReportLayout.PageHeaderCenter);
                        resultReportLayout.PageHeaderRight = Escape(resultReportLayout.PageHeaderRight);

                        resultReportLayout.PageFooterLeft = Escape(resultReportLayout.PageFooterLeft);
                        resultReportLayout.PageFooterCenter = Escape(resultReportLayout.PageFooterCenter);
                        resultReportLayout.PageFooterRight = Escape(resultReportLayout.PageFooterRight);
                    }

                    // The layout may be null, either because the service returned none or because
                    // it was never requested. The report is still returned in that case.
                    data.ReportLayout = resultReportLayout;

                    return data;
                }
                else
                {
                    return null;
                }
            }
            catch(Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it HTML-encodes the text and
        /// then replaces each \n with &lt;br/&gt;. The order matters, because encoding after the
        /// replace would turn the tag into &amp;lt;br/&amp;gt;. Example: a&lt;b followed by a
        /// newline and c becomes a&amp;lt;b&lt;br/&gt;c. Carriage returns are left as they are.
        /// </summary>
        private string Escape(string html)
        {   
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }
            else return HttpUtility.HtmlEncode(html).Replace("\n", "<br/>");
        }

        /// <summary>
        /// Maps a SwitchRichContent question to the basic type the report code formats by, using
        /// SubType: 0 to DateTimeQuestion; 8, 10, 11 and 12 to NumricQuestion; 6, 9 and 16 to
        /// MultiChoice; 14 to MediaUpload; and 15 to Media. Any other SubType, and every question
        /// of another type, keeps its own QuestionType.
        /// </summary>
        private QuestionTypes ConvertQuestionType(Question q)
        {
            QuestionTypes type = q.QuestionType;
            if (type == QuestionTypes.SwitchRichContent)
            {
                switch (q.SubType)
                {
                    case 0:
                        type = QuestionTypes.DateTimeQuestion;
                        break;
                    case 8:
                    case 10:
                    case 11:
                    case 12:
                        type = QuestionTypes.NumricQuestion;
                        break;
                    case 6:
                    case 9:
                    case 16:
                        type = QuestionTypes.MultiChoice;
                        break;
                    case 14:
                        type = QuestionTypes.MediaUpload;
                        break;
                    case 15:
                        type = QuestionTypes.Media;
                        break;
                }
            }
            return type;
        }

        /// <summary>
        /// Reads id and team from the query string and fetches the PDF bytes. It then loads the
        /// inspection itself to use its template name as the file name and writes an export audit
        /// entry. The print flag changes only the audit action and extension. Any exception returns
        /// null, including a missing inspection, whose null Template throws before fileName is set.
        /// ProcessFileRequest then sends an empty attachment.pdf.
        /// </summary>
        private byte[] GetInspectionPDF(out string fileName, bool print = true)
        {
            fileName = "";
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // The id and team values come from request parameters, not from ClientData,
                    // because this path serves direct download links.
                    string id = this.Request.Params["id"];
                    var isTeam = Helper.IsTrue(this.Request.Params["team"]);
                    byte[] result = null;

                    if (isTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        result = client.GetInspectionPDF(SystemParams.CompanyID, id);
                        // A second call fetches the inspection only for its template name. The PDF
                        // bytes come from the call above.
                        var inspection = client.GetInspection(SystemParams.CompanyID, id);
                        fileName = inspection.Template.Name;
                        // The entry is written after both service calls, so it records the final
                        // file name and the PDF bytes. Team exports are logged under Inspection
                        // and asset exports under AssetInspect.
                        FICHostEnvironment.WriteExportAuditTrail(loginSession.User.UID,
                                                "Inspection",
                                                "",
                                                print ? "Print" : "Download",
                                                fileName,
                                                print ? "" : ".pdf",
                                                result);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        result = client.GetInspectionPDF(SystemParams.CompanyID, id);
                        var inspection = client.GetInspection(SystemParams.CompanyID, id);
                        fileName = inspection.Template.Name;
                        FICHostEnvironment.WriteExportAuditTrail(loginSession.User.UID,
                                               "AssetInspect",
                                               "",
                                               print ? "Print" : "Download",
                                               fileName,
                                               print ? "" : ".pdf",
                                               result);
                    }
                    return result;
                }
                else
                {
                    return null;
                }
            }
            catch(Exception)
            {
                // Every failure, including errors in the audit write, is turned into null here and
                // nothing is logged.
                return null;
            }
        }

        /// <summary>
        /// Lists form templates for the template manager. It checks the current user, not the login
        /// session, and passes user.IID to the services. ClientData is HTML-decoded and parsed as
        /// [isTeam, filterType, selectedModelId, makeId, modelId, categoryId]. Any number that does
        /// not parse becomes -1.
        /// </summary>
        private Object GetTemplates()
        {
            try
            {
                var user = this.GetCurrentUser();
                if (user != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    datas = HttpUtility.HtmlDecode(datas);
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    int filterType = 0;
                    // TryParse would leave 0 on failure, so the value is set to -1 explicitly. The
                    // same pattern follows for the make, model and category IDs.
                    if (!int.TryParse(paramData[1], out filterType))
                        filterType = -1;

                    string beSelectedModelID = HttpUtility.HtmlDecode(paramData[2]);

                    int makeId = -1;
                    if (!int.TryParse(paramData[3], out makeId))
                        makeId = -1;

                    int modelId = -1;
                    if (!int.TryParse(paramData[4], out modelId))
                        modelId = -1;

                    int cateId = -1;
                    if (!int.TryParse(paramData[5], out cateId))
                        cateId = -1;

                    FormTemplateItem[] result = null;
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        // The team service filters only by the selected model ID and the filter
                        // type.
                        result = client.GetFormTemplateItems(SystemParams.CompanyID, beSelectedModelID, user.IID, filterType);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        // The asset service also takes the make, model and category IDs, where -1
                        // stands for a value that was missing or did not parse.
                        result = client.GetAssetTemplateItems(SystemParams.CompanyID, beSelectedModelID, makeId, modelId, cateId, user.IID, filterType);
                    }
                    return result;
                }
                else
                {
                    return new FormTemplateItem[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the email list from the chosen service. ClientData here is the bare isTeam flag,
        /// not a JSON array.
        /// </summary>
        private Object GetInspectEmailList()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    // Helper.IsTrue is applied directly to the raw parameter string.
                    var IsTeam = Helper.IsTrue(datas);
                    // The template ID sent to both services is the empty string.
                    string templateId = string.Empty;
                    UserEmailInfo[] result = null;
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        result = client.GetInspectEmailList(SystemParams.CompanyID, templateId);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        result = client.GetInspectEmailList(SystemParams.CompanyID, templateId);
                    }
                    return result;
                }
                else
                {
                    return new UserEmailInfo[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Loads one template by numeric ID from the chosen service. ClientData is [isTeam, id].
        /// Convert.ToInt64 throws on a non-numeric ID, and the catch then returns the exception
        /// message.
        /// </summary>
        private Object GetTemplate()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string id = HttpUtility.HtmlDecode(paramData[1]);
                    FormTemplateInfo result = null;
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        // A null id decoded from the array would make Convert.ToInt64 return 0 and
                        // not throw.
                        result = client.GetFormTemplate(SystemParams.CompanyID, Convert.ToInt64(id));
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        result = client.GetFormTemplate(SystemParams.CompanyID, Convert.ToInt64(id));
                    }
                    return result;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Copies template id under the content given in paramData[2], which is HTML-decoded, and
        /// saves it with the session user's UID. The reply is OK and does not include the ID that
        /// the service returns for the copy.
        /// </summary>
        private Object TemplateSaveAs()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    long id = Convert.ToInt64(paramData[1]);
                    string data = HttpUtility.HtmlDecode(paramData[2]);
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        long result = client.TemplateSaveAs(SystemParams.CompanyID, id, data, loginSession.User.UID);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        long result = client.TemplateSaveAs(SystemParams.CompanyID, id, data, loginSession.User.UID);
                    }

                    // Both branches return the same OK, so the caller cannot tell which service
                    // handled the copy.
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Saves an edited template after a permission check. ClientData is [isTeam, templateJson].
        /// WeltaVex admins, and admins without Manage permission on right 1200 (team) or 1100
        /// (asset), get an empty string back. Missing page, section and question IDs are filled
        /// with GUIDs. A non-editable template saved by a user below WeltaVexAdmin only updates its
        /// email recipients. Every other case sends the whole template to UpdateTemplate. Success
        /// returns [id, Saved successfully.].
        /// </summary>
        private Object SaveTemplate()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    Zenlanix.Fleet.Services.Inspection.FormTemplateInfo i;
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string data = HttpUtility.HtmlDecode(paramData[1]); ;
                    // paramData[1] was already decoded on the line above and is decoded again
                    // here, so text like &amp;lt; reaches the JSON parser as <.
                    i = JsonConvert.DeserializeObject<Zenlanix.Fleet.Services.Inspection.FormTemplateInfo>(HttpUtility.HtmlDecode(data));

                    // The user type is read from the contractor user store by the session UID, not
                    // from the login session object.
                    var user = WeltaVex.Contractor.Users.UserManagement.GetUserByIID(loginSession.User.UID);

                    // An empty string is the refusal signal for this method. The inline comment
                    // gives its meaning to the page script.
                    if (user.UserType == WeltaVex.Contractor.Users.UserTypes.WeltaVexAdmin)
                    {
                        return "";// notallowedtoedit
                    }
                    else if (user.UserType == WeltaVex.Contractor.Users.UserTypes.Admin)
                    {
                        // Other user types skip this block and go straight to saving.
                        var permissionClient = this.CreateClient<PermissionProvider>(loginSession.SessionID);
                        var rights = permissionClient.GetUserPermissions(SystemParams.CompanyID, user.IID);
                        // An admin with no permissions at all is refused in the same way as one
                        // whose matching right is missing or below Manage.
                        if (rights.Length != 0)
                        {
                            int key = IsTeam ? 1200 : 1100;
                            // The right is chosen by target: 1200 for team templates, 1100 for
                            // asset templates. Item1 is the right and Item2 the granted permission
                            // level, which must be exactly Manage.
                            var right = rights.FirstOrDefault(m => m.Item1.Id == key);
                            if (right == null
                                || right.Item2 != Zenlanix.Fleet.Services.User.Permissions.Manage)
                                return "";// notallowedtoedit
                        }
                        else
                            return "";// notallowedtoedit
                    }
                    // IDs are filled in top-down before either save path, so every page, section
                    // and question in the template has one. Null, empty and whitespace-only IDs
                    // all count as missing.
                    if (i != null)
                    {
                        if (i.Pages != null)
                        {
                            foreach (Page page in i.Pages)
                            {
                                // Each level is checked separately, so a page that already has an
                                // ID can still have new sections and questions that need IDs.
                                if (string.IsNullOrWhiteSpace(page.Id))
                                    page.Id = Guid.NewGuid().ToString();
                                if (page.Sections != null)
                                {
                                    foreach (Section section in page.Sections)
                                    {
                                        if (string.IsNullOrWhiteSpace(section.Id))
                                            section.Id = Guid.NewGuid().ToString();
                                        if (section.Questions != null)
                                        {
                                            foreach (Question question in section.Questions)
                                            {
                                                if (string.IsNullOrWhiteSpace(question.Id))
                                                    question.Id = Guid.NewGuid().ToString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                  
                    // For a non-editable template, only the recipients are stored. The person IIDs
                    // come from EmailList, or null when it is absent, and are sent together with
                    // the free-form Emails list.
                    if (user.UserType < WeltaVex.Contractor.Users.UserTypes.WeltaVexAdmin && !i.Editable)
                    {
                        if (IsTeam)
                        {
                            var client2 = this.CreateClient<TeamIntelligenceClient>();
                            string[] persons = null;
                            if (i.EmailList != null)
                                persons = i.EmailList.Select(u => u.UserIID).ToArray();
                            client2.SetTemplateEmailList(SystemParams.CompanyID, i.Id, persons, i.Emails);
                        }
                        else
                        {
                            var client2 = this.CreateClient<AssetInspectClient>();
                            string[] persons = null;
                            if (i.EmailList != null)
                                persons = i.EmailList.Select(u => u.UserIID).ToArray();
                            client2.SetTemplateEmailList(SystemParams.CompanyID, i.Id, persons, i.Emails);
                        }
                        // The reply echoes the ID the client sent, because nothing was created or
                        // renumbered on this path.
                        return new string[] { (i.Id).ToString(), "Saved successfully." };
                    }
                    else
                    {
                        FormTemplateInfo result = null;
                        if (IsTeam)
                        {
                            var client2 = this.CreateClient<TeamIntelligenceClient>();
                            result = client2.UpdateTemplate(SystemParams.CompanyID, i, loginSession.User.UID);
                        }
                        else
                        {
                            var client2 = this.CreateClient<AssetInspectClient>();
                            result = client2.UpdateTemplate(SystemParams.CompanyID, i, loginSession.User.UID);
                        }
                        // The reply uses the Id of the template that UpdateTemplate returned, not
                        // the one that was sent.
                        return new string[] { (result.Id).ToString(), "Saved successfully." };
                    }
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Deletes template id in the chosen service, passing the session user's UID and an empty
        /// string as the last argument. It returns OK, Failed without a session, or the exception
        /// message.
        /// </summary>
        private Object DeleteTemplate()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    long id = Convert.ToInt64(paramData[1]);
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        // Both services take the same argument list: company, template ID, user
                        // UID and the empty string.
                        client.DeleteTemplate(SystemParams.CompanyID, id, loginSession.User.UID, string.Empty);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.DeleteTemplate(SystemParams.CompanyID, id, loginSession.User.UID, string.Empty);
                    }
                    
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Publishes template id in the chosen service. ClientData has the same [isTeam, id] shape
        /// as DeleteTemplate, and the session user's UID goes with the call.
        /// </summary>
        private Object PublishTemplate()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    long id = Convert.ToInt64(paramData[1]);
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        client.PublishTemplate(SystemParams.CompanyID, id, loginSession.User.UID);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.PublishTemplate(SystemParams.CompanyID, id, loginSession.User.UID);
                    }
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the company's global sections from the chosen service. ClientData is the bare
        /// isTeam flag, not an array.
        /// </summary>
        private Object GetGlobalSections()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var IsTeam = Helper.IsTrue(datas);
                    Section[] result = null;

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        result = client.GetGlobalSectionItems(SystemParams.CompanyID);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        result = client.GetGlobalSectionItems(SystemParams.CompanyID);
                    }
                    return result;
                }
                else
                {
                    return new Section[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns global questions for one template. ClientData is [isTeam, templateId], and the
        /// template ID is HTML-decoded before the lookup.
        /// </summary>
        private Object GetGlobalQuestions()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string template_id = HttpUtility.HtmlDecode(paramData[1]);
                    Question[] result = null;

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        result = client.GetGlobalQuestions(SystemParams.CompanyID, template_id);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        result = client.GetGlobalQuestions(SystemParams.CompanyID, template_id);
                    }
                    return result;
                }
                else
                {
                    return new Question[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Saves one global section deserialized from paramData[1] after HTML decoding. A section
        /// without an Id gets a GUID first. The reply [id, Saved successfully.] lets the client
        /// pick up the assigned ID.
        /// </summary>
        private Object SaveGlobalSection()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string data = HttpUtility.HtmlDecode(paramData[1]);
                    // The section object is built from the decoded JSON text. Null JSON would
                    // leave item null, and the Id check below would throw into the catch.
                    Section item = JsonConvert.DeserializeObject<Section>(data);
                    if (string.IsNullOrEmpty(item.Id))
                        item.Id = Guid.NewGuid().ToString();
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        client.UpdateGlobalSectionItem(SystemParams.CompanyID, item, loginSession.User.UID);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.UpdateGlobalSectionItem(SystemParams.CompanyID, item, loginSession.User.UID);
                    }
                    return new string[] { item.Id, "Saved successfully." };
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Saves one global question for the template in paramData[1]. That template ID is used as
        /// sent, without HTML decoding, while the question JSON in paramData[2] is decoded before
        /// parsing. The Id decides between adding and updating. The reply is [id, Saved
        /// successfully.].
        /// </summary>
        private Object SaveGlobalQuestion()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string templateid = paramData[1];
                    Question item = JsonConvert.DeserializeObject<Question>(HttpUtility.HtmlDecode(paramData[2]));
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        // An empty Id marks a new question. It gets a GUID and goes to
                        // AddGlobalQuestion. A question that already has an ID goes to
                        // UpdateGlobalQuestion.
                        if (string.IsNullOrEmpty(item.Id))
                        {
                            item.Id = Guid.NewGuid().ToString();
                            client.AddGlobalQuestion(SystemParams.CompanyID, templateid, item, loginSession.User.UID);
                        }
                        else
                        {
                            client.UpdateGlobalQuestion(SystemParams.CompanyID, templateid, item, loginSession.User.UID);
                        }
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        if (string.IsNullOrEmpty(item.Id))
                        {
                            item.Id = Guid.NewGuid().ToString();
                            client.AddGlobalQuestion(SystemParams.CompanyID, templateid, item, loginSession.User.UID);
                        }
                        else
                        {
                            client.UpdateGlobalQuestion(SystemParams.CompanyID, templateid, item, loginSession.User.UID);
                        }
                    }
                    return new string[] { item.Id, "Saved successfully." };
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Deletes global section id in the chosen service, passing an empty string before the user
        /// UID. It returns OK, Failed, or the exception message.
        /// </summary>
        private Object DeleteGlobalSection()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string id = HttpUtility.HtmlDecode(paramData[1]);
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        client.DeleteGlobalSection(SystemParams.CompanyID, id, "", loginSession.User.UID);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.DeleteGlobalSection(SystemParams.CompanyID, id, "", loginSession.User.UID);
                    }
                    
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Deletes global question id the same way DeleteGlobalSection deletes a section: company,
        /// decoded ID, an empty string and the session user's UID.
        /// </summary>
        private Object DeleteGlobalQuestion()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string id = HttpUtility.HtmlDecode(paramData[1]);
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        client.DeleteGlobalQuestion(SystemParams.CompanyID, id, "", loginSession.User.UID);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.DeleteGlobalQuestion(SystemParams.CompanyID, id, "", loginSession.User.UID);
                    }
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Fetches global sections for a list of IDs from the chosen service. ClientData is
        /// [isTeam, idsJson].
        /// </summary>
        private Object GetGlobalSectionsByID()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    // paramData[1] is a JSON array held as a string, so it is deserialized a
                    // second time to get the ID list.
                    string[] ids = JsonConvert.DeserializeObject<string[]>(paramData[1]);
                    Section[] result = null;
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        result = client.GetGlobalSection(SystemParams.CompanyID, ids);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        result = client.GetGlobalSection(SystemParams.CompanyID, ids);
                    }
                    return result;
                }
                else
                {
                    return new Section[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Loads every asset make with an empty string argument, copies each into an AssetMakeItem
        /// and returns them sorted by Name. A null makes array would throw in the foreach and come
        /// back as the error message.
        /// </summary>
        private Object GetAssetMakes()
        {
            try
            {
                var loginSession =  this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    AssetClassProvider client = this.CreateClient<AssetClassProvider>();
                    AssetMake[] makes = client.GetAssetMakes(string.Empty);
                    List<AssetMakeItem> assetMakeItems = new List<AssetMakeItem>();
                    foreach (AssetMake tmp in makes)
                    {
                        AssetMakeItem temp = new AssetMakeItem();
                        Helper.CloneProperty(temp, tmp);
                       
                        assetMakeItems.Add(temp);
                    }

                    return assetMakeItems.OrderBy(m => m.Name).ToArray();
                }
                else
                {
                    return new AssetMakeItem[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Lists the models for a make and category, copied into AssetModelItem and sorted by Name.
        /// ClientData is [makeId, category].
        /// </summary>
        private Object GetAssetModels()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // This handler reads ClientData from the posted form only, not from the query
                    // string.
                    var datas = this.Request.Form["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    int makeid = -1;
                    // int.TryParse writes 0 on failure, so a non-numeric make ID reaches the
                    // service as 0, not as the initial -1.
                    int.TryParse(paramData[0], out makeid);
                    string category = HttpUtility.HtmlDecode(paramData[1]);

                    AssetClassProvider client = this.CreateClient<AssetClassProvider>();
                    AssetModel[] makes = client.GetAssetModels(makeid, category);
                    List<AssetModelItem> assetMakeItems = new List<AssetModelItem>();
                    foreach (AssetModel tmp in makes)
                    {
                        AssetModelItem temp = new AssetModelItem();
                        Helper.CloneProperty(temp, tmp);

                        // The service's MakeId and TypeId values are copied by hand into MakeID
                        // and TypeID with their names. This happens only when they are positive,
                        // so a model without a make or type keeps what the clone left.
                        if (tmp.MakeId > 0)
                        {
                            temp.MakeID = tmp.MakeId;
                            temp.MakeName = tmp.MakeName;
                        }

                        if (tmp.TypeId > 0)
                        {
                            temp.TypeID = tmp.TypeId;
                            temp.TypeName = tmp.TypeName;
                        }

                        assetMakeItems.Add(temp);
                    }

                   return assetMakeItems.OrderBy(m => m.Name).ToArray();
                }
                else
                {
                    return new AssetModelItem[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the company's asset types as key/value pairs sorted by name, with the numeric ID
        /// turned into the key string. For example, type 7 named Excavator becomes {Key: "7",
        /// Value: "Excavator"}.
        /// </summary>
        private Object GetAssetTypes()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    AssetClassProvider client = this.CreateClient<AssetClassProvider>();
                    AssetType[] makes = client.GetAssetTypes(SystemParams.CompanyID);
                    // Sorting happens before the conversion, so the pairs come out already in name
                    // order.
                    makes = makes.OrderBy(t => t.Name).ToArray();
                    List<StringKeyValue> assetMakeItems = new List<StringKeyValue>();
                    foreach (AssetType tmp in makes)
                    {
                        StringKeyValue temp = new StringKeyValue();
                        temp.Key = tmp.ID.ToString();
                        temp.Value = tmp.Name;
                        assetMakeItems.Add(temp);
                    }
                    return assetMakeItems.ToArray();
                }
                else
                {
                    return new StringKeyValue[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Uploads the first posted file as a static picture to the chosen service. ClientData is
        /// the bare isTeam flag, HTML-decoded. The service returns a pair of strings, which reaches
        /// the browser as an object with Item1 and Item2.
        /// </summary>
        private Object UploadStaticPicture()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    datas = HttpUtility.HtmlDecode(datas);
                    var IsTeam = Helper.IsTrue(datas);
                    HttpPostedFile f = null;
                    byte[] bytes = null;
                    // Only Request.Files[0] is read. Any further files are ignored.
                    if (this.Request.Files.Count > 0)
                    {
                        f = this.Request.Files[0];
                        bytes = ConvertFile2bytes(f);
                    }

                    // The extension is everything from the last dot on, dot included, with its
                    // case kept: pump.photo.JPG gives .JPG.
                    string filetype = f.FileName.Substring(f.FileName.LastIndexOf("."));

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        Tuple<string, string> result = client.UploadStaticPicture(SystemParams.CompanyID, filetype, bytes);
                        return result;
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        Tuple<string, string> result = client.UploadStaticPicture(SystemParams.CompanyID, filetype, bytes);
                        return result;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the content the chosen service holds for picture id. ClientData is [isTeam, id],
        /// and the ID is not HTML-decoded.
        /// </summary>
        private Object GetStaticPictureContent()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string id = paramData[1];
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        return client.GetStaticPictureContent(SystemParams.CompanyID, id);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        return client.GetStaticPictureContent(SystemParams.CompanyID, id);
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Deletes static picture id in the chosen service and returns OK. ClientData is [isTeam,
        /// id], passed without decoding.
        /// </summary>
        private Object DeleteStaticPicture()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string id = paramData[1];
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        client.DeleteStaticPicture(SystemParams.CompanyID, id);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.DeleteStaticPicture(SystemParams.CompanyID, id);
                    }
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the fuel type list sorted by Value, with Unleaded Regular, Unleaded Plus and
        /// Diesel #1 moved to positions 0, 1 and 2 in that order. If one of those names is absent,
        /// FirstOrDefault gives null, Remove does nothing, and a null entry is inserted at that
        /// position.
        /// </summary>
        private Object GetFuelTypes()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // ToList on the next line builds a new list, so the Remove and Insert calls
                    // below do not change the shared FuelTypes collection.
                    var datas = Zenlanix.Fleet.Services.AssetHealth.FuelManagementClient.FuelTypes;

                    datas = datas.OrderBy(m => m.Value).ToList();

                    // Matching is on the exact display text, including case and the # in Diesel
                    // #1.
                    var unleaded = datas.FirstOrDefault(m => m.Value == "Unleaded Regular");
                    var unleaded90 = datas.FirstOrDefault(m => m.Value == "Unleaded Plus");
                    var diesel1 = datas.FirstOrDefault(m => m.Value == "Diesel #1");

                    // Each Remove takes out only the first matching entry, so a duplicate name
                    // would stay in the sorted list below the three pinned entries.
                    datas.Remove(unleaded);
                    datas.Remove(unleaded90);
                    datas.Remove(diesel1);

                    datas = datas.OrderBy(m => m.Value).ToList();

                    datas.Insert(0, unleaded);
                    datas.Insert(1, unleaded90);
                    datas.Insert(2, diesel1);

                    return datas.ToArray();
                }
                else
                {
                    return new StringKeyValue[0];
                }
            }
            catch (Exception ex)
            {
                // Unlike most handlers here, this one also writes the error to the log before
                // returning the message.
                AddLog("ERROR", "InspectionBasePage.GetFuelTypes", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Groups fuel report entries by LocalCalendarDate for the fuel log list. ClientData is
        /// [isTeam, start, end], with the same open-ended date defaults as GetInspectItems. Entries
        /// are sorted by CheckInTimeLocal, newest first, before grouping, so each day's list keeps
        /// that order. The days themselves are also returned newest first.
        /// </summary>
        private Object GetFuelReportItems()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    DateTime startDate = Helper.DBMinDateTime;
                    DateTime endDate = DateTime.MaxValue;

                    if (!DateTime.TryParse(paramData[1], out startDate))
                        startDate = Helper.DBMinDateTime;

                    if (!DateTime.TryParse(paramData[2], out endDate))
                        endDate = DateTime.MaxValue;

                    if(IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        return new FuelTruckFuelReportItemInfo[0];
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();

                        // The last argument is fixed at -1. Dates that failed to parse arrive as
                        // DBMinDateTime or DateTime.MaxValue.
                        FuelTruckFuelReportItem[] result = client.GetFuelReportItems(SystemParams.CompanyID, startDate, endDate, -1);
                        if (result == null || result.Length == 0)
                            return new FuelLogItem[0];

                        // Sorting before grouping fixes the order of entries inside each
                        // FuelLogItem, because entries are appended in the order they are met.
                        result = result.OrderByDescending(m => m.CheckInTimeLocal).ToArray();

                        List<FuelLogItem> logs = new List<FuelLogItem>();
                        foreach (FuelTruckFuelReportItem item in result)
                        {
                            FuelTruckFuelReportItemInfo fuelinfo = new FuelTruckFuelReportItemInfo();
                            Helper.CloneProperty(fuelinfo, item);

                            // Entries with equal LocalCalendarDate share one FuelLogItem. The
                            // lookup is a linear search over the groups built so far.
                            FuelLogItem temp = logs.FirstOrDefault(m => m.LocalCalendarDate == fuelinfo.LocalCalendarDate);
                            if (temp == null)
                            {
                                temp = new FuelLogItem();
                                temp.LocalCalendarDate = fuelinfo.LocalCalendarDate;
                                temp.FuelReportItems = new List<FuelTruckFuelReportItemInfo>();
                                temp.FuelReportItems.Add(fuelinfo);
                                logs.Add(temp);
                            }
                            else
                            {
                                if (temp.FuelReportItems == null)
                                    temp.FuelReportItems = new List<FuelTruckFuelReportItemInfo>();
                                temp.FuelReportItems.Add(fuelinfo);
                            }
                        }

                        // The final sort orders the groups by date. The first-seen order would
                        // usually match it already, because the entries were sorted newest first.
                        return logs.OrderByDescending(m=>m.LocalCalendarDate).ToArray();
                    }
                }
                else
                {
                    return new FuelLogItem[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Loads one fuel report and the company's header/footer from the asset service and builds
        /// a display model with preformatted number strings. The report ID is HTML-decoded and
        /// converted with Convert.ToInt64. It returns null when the report is missing or there is
        /// no session.
        /// </summary>
        private Object GetFuelReport()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string id = HttpUtility.HtmlDecode(paramData[1]);

                    FuelTruckFuelReport item = null;
                    FuelReportHeaderFooterItem headfooter = null;
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        // The header/footer is company-wide and is fetched next to the report, so
                        // one reply has everything needed to render it.
                        item = client.GetFuelReport(SystemParams.CompanyID, Convert.ToInt64(id));
                        headfooter = client.GetFuelReportHeaderFooter(SystemParams.CompanyID);
                    }
                    // A missing report returns null even when a header/footer was found.
                    if (item == null) return null;

                    FuelTruckFuelReportInfo data = new FuelTruckFuelReportInfo();
                    Helper.CloneProperty(data, item);

                    // Each value goes through FormatDouble, so TotalQty 1234.5 becomes 1,234.50
                    // followed by a space because no unit is given, and 0 becomes an empty string.
                    data.TotalQtyStr = FormatDouble(item.TotalQty);
                    data.StartMasterMeterStr = FormatDouble(item.StartMasterMeter);
                    data.EndMasterMeterStr = FormatDouble(item.EndMasterMeter);
                    data.InchesLeftonTruckStr = FormatDouble(item.InchesLeftonTruck);

                    if (item.Items != null)
                    {
                        List<FuelDetailInfo> items = new List<FuelDetailInfo>();
                        foreach (FuelDetailItem i in item.Items)
                        {
                            FuelDetailInfo temp = new FuelDetailInfo();
                            Helper.CloneProperty(temp, i);

                            // The strings are built from temp's copied values. The asset meter
                            // carries its units, so AssetMeter 5230 with hours gives 5,230.00
                            // hours.
                            temp.AssetMeterStr = FormatDouble(temp.AssetMeter, temp.AssetMeterUnits);
                            temp.MasterMeterStr = FormatDouble(temp.MasterMeter);
                            temp.QtyPumpedStr = FormatDouble(temp.QtyPumped);
                            temp.QtyOnTruckStr = FormatDouble(temp.QtyOnTruck);

                            items.Add(temp);
                        }

                        data.FuelDetailItems = items.ToArray();
                    }

                    data.HeaderFooter = headfooter;
                    return data;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the company's fuel report header/footer. ClientData is the bare isTeam flag, and
        /// the value comes from the asset-inspection service.
        /// </summary>
        private Object GetFuelReportHeaderFooter()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var IsTeam = Helper.IsTrue(datas);

                    FuelReportHeaderFooterItem headfooter = null;
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        headfooter = client.GetFuelReportHeaderFooter(SystemParams.CompanyID);
                    }

                    return headfooter;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Deserializes a header/footer item from paramData[1] after HTML decoding and stores it
        /// through the asset-inspection service. It returns OK, Failed, or the exception message.
        /// </summary>
        private Object UpdateFuelReportHeaderFooter()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string data = HttpUtility.HtmlDecode(paramData[1]);

                    FuelReportHeaderFooterItem item = JsonConvert.DeserializeObject<FuelReportHeaderFooterItem>(data);

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.UpdateFuelReportHeaderFooter(SystemParams.CompanyID, item);
                    }

                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Lists the company's users as possible fuel log recipients, using a user query client
        /// built with the session ID. An empty string is passed as the second argument. A null or
        /// empty result becomes an empty UserInfo array.
        /// </summary>
        private Object GetFuelLogEmailList()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(SystemParams.CompanyID, loginSession.SessionID);
                    
                    // The company ID is passed both when the client is created and as the customer
                    // ID of the query.
                    var emps = client.GetUsersByCustomerID(SystemParams.CompanyID, string.Empty);
                    if (emps == null || emps.Length == 0)
                        return new Zenlanix.Fleet.Services.User.UserInfo[0];
                    return emps;
                }
                else
                {
                    return new Zenlanix.Fleet.Services.User.UserInfo[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Sends fuel report reportid to a list of email addresses through the asset-inspection
        /// service. ClientData is [isTeam, reportId, recipientsJson]. It returns OK, Failed, or the
        /// exception message.
        /// </summary>
        private Object SendFuelTruckFuelReport()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();

                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string reportid = HttpUtility.HtmlDecode(paramData[1]);
                    string persons = HttpUtility.HtmlDecode(paramData[2]);
                    // paramData[2] holds a JSON array as a string, so it is HTML-decoded and
                    // parsed a second time into the email array.
                    string[] emails = JsonConvert.DeserializeObject<string[]>(persons);

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        // A non-numeric report ID makes Convert.ToInt64 throw, and the message is
                        // returned in place of OK.
                        client.SendFuelTruckFuelReport(SystemParams.CompanyID, Convert.ToInt64(reportid), emails);
                    }

                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Works like GetInspectionPDF but for fuel logs. The asset service renders report id as a
        /// PDF, the file name is fixed, and a FuelReport audit entry records Print or Download. Any
        /// exception, including a non-numeric id, returns null, which ProcessFileRequest sends as
        /// an empty attachment.pdf.
        /// </summary>
        private byte[] GetFuelReportPDF(out string fileName, bool print = true)
        {
            fileName = "";
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string id = this.Request.Params["id"];
                    var isTeam = Helper.IsTrue(this.Request.Params["team"]);
                    byte[] result = null;

                    if (isTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        result = client.GetFuelLogPDF(SystemParams.CompanyID, Convert.ToInt64(id));

                        // The fixed name is URL-encoded later in ProcessFileRequest, where .pdf is
                        // also appended.
                        fileName = "Fuel Log * Shipping Paper";
                        FICHostEnvironment.WriteExportAuditTrail(loginSession.User.UID,
                                               "FuelReport",
                                               "",
                                               print ? "Print" : "Download",
                                               fileName,
                                               print ? "" : ".pdf",
                                               result);
                    }

                    return result;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a fuel report only when the company has the FuelLog license and the session user
        /// may see it. Otherwise, or when the report does not exist, it returns null.
        /// loginSession.User is read without a null check, so callers need a current session.
        /// </summary>
        protected object GetFuelReportItem(long reportid)
        {
            var loginSession = this.GetCurrentLoginSession();
            // The license check runs before the lookup but is applied only after the report is
            // found.
            bool hasFuelLogLicense = SystemParams.HasLicense("FuelLog");
            // System admins and WeltaVex admins pass without the rights check below.
            bool isSys = loginSession.User.UserType == UserTypes.SystemAdmin || loginSession.User.UserType == UserTypes.WeltaVexAdmin;

            AssetInspectClient client = this.CreateClient<AssetInspectClient>();
            var reportItem = client.GetFuelReport(SystemParams.CompanyID, reportid);
            if (reportItem != null)
            {
                bool hasRight = this.CheckRight(SystemParams.CompanyID, ProductRights.AccessInspection, Permissions.View);
                // Because && binds more tightly than ||, this reads license && (isSys || (Admin &&
                // hasRight)). A non-admin user with the right is still refused.
                if (hasFuelLogLicense && (isSys || loginSession.User.UserType == UserTypes.Admin && hasRight)) return reportItem;
                else return null;
            }
            return null;
        }

        /// <summary>
        /// Formats positive values with thousands separators and two decimals, followed by a space
        /// and the unit. Zero, negative values and NaN give an empty string. For example, 1500 with
        /// unit gal gives 1,500.00 gal, and with no unit it gives 1,500.00 with a trailing space.
        /// The separators follow the current culture.
        /// </summary>
        public static string FormatDouble(double val, string unit = "")
        {
            if (val > 0)
                return string.Format("{0:N2}", val) + " " + unit;
            else
                return string.Empty;
        }

        /// <summary>
        /// Lists the packages created in the company, copied into InspectPackageInfo objects. A
        /// null list becomes an empty array.
        /// </summary>
        private Object GetCreatedPackages()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    InspectPackageProvider client = this.CreateClient<InspectPackageProvider>();
                    // The package provider takes only the company ID. The user is not passed.
                    var items = client.GetCreatedPackages(SystemParams.CompanyID);
                    if (items == null)
                        return new InspectPackageInfo[0];

                    var infos = new List<InspectPackageInfo>();
                    foreach(var item in items)
                    {
                        InspectPackageInfo temp = new InspectPackageInfo();
                        Helper.CloneProperty(temp, item);
                        infos.Add(temp);
                    }
                    return infos.ToArray();
                }
                else
                {
                    return new InspectPackageInfo[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Deletes package id through the package provider. Team and asset requests both use that
        /// provider. ClientData is [isTeam, id].
        /// </summary>
        private Object DeletePackage()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string id = paramData[1];
                    InspectPackageProvider client = this.CreateClient<InspectPackageProvider>();
                    client.DeletePackage(SystemParams.CompanyID, id);
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private Object GetPackageContent()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = this.Request.Params["ClientData"];
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    string id = paramData[1];
                    InspectPackageProvider client = this.CreateClient<InspectPackageProvider>();
                    client._GetPackageContent(SystemParams.CompanyID, id);
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Creates a package from ClientData, HTML-decoded and parsed as a string array. The first
        /// three strings are passed unchanged, paramData[3] is parsed as a long array and
        /// paramData[4] as a string array. The provider's string result is wrapped in a Tuple, so
        /// the browser receives {"Item1": result} and not a bare JSON string.
        /// </summary>
        private Object CreatePackage()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = HttpUtility.HtmlDecode(this.Request.Params["ClientData"]);
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);

                    // Both arrays arrive as JSON text inside the outer array, so each is
                    // deserialized again.
                    long[] ids = JsonConvert.DeserializeObject<long[]>(paramData[3]);
                    string[] data = JsonConvert.DeserializeObject<string[]>(paramData[4]);
                    InspectPackageProvider client = this.CreateClient<InspectPackageProvider>();
                    string result = client.CreatePackage(SystemParams.CompanyID, paramData[0], paramData[1], paramData[2], ids, data);
                    
                    return Tuple.Create<string>(result);
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Reads an uploaded package without importing it. The decoded ClientData text and the
        /// first posted file's bytes go to InspectPackage.FromBuffer. The package's IDs, names,
        /// notes, templates and the global items with ItemType 1 are copied into an
        /// InspectPackageData. A missing file or empty ClientData returns an empty string.
        /// </summary>
        private Object GetPackageData()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = HttpUtility.HtmlDecode(this.Request.Params["ClientData"]);
                    
                    string templateData = datas;
                    byte[] bytes = null;

                    if (this.Request.Files.Count > 0)
                    {
                        HttpPostedFile f = this.Request.Files[0];
                        bytes = ConvertFile2bytes(f);
                    }
                    if (bytes == null || string.IsNullOrEmpty(templateData))
                        return "";
                    // ClientData is passed to FromBuffer as the raw decoded text, not parsed as an
                    // array first.
                    InspectPackage package = InspectPackage.FromBuffer(templateData, bytes);
                    InspectPackageData data = new InspectPackageData();
                    // Only global items whose ItemType is 1 go into GlobalSections. Other entries
                    // in GlobalItems are left out.
                    data.GlobalSections.AddRange(package.GlobalItems.Values.Where(t => t.ItemType == 1));
                    data.IssueId = package.IssueId;
                    data.IssueName = package.IssueName;
                    data.Notes = package.Notes;
                    data.PackageId = package.PackageId;
                    data.PackageName = package.PackageName;
                    data.Templates.AddRange(package.Templates);
                    return data;
                }
                else
                {
                    return "Failed";
                }
            }
            catch (BusinessException e)
            {
                // Business errors pass their own message through to the browser.
                return e.Message;
            }
            catch (Exception)
            {
                // Any other failure, such as unreadable bytes, is reported only as Invalid
                // package. The exception is neither logged nor returned.
                return "Invalid package.";
            }
        }

        /// <summary>
        /// Imports the first posted file as a package. ClientData is [flag, idsJson, dataJson],
        /// HTML-decoded. The flag counts as true only for the exact string 1, unlike the
        /// Helper.IsTrue checks elsewhere. With no file nothing is imported, but the reply is still
        /// OK.
        /// </summary>
        private Object ImportPackage()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = HttpUtility.HtmlDecode(this.Request.Params["ClientData"]);
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);

                    // The ID and data arrays are nested JSON strings and are parsed a second time.
                    long[] ids = JsonConvert.DeserializeObject<long[]>(paramData[1]);
                    string[] data = JsonConvert.DeserializeObject<string[]>(paramData[2]);

                    byte[] bytes = null;

                    if (this.Request.Files.Count > 0)
                    {
                        HttpPostedFile f = this.Request.Files[0];
                        bytes = ConvertFile2bytes(f);
                    }
                    if (bytes != null)
                    {
                        InspectPackageProvider client = this.CreateClient<InspectPackageProvider>();
                        // The last argument is true only when paramData[0] equals 1. Values such
                        // as true or yes count as false here.
                        client.ImportPackage(SystemParams.CompanyID, bytes, ids, data, paramData[0] == "1");
                    }

                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Lists one asset's work orders. ClientData is the bare asset ID from the posted form, and
        /// a non-numeric value returns an empty list.
        /// </summary>
        private Object GetAssetWorkOrders()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string datas = this.Request.Form["ClientData"];
                    long assetId = 0;
                    if (long.TryParse(datas, out assetId))
                    {
                        var client = this.CreateClient<Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderProvider>();

                        var items = client.GetWorkOrderItemsByAsset(SystemParams.CompanyID, assetId);

                        // OrderByDescending on !Completed puts open orders first, because true
                        // sorts above false. Ties are ordered by WorkOrderNumber as strings, so 10
                        // comes before 9.
                        return items.OrderByDescending(w => !w.Completed).ThenBy(w => w.WorkOrderNumber).ToArray();
                    }
                    else
                    {
                        return new Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderListItem[0];
                    }
                    
                }
                else
                {
                    return new Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderListItem[0];
                }
            }
            catch (Exception e)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetAssetWorkOrders", e.Message, e.ToString());
                return e.Message;
            }
        }

        /// <summary>
        /// Returns report layout items from the chosen service for the value in paramData[1].
        /// ClientData from the posted form is URL-decoded, not HTML-decoded, then parsed as
        /// [isTeam, value]. Failures are logged before the message is returned.
        /// </summary>
        private Object GetInspectionLayouts()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    // URL decoding turns + into spaces and %xx sequences into characters before
                    // the JSON is parsed.
                    string datas = HttpUtility.UrlDecode(this.Request.Form["ClientData"]);
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    bool IsTeam = Helper.IsTrue(paramData[0]);
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        return client.GetReportLayoutItems(SystemParams.CompanyID, paramData[1]);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        return client.GetReportLayoutItems(SystemParams.CompanyID, paramData[1]);
                    }
                }
                else
                {
                    return new ReportLayoutItem[0];
                }
            }
            catch (Exception e)
            {
                AddLog("ERROR", "InspectionPage.GetInspectionLayouts", e.Message, e.ToString());
                return e.Message;
            }
        }

        /// <summary>
        /// Returns the full layout for the ID in paramData[1], held in a variable named
        /// template_id, from the chosen service. Without a session it returns an empty
        /// ReportLayoutItem array.
        /// </summary>
        private Object GetInspectLayout()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = HttpUtility.UrlDecode(this.Request.Form["ClientData"]);
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var template_id = paramData[1];
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        return client.GetReportLayoutInfo(SystemParams.CompanyID, template_id);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        return client.GetReportLayoutInfo(SystemParams.CompanyID, template_id);
                    }

                }
                else
                {
                    return new ReportLayoutItem[0];
                }
            }
            catch (Exception e)
            {
                AddLog("ERROR", "InspectionPage.GetInspectLayout", e.Message, e.ToString());
                return e.Message;
            }
        }

        /// <summary>
        /// Deletes layout id in the chosen service. ClientData is URL-decoded [isTeam, id]. Errors
        /// are logged and their message returned.
        /// </summary>
        private Object DeleteInspectLayout()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = HttpUtility.UrlDecode(this.Request.Form["ClientData"]);
                    var paramData = JsonConvert.DeserializeObject<string[]>(datas);
                    var IsTeam = Helper.IsTrue(paramData[0]);
                    var id = paramData[1];

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        client.DeleteReportLayout(SystemParams.CompanyID, id);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.DeleteReportLayout(SystemParams.CompanyID, id);
                    }
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                AddLog("ERROR", "InspectionPage.DeleteInspectLayout", e.Message, e.ToString());
                return e.Message;
            }
        }

        /// <summary>
        /// Saves a report layout sent as one JSON object in the URL-decoded ClientData, whose
        /// Target picks the service. A layout without an Id gets a GUID. Posted files are matched
        /// by their form field name, ignoring case: iconFile, iconCenterFile and iconRightFile set
        /// the left, center and right logos, and files under other names are ignored. It returns
        /// [id, Saved successfully.].
        /// </summary>
        private Object SaveInspectLayout()
        {
            try
            {
                var loginSession = this.GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var datas = HttpUtility.UrlDecode(this.Request.Params["ClientData"]);
                    // ClientData is read through Request.Params, so it may come from the query
                    // string or the form, while the logo files come from the posted form.
                    ReportLayoutInfo item = JsonConvert.DeserializeObject<ReportLayoutInfo>(datas);

                    if (string.IsNullOrEmpty(item.Id))
                    {
                        item.Id = Guid.NewGuid().ToString();
                    }
                    // As in UpdateInspectionReport, only the TeamIntelligence target goes to the
                    // team service. Every other value is saved as an asset layout.
                    var IsTeam = item.Target == TemplateTargets.TeamIntelligence;
                    if (this.Request.Files.Count > 0)
                    {
                        for (int i = 0; i < this.Request.Files.Count; i++)
                        {
                            HttpPostedFile f = this.Request.Files[i];
                            byte[] bytes = ConvertFile2bytes(f);
                            // AllKeys[i] is the form field name of file i, not the uploaded file's
                            // own name, which is why it is compared with the icon field names.
                            string fileName = this.Request.Files.AllKeys[i];
                            if (string.Compare("iconFile", fileName, true) == 0)
                                item.LOGO = ResManager.MakeThumbnail(bytes, 0, 180, "H");
                            else if (string.Compare("iconCenterFile", fileName, true) == 0)
                                item.CenterLOGO = ResManager.MakeThumbnail(bytes, 0, 180, "H");
                            else if (string.Compare("iconRightFile", fileName, true) == 0)
                                item.RightLOGO = ResManager.MakeThumbnail(bytes, 0, 180, "H");
                        }
                    }

                    if (IsTeam)
                    {
                        var client = this.CreateClient<TeamIntelligenceClient>();
                        client.UpdateReportLayout(SystemParams.CompanyID, item);
                    }
                    else
                    {
                        var client = this.CreateClient<AssetInspectClient>();
                        client.UpdateReportLayout(SystemParams.CompanyID, item);
                    }
                    return new string[] { item.Id, "Saved successfully." };
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                AddLog("ERROR", "InspectionPage.SaveInspectLayout", e.Message, e.ToString());
                return e.Message;
            }
        }
    }
}
