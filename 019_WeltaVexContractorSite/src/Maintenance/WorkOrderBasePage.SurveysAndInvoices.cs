/*
 * Serves client-side requests for work-order estimate attachments, survey templates, work-order
 * surveys, survey reports and invoices. Most methods read the request's "ClientData" value, HTML-
 * or URL-decode it, and often parse it as JSON. They then check for a current login session or
 * user and call a WorkOrderProvider or WorkOrderSurveyProvider client scoped to
 * SystemParams.CompanyID. Results go back as plain objects (arrays, ids, OkResult, FailedResult or
 * anonymous shapes), and most methods turn a caught exception into its message string, some after
 * logging it with AddLog. The two PDF methods read "id" (and "tt") instead, return raw bytes with
 * an out file name, and write an export audit trail.
 */
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;


namespace WeltaVex.Contractor.Site.Maintenance
{
    public partial class WorkOrderBasePage : ContractorBasePage
    {
        #region WorkOrder private methods
        /// <summary>
        /// Uploads each posted file as an attachment of one estimate. ClientData is a JSON string
        /// array: element 0 is the estimate id and element 1 is a JSON-encoded array of names, one
        /// per file in Request.Files order. For example, ["42","[\"a%20b.pdf\"]"] with one file
        /// stores that file under estimate 42, passing "a b.pdf" as userName. With no files it
        /// still returns OkResult, and without a session it returns FailedResult.
        /// </summary>
        private object AddEstimateAttachment()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string ownerType = Request.Form["ClientData"];
                    ownerType = HttpUtility.HtmlDecode(ownerType);

                    // The second element is itself JSON text, so the names array has to be
                    // deserialized a second time from dataSet[1].
                    string[] dataSet = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(ownerType);
                    var estimateId = dataSet[0];//Estimate Id
                    var names = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(dataSet[1]);//File Names
                    if (Request.Files.Count > 0)
                    {
                        // Files are sent one at a time, so an exception partway through leaves the
                        // earlier files stored and returns the exception message.
                        for (int i = 0; i < Request.Files.Count; i++)
                        {
                            HttpPostedFile objFile = null;
                            byte[] fileBytes = null;
                            objFile = Request.Files[i];
                            fileBytes = ConvertFile2bytes(objFile);
                            var fileName = objFile == null ? "" : objFile.FileName;
                            // Names are matched to files by position, so names must have at least
                            // as many entries as there are files; each one is URL-decoded on its
                            // own.
                            var userName = HttpUtility.UrlDecode(names[i]);
                            // The estimate id is converted on every pass, so a non-numeric id
                            // throws on the first file before anything is stored.
                            var attachId = CreateClient<WorkOrderProvider>().AddWorkOrderEstimateAttachment(SystemParams.CompanyID, Convert.ToInt64(estimateId), fileName, userName, fileBytes);
                        }
                    }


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
        /// Deletes one estimate attachment. ClientData here is the attachment id as plain decimal
        /// text, not JSON, and a non-numeric value throws and comes back as the message.
        /// </summary>
        private object DeleteEstimateAttachment()
        {
            try
            {

                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string attachId = Request.Form["ClientData"];
                    attachId = HttpUtility.HtmlDecode(attachId);

                    var client = CreateClient<WorkOrderProvider>();
                    client.DeleteWorkOrderEstimateAttachment(SystemParams.CompanyID, Convert.ToInt64(attachId));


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
        /// Lists survey templates for the status text in ClientData and copies each one into a
        /// SurveyTemplateClient. When the service returns null or nothing, it returns at once
        /// without the second service call.
        /// </summary>
        private object GetSurveyTemplateItems()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string status = Request.Form["ClientData"];
                    status = HttpUtility.HtmlDecode(status);

                    var client = CreateClient<WorkOrderSurveyProvider>();
                    var items = client.GetSurveyTemplateItems(SystemParams.CompanyID, status);
                    if (items == null || items.Length == 0) return new SurveyTemplateItem[0];
                    // Fetched once for the whole list. A template whose Id is among these returned
                    // ids gets InUse set to true.
                    var tids = client.GetWorkOrderSurveyTemplates(SystemParams.CompanyID);

                    var lst = new List<SurveyTemplateClient>();
                    foreach (var item in items)
                    {
                        var newItem = new SurveyTemplateClient();
                        // The copy runs first, so the InUse flag set just below is not overwritten
                        // by it.
                        Helper.CloneProperty(newItem, item);
                        // The null and length checks let an empty or missing id list leave InUse
                        // at its default. For example, items with ids 1, 2 and 3 and tids [2] flag
                        // only template 2.
                        if (tids != null && tids.Length > 0 && tids.Contains(newItem.Id))
                            newItem.InUse = true;
                        lst.Add(newItem);
                    }

                    return lst.ToArray();
                }
                return new SurveyTemplateClient[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetSurveyTemplateItems", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Loads one template by the integer id in ClientData. A null service result and a missing
        /// session both give an empty SurveyTemplateInfo, while a non-numeric id throws and is
        /// logged.
        /// </summary>
        private object GetSurveyTemplateInfo()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string tempId = Request.Form["ClientData"];

                    var tid = Convert.ToInt32(HttpUtility.HtmlDecode(tempId));

                    var client = CreateClient<WorkOrderSurveyProvider>();
                    var item = client.GetSurveyTemplateInfo(SystemParams.CompanyID, tid);
                    if (item == null) return new SurveyTemplateInfo();

                    return item;
                }
                return new SurveyTemplateInfo();
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetSurveyTemplateItems", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves a survey template posted as JSON and returns its id. Before saving, any question
        /// whose Id is null, empty or whitespace gets a new GUID string, so every question reaches
        /// the service with an id. Questions that already have ids keep them.
        /// </summary>
        private object SaveSurveyTemplate()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string survey = Request.Form["ClientData"];
                    survey = HttpUtility.HtmlDecode(survey);

                    var fsurvey = Newtonsoft.Json.JsonConvert.DeserializeObject<SurveyTemplateInfo>(survey);
                    if (fsurvey.Questions != null && fsurvey.Questions.Count > 0)
                    {
                        foreach (var q in fsurvey.Questions)
                        {
                            if (string.IsNullOrWhiteSpace(q.Id))
                                q.Id = Guid.NewGuid().ToString();
                        }
                    }
                    // An Id of -1 marks a new template. The id returned by AddNewSurveyTemplate is
                    // written back, so callers get the new id. Any other value, including 0, goes
                    // to UpdateSurveyTemplate.
                    if (fsurvey.Id == -1)
                    {
                        fsurvey.Id = CreateClient<WorkOrderSurveyProvider>().AddNewSurveyTemplate(SystemParams.CompanyID, fsurvey);
                    }
                    else
                    {
                        CreateClient<WorkOrderSurveyProvider>().UpdateSurveyTemplate(SystemParams.CompanyID, fsurvey);
                    }

                    return fsurvey.Id;

                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes the template whose integer id is the decoded ClientData text.
        /// </summary>
        private object DeleteSurveyTemplate()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string fid = Request.Form["ClientData"];
                    int tid = Convert.ToInt32(HttpUtility.HtmlDecode(fid));

                    var client = CreateClient<WorkOrderSurveyProvider>();
                    client.DeleteSurveyTemplate(SystemParams.CompanyID, tid);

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
        /// Creates surveys from one template for several work-order survey ids. This method checks
        /// GetCurrentUser rather than the login session and reads Request.Params, which also looks
        /// at the query string and cookies. ClientData is a string array such as ["[5,7]","3"],
        /// which calls CreateWorkOrderSurveys with ids 5 and 7 and template 3.
        /// </summary>
        private object SendWorkOrderSurveys()
        {
            try
            {
                var userInfo = GetCurrentUser();
                if (userInfo != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    string[] data = JsonConvert.DeserializeObject<string[]>(clientData);

                    var wosids = JsonConvert.DeserializeObject<long[]>(data[0]);

                    var templateId = Convert.ToInt32(data[1]);

                    CreateClient<WorkOrderSurveyProvider>()
                        .CreateWorkOrderSurveys(SystemParams.CompanyID, wosids, templateId);
                }

                // An empty string comes back both on success and when there is no user, so callers
                // can only tell failure from a non-empty message.
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Creates surveys for a single work order from a template and a list of contacts.
        /// ClientData is [work-order id, template id, JSON array of ContactInfo], with the third
        /// element deserialized separately. As in SendWorkOrderSurveys, the result is "" unless an
        /// exception occurs.
        /// </summary>
        private object CreateWorkOrderSurveysByContacts()
        {
            try
            {
                var userInfo = GetCurrentUser();
                if (userInfo != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    string[] data = JsonConvert.DeserializeObject<string[]>(clientData);

                    var wid = Convert.ToInt64(data[0]);

                    var templateId = Convert.ToInt32(data[1]);
                    var contacts = JsonConvert.DeserializeObject<ContactInfo[]>(data[2]);

                    CreateClient<WorkOrderSurveyProvider>()
                        .CreateWorkOrderSurveysByContacts(SystemParams.CompanyID, wid, templateId, contacts);
                }

                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Fetches survey items by id. ClientData here is comma-separated text, not JSON: "12,15"
        /// becomes [12, 15]. Spaces around a number are accepted by Convert.ToInt64, but an empty
        /// entry (for example a trailing comma) throws. That error is logged and its message is
        /// returned.
        /// </summary>
        private object GetWorkOrderSurveysByIDs()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    var splitVals = clientData.Split(new char[] { ',' });
                    List<long> newIds = new List<long>();
                    foreach (var val in splitVals)
                    {
                        newIds.Add(Convert.ToInt64(val));
                    }

                    var client = CreateClient<WorkOrderSurveyProvider>();
                    var items = client.GetWorkOrderSurveyItemsBySurveyIds(SystemParams.CompanyID, newIds.ToArray());
                    if (items == null || items.Length == 0) return new WorkOrderSurveyInfo[0];

                    // Each service item is copied into a new WorkOrderSurveyInfo before return,
                    // and an empty or null result short-circuits to an empty array.
                    var lst = new List<WorkOrderSurveyInfo>();
                    foreach (var item in items)
                    {
                        var newitem = new WorkOrderSurveyInfo();
                        Helper.CloneProperty(newitem, item);
                        lst.Add(newitem);
                    }

                    return lst.ToArray();
                }
                return new WorkOrderSurveyInfo[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderSurveys", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Filters a work order's surveys. The ClientData array holds, in order: 0 work-order id, 1
        /// and 2 a first date range, 3 text passed through one more HTML decode, 4 JSON int array,
        /// 5 JSON string array of contact types, 6 integer type, and 7 and 8 a second date range.
        /// Element 4 is passed as fstatus and element 6 as stype.
        /// </summary>
        private object GetWorkOrderSurveys()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    string[] param = JsonConvert.DeserializeObject<string[]>(clientData);

                    var wid = Convert.ToInt32(param[0]);
                    var dtFrom = Helper.DBMinDateTime;
                    var dtTo = DateTime.MaxValue;
                    // TryParse resets the out value to default(DateTime) on failure, so the
                    // fallback assignment is what restores DBMinDateTime. The initial values set
                    // above are always overwritten by TryParse.
                    if (!DateTime.TryParse(param[1], out dtFrom)) dtFrom = Helper.DBMinDateTime;
                    // An end date that cannot be parsed becomes DateTime.MaxValue, which the
                    // service call below turns into null. For example, param[2] = "" results in an
                    // open-ended upper bound.
                    if (!DateTime.TryParse(param[2], out dtTo)) dtTo = DateTime.MaxValue;
                    var fstatus = JsonConvert.DeserializeObject<int[]>(param[4]);
                    var lstContactType = JsonConvert.DeserializeObject<string[]>(param[5]);

                    var stype = Convert.ToInt32(param[6]);
                    var dtsFrom = Helper.DBMinDateTime;
                    var dtsTo = DateTime.MaxValue;
                   
                    if (!DateTime.TryParse(param[7], out dtsFrom)) dtsFrom = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(param[8], out dtsTo)) dtsTo = DateTime.MaxValue;

 
                    var client = CreateClient<WorkOrderSurveyProvider>();
                    // Both MaxValue end dates are mapped to null here, while start dates are
                    // always sent, with DBMinDateTime standing for no lower bound.
                    var items = client.GetWorkOrderSurveyItems(SystemParams.CompanyID, wid, dtFrom,
                         dtTo == DateTime.MaxValue ? (DateTime?)null : dtTo, HttpUtility.HtmlDecode(param[3]), fstatus,
                         lstContactType, stype, dtsFrom, dtsTo == DateTime.MaxValue ? (DateTime?)null : dtsTo);
                    if (items == null || items.Length == 0) return new WorkOrderSurveyInfo[0];

                    var lst = new List<WorkOrderSurveyInfo>();
                    foreach (var item in items)
                    {
                        var newitem = new WorkOrderSurveyInfo();
                        Helper.CloneProperty(newitem, item);
                        // OrderBy is a stable ascending sort on SurveyOptOut_BC, so contacts with
                        // equal values keep the order the service returned.
                        if (newitem.Contacts.Count > 0)
                            newitem.Contacts = newitem.Contacts.OrderBy(m => m.SurveyOptOut_BC).ToList();
                        lst.Add(newitem);
                    }

                    return lst.ToArray();
                }
                return new WorkOrderSurveyInfo[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderSurveys", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Sets or clears the do-not-send flag on one work-order survey. ClientData is [survey id,
        /// flag text], and Helper.IsTrue turns the flag text into the boolean.
        /// </summary>
        private object SetDoNotSendSurvey()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    string[] prms = JsonConvert.DeserializeObject<string[]>(clientData);

                    var wosid = Convert.ToInt64(prms[0]);
                    var doNotSend = Helper.IsTrue(prms[1]);
                    CreateClient<WorkOrderSurveyProvider>().SetDoNotSendSurvey(SystemParams.CompanyID, wosid, doNotSend);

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
        /// Returns one survey's result wrapped as the SurveyData of a WorkOrderSurveyResultItem.
        /// The id is parsed with Convert.ToInt32. Without a session it returns an empty
        /// WorkOrderSurveyResult instead of the wrapper.
        /// </summary>
        private object GetWorkOrderSurveyResult()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string wosid = Request.Form["ClientData"];
                    var sid = Convert.ToInt32(HttpUtility.HtmlDecode(wosid));

                    var client = CreateClient<WorkOrderSurveyProvider>();
                    var item = client.GetWorkOrderSurveyResult(SystemParams.CompanyID, sid);

                    var result = new WorkOrderSurveyResultItem();
                    result.SurveyData = item;
                    return result;


                }
                return new WorkOrderSurveyResult();
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderSurveyResult", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the survey PDF for the id in the "id" request parameter. The print flag only
        /// changes the audit record: the action becomes "Print" or "DownLoad", and the extension is
        /// recorded only for downloads. It returns null without a session or on any exception, and
        /// nothing is logged.
        /// </summary>
        private byte[] GetWorkOrderSurveyPDF(out string fileName, bool print = true)
        {
            // The out parameter has to be set before any return; callers see "" whenever the bytes
            // were not fetched.
            fileName = "";
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string sidt = Request.Params["id"];
                    byte[] fileBytes = null;
                    var client = CreateClient<WorkOrderSurveyProvider>();
                    fileBytes = client.GetWorkOrderSurveyPDF(SystemParams.CompanyID, Convert.ToInt64(sidt));
                    fileName = "Work Order Survey";
                    // The audit record is written only after the bytes arrive. If writing it
                    // throws, the catch discards the bytes and returns null, even though fileName
                    // was already set.
                    FI.FIC.FICHostEnvironment.WriteExportAuditTrail(logonSession.User.UID, "WorkOrderSurvey", "", (print ? "Print" : "DownLoad"), fileName + ".pdf", (print ? "" : ".pdf"), fileBytes);
                    return fileBytes;
                }
                return null;
            }
            catch(Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Returns a work-order report PDF for the "id" and "tt" request parameters and audits it
        /// as an export. A missing "tt" reaches Convert.ToInt32 as null and becomes 0, which
        /// selects the template described by the comment below. Failures return null with fileName
        /// left at "".
        /// </summary>
        private byte[] GetWorkOrderReportPDF(out string fileName)
        {
            fileName = "";
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string widt = Request.Params["id"];
                    string ttt = Request.Params["tt"];// "0": default Tran-template
                    byte[] fileBytes = null;
                    var client = CreateClient<WorkOrderProvider>();
                    fileBytes = client.GetWorkOrderPDF(SystemParams.CompanyID, Convert.ToInt64(widt), Convert.ToInt32(ttt));
                    fileName = "Work Order Report";
                    FI.FIC.FICHostEnvironment.WriteExportAuditTrail(logonSession.User.UID, "WorkOrderReport", "", "", fileName + ".pdf", ".pdf", fileBytes);
                    return fileBytes;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Returns the survey report for a template. ClientData is [template id, start date, end
        /// date, JSON int array, JSON string array], each string element HTML-decoded again. The
        /// service report is returned unchanged, and null comes back both without a session and on
        /// any exception.
        /// </summary>
        private object GetSurveyTemplateReport()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string clientData = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    string[] param = JsonConvert.DeserializeObject<string[]>(clientData);

                    string tid = HttpUtility.HtmlDecode(param[0]);
                    string sdt = HttpUtility.HtmlDecode(param[1]);
                    string edt = HttpUtility.HtmlDecode(param[2]);
                    var qstype = JsonConvert.DeserializeObject<int[]>(param[3]);
                    var qstatus = JsonConvert.DeserializeObject<string[]>(param[4]);
                    DateTime? fdt;
                    DateTime? edttm;
                    fdt = null;
                    edttm = null;
                    var dtFrom = DateTime.Now;
                    var dtTo = DateTime.Now;
                    // The DateTime.Now starting values are never used: fdt and edttm stay null
                    // unless parsing succeeds, so an unparseable date means no bound at all.
                    // GetWorkOrderSurveys uses sentinel dates instead.
                    if (DateTime.TryParse(sdt, out dtFrom))
                    {
                        fdt = dtFrom;
                    }
                    if (DateTime.TryParse(edt, out dtTo))
                    {
                        edttm = dtTo;
                    }

                    var client = CreateClient<WorkOrderSurveyProvider>();
                    var items = client.GetWorkOrderSurveyReport(SystemParams.CompanyID, 
                        Convert.ToInt32(tid), fdt, edttm, qstype,qstatus);
                    return items;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the same survey report as GetSurveyTemplateReport and emails it as HTML to each
        /// recipient. ClientData is URL-decoded, then split on the 'ª' character. The first part is
        /// the report's JSON parameter array and the second is a JSON array of key/value pairs,
        /// where Key is the display name and Value the address. It returns null on success and a
        /// message string otherwise.
        /// </summary>
        private object GetSurveyTemplateEmail()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string clientData = HttpUtility.UrlDecode(Request.Params["ClientData"]);

                    string[] prms = clientData.Split('ª');
                    string[] param = JsonConvert.DeserializeObject<string[]>(prms[0]);

                    string tid = HttpUtility.HtmlDecode(param[0]);
                    string sdt = HttpUtility.HtmlDecode(param[1]);
                    string edt = HttpUtility.HtmlDecode(param[2]);
                    var qstype = JsonConvert.DeserializeObject<int[]>(param[3]);
                    var qstatus = JsonConvert.DeserializeObject<string[]>(param[4]);
                    
                    DateTime? fdt;
                    DateTime? edttm;
                    fdt = null;
                    edttm = null;
                    var dtFrom = DateTime.Now;
                    var dtTo = DateTime.Now;
                    if (DateTime.TryParse(sdt, out dtFrom))
                    {
                        fdt = dtFrom;
                    }
                    if (DateTime.TryParse(edt, out dtTo))
                    {
                        edttm = dtTo;
                    }

                    var client = CreateClient<WorkOrderSurveyProvider>();
                    var items = client.GetWorkOrderSurveyReport(SystemParams.CompanyID,
                        Convert.ToInt32(tid), fdt, edttm, qstype, qstatus); 


                    // prms[1] must exist, so ClientData with no separator throws here; that error
                    // is logged and its message returned.
                    var emails = JsonConvert.DeserializeObject<Zenlanix.ServiceModel.StringKeyValue[]>(prms[1]);

                    // The report is rendered once for all recipients. Item1 is the HTML text, and
                    // Item2 holds key/byte-array image pairs that are attached below.
                    var rpt = WeltaVex.Contractor.Maintenance.WorkOrderManager.GetSurveyReportEmail(items);

                    var subject = "Survey Report - Template: " + items.TemplateName;

                    foreach(var email in emails)
                    {
                        // Built inside the loop, so each message gets its own view and its own
                        // image streams rather than sharing them across messages.
                        var av = System.Net.Mail.AlternateView.CreateAlternateViewFromString(rpt.Item1, System.Text.Encoding.Default, "text/html");
                        //add image
                        foreach(var img in rpt.Item2)
                        {
                            // Each image's ContentId is its key, so an img tag in the HTML that
                            // points to cid:<key> resolves to these bytes, sent as JPEG.
                            av.LinkedResources.Add(new System.Net.Mail.LinkedResource(new System.IO.MemoryStream(img.Value), "image/jpeg") { ContentId = img.Key });
                        }
                        // The same HTML is used both as the body and as the alternate view, which
                        // is the only view that carries the linked images.
                        System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage
                        {
                            Subject = subject,
                            To = { new System.Net.Mail.MailAddress(email.Value, email.Key) },
                            Body = rpt.Item1,
                            IsBodyHtml = true,
                            AlternateViews = { av}
                        };
                         
                        // Mails go out one by one, so a send failure stops the loop. Recipients
                        // earlier in the list have already been sent their message when the error
                        // text is returned.
                        SystemParams.SendMail(mail);
                    }
                    return null;
                }
                return "Unknown error occurs.";
            }
            catch (Exception ex)
            {
                AddLog("Error", "GetSurveyTemplateEmail", ex.Message, ex.ToString());
                return ex.Message;
            }
        }
        /// <summary>
        /// Builds a preview link for the survey id in ClientData and returns it as a one-element
        /// string array. With site address S, sid 9 and company id C, the result is
        /// S/wosurvey?sid=9&amp;cid=C&amp;preview=1. The sid is URL-decoded but inserted into the
        /// link without escaping.
        /// </summary>
        private object GetSurveyPreviewUrl()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string sid = HttpUtility.UrlDecode(Request.Params["ClientData"]);

                    var customerClient = CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>();
                    var cid = SystemParams.CompanyID;
                    var customer = customerClient.GetCustomerDetail(cid);
                    return new string[] { customer.CustomerSiteAddress + "/wosurvey?sid=" + sid + "&cid=" + cid + "&preview=1" };
                }

                return "Id is required.";
            }
            catch (Exception ex)
            {
                AddLog("Error", "GetSurveyTemplateEmail", ex.Message, ex.ToString());
                return ex.Message;
            }
        }
        /// <summary>
        /// Lists a work order's invoices as an anonymous { id, invoices } object. Each invoice is
        /// copied and gets its attachments and, depending on its status, payment details. An empty
        /// result still returns the requested id, and a missing session returns id -1.
        /// </summary>
        private object GetWorkOrderInvoices()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string woid = Request.Form["ClientData"];

                    var wid = Convert.ToInt64(HttpUtility.HtmlDecode(woid));
                    var client = CreateClient<WorkOrderProvider>();
                    var items = client.GetWorkOrderInvoices(SystemParams.CompanyID, wid);
                    if (items == null || items.Length == 0) return new { id = wid, invoices = new WorkOrderInvoiceInfoItem[0] };

                    var lst = new List<WorkOrderInvoiceInfoItem>();
                    foreach (var item in items)
                    {
                        var newItem = new WorkOrderInvoiceInfoItem();
                        Helper.CloneProperty(newItem, item);
                        // One attachment call per invoice, plus one payment call per paid invoice.
                        // For example, 3 invoices with 1 paid make 1 + 3 + 1 = 5 service calls.
                        var atts = client.GetWorkOrderInvoiceAttachments(SystemParams.CompanyID, newItem.Id);
                        // When no attachments come back, Attachments is not assigned here.
                        if (atts != null && atts.Length > 0)
                        {
                            var lstAtts = new List<WorkOrderAttachmentItem>();
                            foreach (var att in atts)
                            {
                                var newAtt = new WorkOrderAttachmentItem();
                                Helper.CloneProperty(newAtt, att);
                                lstAtts.Add(newAtt);
                            }
                            newItem.Attachments = lstAtts.ToArray();
                        }

                        if (newItem.Status == WorkOrderInvoiceStatus.Paid)
                        {
                            // The inner try keeps a failed payment lookup from dropping the
                            // invoice: the error is logged, PaymentItem is simply not set, and the
                            // invoice is still added.
                            try
                            {
                                var payment = client.GetWorkOrderInvoicePayment(SystemParams.CompanyID, newItem.Id);
                                if (payment != null)
                                {
                                    var newPayment = new PaymentItem();
                                    Helper.CloneProperty(newPayment, payment);
                                    newItem.PaymentItem = newPayment;
                                }
                            }
                            catch (Exception ex)
                            {
                                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderInvoices.GetWorkOrderInvoicePayment", ex.Message, ex.ToString());
                            }
                        }
                        else if (newItem.Status == WorkOrderInvoiceStatus.Credit)
                        {
                            try
                            {
                                // Credit invoices have no payment lookup. Their PaymentItem is
                                // built from the invoice's own fields, with PaymentMethod mapped
                                // to PaymentType and PaymentEnteredOnLocal to CreatedLocal.
                                newItem.PaymentItem = new PaymentItem {
                                    CheckNumber = newItem.CheckNumber,
                                    PaymentEnteredByName = newItem.PaymentEnteredByName,
                                    PaymentType = newItem.PaymentMethod,
                                    CreatedLocal = newItem.PaymentEnteredOnLocal };
                            }
                            catch (Exception ex)
                            {
                                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderInvoices.GetWorkOrderInvoicePayment", ex.Message, ex.ToString());
                            }
                        }
                        lst.Add(newItem);
                    }

                    return new { id = wid, invoices = lst.ToArray() };
                }
                return new { id = -1, invoices = new WorkOrderInvoiceInfoItem[0] };
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderInvoices", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves an invoice posted as JSON, using the same -1 rule as SaveSurveyTemplate. An Id of
        /// -1 adds a new invoice and writes back the new id, any other Id updates the existing one,
        /// and the id is returned either way.
        /// </summary>
        private object SaveWorkOrderInvoice()
        {
            try
            {
                var logonSession = GetCurrentLoginSession();
                if (logonSession != null)
                {
                    string invoice = Request.Form["ClientData"];
                    invoice = HttpUtility.HtmlDecode(invoice);

                    var finvoice = Newtonsoft.Json.JsonConvert.DeserializeObject<Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderInvoiceInfo>(invoice);
                    
                    if (finvoice.Id == -1)
                    {
                        finvoice.Id = CreateClient<WorkOrderProvider>().AddNewWorkOrderInvoice(SystemParams.CompanyID, finvoice);
                    }
                    else
                    {
                        CreateClient<WorkOrderProvider>().UpdateWorkOrderInvoice(SystemParams.CompanyID, finvoice);
                    }

                    return finvoice.Id;

                }
                return FailedResult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
    }
}
