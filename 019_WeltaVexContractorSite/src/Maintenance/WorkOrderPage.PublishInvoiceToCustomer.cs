/*
 * Server-side handlers for a work-order page's AJAX calls, mostly about invoices plus a few
 * company settings, followers, widgets and text-message status. Most handlers follow one pattern:
 * require a current login session, HTML-decode the posted "ClientData" value (often a JSON string
 * array), call a WorkOrderProvider, BusinessPartnerProvider or UserProfileProvider client or a
 * SystemParams key, and return a result object. Any exception is caught and its message is
 * returned as the response instead of being thrown. Settings handlers read and write named string
 * parameters through SystemParams, so each Get handler reads back whatever its matching Set
 * handler stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WeltaVex.Contractor.MapView;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Standard;
using Zenlanix.ServiceModel;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services.Partner;
using System.Web.Script.Serialization;
using WeltaVex.Contractor.Users;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;
using UserTypes = Zenlanix.Fleet.Services.User.UserTypes;
using StringKeyValue = Zenlanix.ServiceModel.StringKeyValue;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public partial class WorkOrderBasePage : ContractorBasePage
    {
        #region Workorder Invoice and Estimate
        /// <summary>
        /// Expects ClientData as a JSON string array: [invoice id, customer id, JSON array of
        /// follower key/value pairs, message text, "1" to include the attachment]. The attachment
        /// comes from either an uploaded file or a stored estimate attachment described by
        /// "AttaData". An uploaded file takes precedence over AttaData. Returns "" on success and
        /// also when there is no session; otherwise it returns a localized size message or an
        /// exception message.
        /// </summary>
        object PublishInvoiceToCustomer()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = System.Web.HttpUtility.HtmlDecode(base.Request.Params["ClientData"]);
                    var clientData = JsonConvert.DeserializeObject<string[]>(data);

                    long invoiceId = Convert.ToInt64(clientData[0]);
                    long customerId = Convert.ToInt64(clientData[1]);
                    var followers = JsonConvert.DeserializeObject<StringKeyValue[]>(clientData[2]);
                    var phoneMessage = clientData[3];
                    // Only the exact string "1" turns this on. "0", "true" or an empty string all
                    // leave it false.
                    bool includeAttachment = clientData[4] == "1";

                    // AttaData is optional. When it is absent or blank, attaData stays null and
                    // only an uploaded file can supply the attachment.
                    AttaDataInfo attaData = null;
                    var serializedAttaData = System.Web.HttpUtility.HtmlDecode(base.Request.Params["AttaData"]);
                    if (!string.IsNullOrWhiteSpace(serializedAttaData))
                        attaData = JsonConvert.DeserializeObject<AttaDataInfo>(serializedAttaData);

                    var wpClient = CreateClient<WorkOrderProvider>();
                    string attachmentName = null;
                    byte[] attachmentData = null;
                    // Both attachment sources set this flag. It is checked before the invoice is
                    // published, so an oversized attachment stops the publish as well as the text
                    // message.
                    bool isTooLarge = false;
                    if (base.Request.Files.Count > 0)
                    {
                        // The unconditional break at the end of the body means only the first
                        // uploaded file is read, even when several are posted.
                        for (var i = 0; i < base.Request.Files.Count; i++)
                        {
                            var file = base.Request.Files[i];
                            attachmentName = file.FileName;
                            attachmentData = ConvertFile2bytes(file);

                            // don't check the size of image attachments
                            if (file.ContentType?.StartsWith("image/") != true)
                            {
                                if (attachmentData.Length > MaxAttachmentSize)
                                {
                                    isTooLarge = true;
                                }
                            }

                            break;
                        }
                    }
                    else if (attaData != null)
                    {
                        // A non-blank caption is preferred over the stored file name as the
                        // attachment's display name.
                        attachmentName = string.IsNullOrWhiteSpace(attaData.Caption) ? attaData.FileName : attaData.Caption;
                        var attaContent = wpClient.GetWorkOrderEstimateAttachmentData(SystemParams.CompanyID, attaData.Id);
                        // if system can't find attachment file, attatchmentData will be null.
                        if (attaContent != null)
                        {
                            // Item1 is appended as a suffix unless the name already ends with it.
                            // For example, if Item1 were ".pdf", the caption "Brake quote" becomes
                            // "Brake quote.pdf", while "Brake quote.pdf" is left unchanged.
                            if (!attachmentName.EndsWith(attaContent.Item1))
                                attachmentName += attaContent.Item1;
                            attachmentData = attaContent.Item2;
                            // The null-conditional comparison is false when Item2 is null, so a
                            // missing byte array never counts as too large.
                            if (attachmentData?.Length > MaxAttachmentSize)
                            {
                                isTooLarge = true;
                            }
                        }
                    }

                    var languageCode = GetLanguageCookie();
                    if (isTooLarge)
                    {
                        return SystemParams.GetTextByKey(languageCode, "P_WO_ATTACHMENTSIZEEXCEEDSTHEMAXIMUMTIPS", "Attachment size exceeds the maximum allowed to be sent (1.2MB).");
                    }

                    // The publish happens before any text message is sent. If sending later fails,
                    // the invoice still stays published and the method still returns "".
                    wpClient.PublishInvoiceToCustomer(SystemParams.CompanyID, invoiceId);
                    if (followers != null && followers.Length > 0)
                    {
                        // Keys and values are taken in the same order, so pNumbers[i] belongs to
                        // the follower whose key is at position i in pIds. For keys ["12","40"],
                        // pIds becomes "12;40".
                        var keys = followers.Select(m => m.Key).ToArray();
                        var pNumbers = followers.Select(m=>m.Value).ToArray();
                        var pIds = string.Join(";", keys);

                        try
                        {
                            wpClient.SendTextMessage(SystemParams.CompanyID, customerId, pIds, pNumbers, phoneMessage, includeAttachment, attachmentName, attachmentData);
                        }                       
                        catch (BusinessException exp)
                        {
                            this.AddLog("ERROR", "WorkOrderBasePage.PublishInvoiceToCustomer.SendTextMessage", exp.Message, exp.ToString());
                            if (exp.ErrorCode == (int)ErrorCodes.FileSizeTooBig)
                            {
                                return SystemParams.GetTextByKey(languageCode, "P_WO_ATTACHMENTSIZEEXCEEDSTHEMAXIMUMTIPS", "Attachment size exceeds the maximum allowed to be sent (1.2MB).");
                            }
                        }
                        catch (Exception exp)
                        {
                            this.AddLog("ERROR", "WorkOrderBasePage.PublishInvoiceToCustomer.SendTextMessage", exp.Message, exp.ToString());
                        }                       
                    }
                }

                return "";
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// ClientData is a single HTML-encoded invoice id rather than a JSON array. A null value
        /// converts to 0 through Convert.ToInt64, and non-numeric text throws; that exception's
        /// message becomes the response.
        /// </summary>
        object DeleteWorkOrderInvoice()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    long invoiceId = Convert.ToInt64(System.Web.HttpUtility.HtmlDecode(data));

                    var wpClient = CreateClient<WorkOrderProvider>();
                    wpClient.DeleteWorkOrderInvoice(SystemParams.CompanyID, invoiceId);
                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Same input shape as DeleteWorkOrderInvoice: one invoice id, with OkResult on success and
        /// FailedResult when there is no session.
        /// </summary>
        object RevokeWorkOrderInvoice()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    long invoiceId = Convert.ToInt64(System.Web.HttpUtility.HtmlDecode(data));

                    var wpClient = CreateClient<WorkOrderProvider>();
                    wpClient.RevokeWorkOrderInvoice(SystemParams.CompanyID, invoiceId);
                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// ClientData is a JSON array [invoice id, payment method, check number]. An array with
        /// fewer than three elements throws an index exception, and its message is returned.
        /// </summary>
        object MarkAsPaid()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    var json = System.Web.HttpUtility.HtmlDecode(data);
                    var clientData = JsonConvert.DeserializeObject<string[]>(json);
                    long invoiceId = Convert.ToInt64(clientData[0]);
                    // Only Id, Status, PaymentMethod and CheckNumber are set here. Every other
                    // WorkOrderInvoiceInfo property keeps its default value when passed to
                    // MarkAsPaid.
                    WorkOrderInvoiceInfo invoice = new WorkOrderInvoiceInfo
                    {
                        Id = invoiceId,
                        Status = WorkOrderInvoiceStatus.Paid,
                        PaymentMethod = clientData[1],
                        CheckNumber = clientData[2]
                    };

                    var wpClient = CreateClient<WorkOrderProvider>();
                    wpClient.MarkAsPaid(SystemParams.CompanyID, invoice);
                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Takes a single invoice id, in the same form as DeleteWorkOrderInvoice.
        /// </summary>
        object CancelPayment()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    long invoiceId = Convert.ToInt64(System.Web.HttpUtility.HtmlDecode(data));

                    var wpClient = CreateClient<WorkOrderProvider>();
                    wpClient.CancelPayment(SystemParams.CompanyID, invoiceId);
                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        object ChangeWOInvoiceCustomerVisible()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    string json = System.Web.HttpUtility.HtmlDecode(data);
                    var clientData = JsonConvert.DeserializeObject<string[]>(json);
                    long invoiceId = Convert.ToInt64(clientData[0]);
                    // The second element is parsed as an integer: "1" makes the invoice visible,
                    // any other integer hides it, and non-numeric text throws.
                    bool isVisible = Convert.ToInt32(clientData[1]) == 1;

                    var wpClient = CreateClient<WorkOrderProvider>();
                    wpClient.ChangeWOInvoiceCustomerVisible(SystemParams.CompanyID, invoiceId, isVisible);
                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Returns null both when there is no session and when the provider has no payment for the
        /// invoice. The client therefore cannot tell these two cases apart.
        /// </summary>
        object GetWorkOrderInvoicePayment()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    long invoiceId = Convert.ToInt64(System.Web.HttpUtility.HtmlDecode(data));

                    var wpClient = CreateClient<WorkOrderProvider>();
                    var info = wpClient.GetWorkOrderInvoicePayment(SystemParams.CompanyID, invoiceId);
                    if (info == null)
                        return null;

                    PaymentItem item = new PaymentItem();
                    Helper.CloneProperty(item, info);
                    // Card is a nested object of a different type, so it gets its own CardItem
                    // instance and its own property copy. Without this block, item.Card would stay
                    // at its default.
                    if (info.Card != null)
                    {
                        item.Card = new CardItem();
                        Helper.CloneProperty(item.Card, info.Card);
                    }

                    return item;
                }

                return null;
            }
            catch (System.Exception e)
            {
                this.AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderInvoicePayment", e.Message, e.ToString());
                return e.Message;
            }
        }

        /// <summary>
        /// Always returns an array of WorkOrderAttachmentItem, possibly empty, except on an
        /// exception, where the message string is returned instead.
        /// </summary>
        object GetWorkOrderInvoiceAttachments()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    long invoiceId = Convert.ToInt64(System.Web.HttpUtility.HtmlDecode(data));

                    var wpClient = CreateClient<WorkOrderProvider>();
                    var infos = wpClient.GetWorkOrderInvoiceAttachments(SystemParams.CompanyID, invoiceId);

                    // A null provider result is normalized to an empty array, so callers can
                    // iterate the result without a null check.
                    if (infos == null || infos.Length == 0)
                        return new WorkOrderAttachmentItem[0];

                    var list = new List<WorkOrderAttachmentItem>();
                    foreach (var info in infos)
                    {
                        var item = new WorkOrderAttachmentItem();
                        Helper.CloneProperty(item, info);
                       
                        list.Add(item);
                    }

                    return list.ToArray();
                }

                return new WorkOrderAttachmentItem[0];
            }
            catch (System.Exception e)
            {
                this.AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderInvoiceAttachments", e.Message, e.ToString());
                return e.Message;
            }
        }

        /// <summary>
        /// ClientData is [invoice id, JSON array of URL-encoded captions]. captions[i] is paired
        /// with Request.Files[i] by position.
        /// </summary>
        object AddInvoiceAttachment()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                { 
                    var data = Request.Form["ClientData"];
                    data = System.Web.HttpUtility.HtmlDecode(data);
                    var clientData = JsonConvert.DeserializeObject<string[]>(data);
                    string invoiceId = clientData[0];
                    string[] captions = JsonConvert.DeserializeObject<string[]>(clientData[1]);
                    if (Request.Files.Count > 0)
                    {
                        // Each file is saved in its own provider call. If one call throws, for
                        // example because there are fewer captions than files, the files already
                        // added stay saved and the exception message is returned.
                        for (int i = 0; i < Request.Files.Count; i++)
                        {
                            HttpPostedFile file = null;
                            byte[] fileBytes = null;

                            //fetch file
                            file = Request.Files[i];
                            fileBytes = ConvertFile2bytes(file);
                            string fileName = file == null ? "" : file.FileName;

                            string caption = System.Web.HttpUtility.UrlDecode(captions[i]);

                            var wpClient = CreateClient<WorkOrderProvider>();
                            long imageId = wpClient.AddWorkOrderInvoiceAttachment(SystemParams.CompanyID, Convert.ToInt64(invoiceId), fileName, caption, fileBytes);
                        }
                    }
                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        object DeleteInvoiceAttachment()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();

                if (ls != null)
                {
                    // ClientData here is the attachment's own id, not the invoice id.
                    var data = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    var wpClient = CreateClient<WorkOrderProvider>();
                    wpClient.DeleteWorkOrderInvoiceAttachment(SystemParams.CompanyID, Convert.ToInt64(data));

                    return OkResult;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        object GetWOServiceTimeSetting()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    // The stored string is returned unchanged, wrapped in an anonymous object
                    // whose single property is named "value".
                    var value = SystemParams.GetStringParam("WorkOrderServiceWorkingTime");
                    return new { value };
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        object SetWOServiceTimeSetting()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                // Only users whose UserType compares at or above UserTypes.Admin may change this
                // setting. Anyone else, including callers with no session, gets FailedResult.
                if (ls != null && ls.User.UserType >= UserTypes.Admin)
                {
                    var data = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);

                    SystemParams.SetStringParam("WorkOrderServiceWorkingTime", data);

                    // Success is signalled with 0 rather than OkResult.
                    return 0;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        #region SMS Footnotes
        object GetSMSFootnotes()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    // The stored footnote text is returned as is. A missing session yields ""
                    // rather than FailedResult.
                    return SystemParams.GetStringParam("WOSMSFootnotes");
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        object SetSMSFootnotes()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    data = System.Web.HttpUtility.HtmlDecode(data);

                    // The decoded text is stored with no validation or trimming.
                    SystemParams.SetStringParam("WOSMSFootnotes", data);

                    return "";
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        #endregion

        /// <summary>
        /// Returns a two-element string array: [estimate message, "1" or "0" for whether a PO is
        /// required by default]. SetEstimateSettings accepts the same shape.
        /// </summary>
        object GetEstimateSettings()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    List<string> result = new List<string>();
                    result.Add(SystemParams.GetStringParam("EstimateMessage"));
                    // The stored flag is read through IsTrue and re-encoded as "1"/"0", so the
                    // client never sees the stored "Yes"/"No" text.
                    result.Add(SystemParams.GetStringParam("DefaultPORequired").IsTrue() ? "1" : "0");

                    return result.ToArray();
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

        object SetEstimateSettings()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    data = System.Web.HttpUtility.HtmlDecode(data);

                    // sset must have at least two elements; a shorter array throws, and the
                    // message is returned.
                    var sset = JsonConvert.DeserializeObject<string[]>(data);

                    SystemParams.SetStringParam("EstimateMessage", sset[0]);
                    // Only "1" stores "Yes". Any other value, including "true", stores "No".
                    SystemParams.SetStringParam("DefaultPORequired", sset[1] == "1" ? "Yes" : "No");

                    return "";
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        object GetInvoiceSettings()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    return SystemParams.GetStringParam("InvoiceMessage");
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        object SetInvoiceSettings()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    data = System.Web.HttpUtility.HtmlDecode(data);

                    SystemParams.SetStringParam("InvoiceMessage", data);

                    return "";
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Combines the estimate and invoice settings into one object. Unlike GetEstimateSettings,
        /// defaultPORequired is returned as a boolean instead of "1"/"0".
        /// </summary>
        object GetWorkorderParams()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    return new
                    {
                        estimateMessage = SystemParams.GetStringParam("EstimateMessage"),
                        defaultPORequired = SystemParams.GetStringParam("DefaultPORequired").IsTrue(),
                        invoiceMessage = SystemParams.GetStringParam("InvoiceMessage")
                    };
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

        object GetWorkOrderFollowers()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    // ClientData is the work order id.
                    long woId = Convert.ToInt64(System.Web.HttpUtility.HtmlDecode(data));

                    var wpClient = CreateClient<WorkOrderProvider>();
                    var infos = wpClient.GetWorkOrderFollowers(SystemParams.CompanyID, woId);

                    if (infos == null || infos.Length == 0)
                        return new WorkOrderFollowerInfo[0];

                    return infos;
                }

                return new WorkOrderFollowerInfo[0];
            }
            catch (Exception e)
            {
                this.AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderFollowers", e.Message, e.ToString());
                return e.Message;
            }
        }

        object GetCustomerFollowers()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    data = System.Web.HttpUtility.HtmlDecode(data);

                    var bpClient = CreateClient<BusinessPartnerProvider>();
                    // int.Parse is used here rather than Convert.ToInt64, so a missing ClientData
                    // throws ArgumentNullException instead of becoming 0, and values beyond the
                    // int range throw OverflowException.
                    var followers = bpClient.GetFollowers(SystemParams.CompanyID, int.Parse(data));

                    if (followers == null || followers.Length == 0)
                        return new FollowerInfo[0];

                    return followers;
                }
                else
                {
                    return new FollowerInfo[0];
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        object GetAllFollowers()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    // Followers are looked up by the caller's session id, not by any posted value.
                    return UserManagement.GetAllFollowers(ls.SessionID);
                }
                else
                {
                    return new UserInfo[0];
                }
            }
            catch (Exception e)
            {
                this.AddLog("ERROR", "WorkOrderBasePage.GetAllFollowers", e.Message, e.ToString());
                return e.Message;
            }
        }

        object GetAllWorkOrderTypes()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var wpClient = CreateClient<WorkOrderProvider>();
                    var subTypes = wpClient.GetWorkOrderTypes(SystemParams.CompanyID);

                    if (subTypes == null || subTypes.Length == 0)
                        return new StringKeyValue[0];

                    // Each work-order type string becomes a pair whose Key and Value are the same
                    // text, so callers that expect key/value lists can use the types directly.
                    List<StringKeyValue> types = new List<StringKeyValue>();
                    foreach (var type in subTypes)
                    {
                        var item = new StringKeyValue();
                        item.Key = type;
                        item.Value = type;

                        types.Add(item);
                    }

                    return types.ToArray();
                }

                return new StringKeyValue[0];
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        #region Survey Automation
        object GetSurveyAutomationSetting()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var setting = SystemParams.GetStringParam("SurveyAutomation");

                    // The stored JSON is read back as SurveyAutomationItem, while
                    // SetSurveyAutomationSetting writes it from SurveyAutomationInfo. Both types
                    // must stay compatible in property names for the setting to round-trip.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<SurveyAutomationItem>(setting);
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
       
        /// <summary>
        /// Requires the same Admin-or-higher check as SetWOServiceTimeSetting.
        /// </summary>
        object SetSurveyAutomationSetting()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null && ls.User.UserType >= UserTypes.Admin)
                {
                    var setting = Request.Form["ClientData"];
                    setting = System.Web.HttpUtility.HtmlDecode(setting);

                    var surveyAutomation = Newtonsoft.Json.JsonConvert.DeserializeObject<SurveyAutomationInfo>(setting);

                    // Deserializing and re-serializing stores the JSON in SurveyAutomationInfo's
                    // own shape. Posted properties that the class does not declare are dropped,
                    // and a malformed payload throws before anything is stored.
                    SystemParams.SetStringParam("SurveyAutomation", Newtonsoft.Json.JsonConvert.SerializeObject(surveyAutomation));

                    return 0;
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        #endregion
        #region Work Order widgets
        object GetWorkOrderWidgets()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var client = CreateClient<UserProfileProvider>();
                    // Widgets are loaded for the signed-in user under the "WorkOrder" category,
                    // the same category SaveWorkOrderWidgetLayout forces on save.
                    var infos = client.GetWidgets(SystemParams.CompanyID, ls.User.UID, "WorkOrder");
                    if (infos == null || infos.Length == 0)
                        return new UserWidgetInfo[0];

                    var hasLicense = SystemParams.HasLicense("CustomerRecord");
                    var hasRight = CheckRight(SystemParams.CompanyID, ProductRights.CustomerInfoViewDlg);
                    // Customer-record widgets need both the "CustomerRecord" license and the
                    // CustomerInfoViewDlg right. For example, a license without the right removes
                    // Estimates, Invoices and CustomerRecordComments.
                    bool isVisable = hasLicense && hasRight;
                    // The chat widget reuses the CustomerRecord license but checks the AccessChat
                    // right on its own. So a user without CustomerInfoViewDlg can still see
                    // CustomerCommunication.
                    var chatHasRight = hasLicense && CheckRight(SystemParams.CompanyID, ProductRights.AccessChat);
                    if (!isVisable)
                    {
                        // WidgetId comparisons ignore case, so "invoices" and "Invoices" are both
                        // filtered. The filtering changes only the returned list, not the user's
                        // saved widgets.
                        infos = infos.Where(i => !i.WidgetId.Equals("Estimates", StringComparison.OrdinalIgnoreCase)
                            && !i.WidgetId.Equals("Invoices", StringComparison.OrdinalIgnoreCase)
                            && !i.WidgetId.Equals("CustomerRecordComments", StringComparison.OrdinalIgnoreCase)).ToArray();
                    }

                    if (!chatHasRight)
                    {
                        infos = infos.Where(i => !i.WidgetId.Equals("CustomerCommunication", StringComparison.OrdinalIgnoreCase)).ToArray();
                    }

                    // hasLicense is reused here for a different license, so this line must follow
                    // the CustomerRecord checks above.
                    hasLicense = SystemParams.HasLicense("Inspection");
                    var inspHasRight = hasLicense && CheckRight(SystemParams.CompanyID, ProductRights.AccessInspection);
                    if (!inspHasRight)
                    {
                        infos = infos.Where(i => !i.WidgetId.Equals("Inspections", StringComparison.OrdinalIgnoreCase)).ToArray();
                    }

                    return infos;
                }

                return new UserWidgetInfo[0];
            }
            catch (System.Exception e)
            {
                this.AddLog("ERROR", "WorkOrderBasePage.GetWorkOrderWidgets", e.Message, e.ToString());
                return e.Message;
            }
        }

        object SaveWorkOrderWidgets()
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = Request.Form["ClientData"];
                    data = System.Web.HttpUtility.HtmlDecode(data);
                    // The posted widget array is passed to SaveWidgets as is. Unlike
                    // SaveWorkOrderWidgetLayout, no user id or category is set here.
                    var infos = JsonConvert.DeserializeObject<UserWidgetInfo[]>(data);

                    var client = CreateClient<UserProfileProvider>();
                    client.SaveWidgets(SystemParams.CompanyID, infos);

                    return "OK";
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        object SaveWorkOrderWidgetLayout()
        {
            try
            {
                var ls = GetCurrentLoginSession();
                if (ls != null)
                {
                    var data = System.Web.HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    // A null or empty ClientData deserializes to null, which makes the next
                    // assignment throw; that exception's message is then returned.
                    var info = JsonConvert.DeserializeObject<UserWidgetInfo>(data);
                    // The user and category are overwritten with the session user and "WorkOrder",
                    // so the layout is always stored under the caller's work-order widgets
                    // whatever the client sent.
                    info.UserIID = ls.User.UID;
                    info.Category = "WorkOrder";
                    var client = CreateClient<UserProfileProvider>();
                    client.SaveWidgetLayout(SystemParams.CompanyID, info);
                    return "OK";
                }
                else
                {
                    return FailedResult;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        #endregion

        /// <summary>
        /// Wraps any action in the same session check and exception handling the handlers above
        /// write out by hand. It returns nullResult without a session, the action's result
        /// otherwise, and the exception message on failure.
        /// </summary>
        object WrapExceptionWithPermission(Func<object> action, string nullResult = FailedResult)
        {
            try
            {
                LoginSession ls = GetCurrentLoginSession();
                if (ls == null)
                {
                    return nullResult;
                }

                return action();
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        #region workorder messages
        /// <summary>
        /// ClientData is read from Request.Params without HTML decoding and expected to be a JSON
        /// array of phone numbers. These three message handlers have no try/catch, so parse or
        /// provider errors propagate to their caller.
        /// </summary>
        object ValidatePhones()
        {
            string param = Request.Params["ClientData"];
            var phones = JsonConvert.DeserializeObject<string[]>(param);
            var bpClient = CreateClient<BusinessPartnerProvider>();
            return bpClient.ValidateNumbers(phones);
        }
        object UpdateMessageStatus()
        {
            string param = Request.Params["ClientData"];
            // The posted JSON array of TextMessageParticipator entries is forwarded unchanged to
            // the provider.
            var history = JsonConvert.DeserializeObject<TextMessageParticipator[]>(param);
            var wpClient = CreateClient<WorkOrderProvider>();
            wpClient.UpdateTextMessageStatus(SystemParams.CompanyID, history);
            return OkResult;
        }

        object GetMessageStatusHistory()
        {
            string param = Request.Params["ClientData"];
            var textMessageId = Convert.ToInt64(param);
            var wpClient = CreateClient<WorkOrderProvider>();
            // History entries are sorted newest first by UpdatedOn and then wrapped in
            // TextMessageParticipatorHistoryClient. A null result from the provider would throw
            // here.
            return wpClient.GetTextMessageStatusHistory(SystemParams.CompanyID, textMessageId).OrderByDescending(h => h.UpdatedOn).Select(h => new TextMessageParticipatorHistoryClient(h)).ToArray();
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Survey automation settings that SetSurveyAutomationSetting serializes into the
    /// "SurveyAutomation" system parameter. Its property names define the stored JSON shape.
    /// </summary>
    public class SurveyAutomationInfo
    {
        public int TemplateId
        {
            get;
            set;
        }

        // Days From Completed Date
        public int DaysFromCompletedDate
        {
            get;
            set;
        }

        public int DaysSinceLastReceivedSurvey
        {
            get;
            set;
        }

        public int Resend
        {
            get;
            set;
        }

        public int ResendAfterDays
        {
            get;
            set;
        }

        public int Randomization
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a JSON array of work-order type strings, in the same form GetAllWorkOrderTypes
        /// returns as keys.
        /// </summary>
        public string[] ExcludeWorkOrderTypes
        {
            get;
            set;
        }

        public string SurveySendTimes
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Groups arrays of users, job sites, component names and segment types into one object for
    /// JSON exchange with the client.
    /// </summary>
    public class SegmentClient
    {
        public UserInfo[] Users { get; set; }

        public JobSiteViewItem[] JobSites { get; set; }

        public string[] Components { get; set; }

        public string[] SegmentTypes { get; set; }
    }
}
