/*
 * Routes work-order requests from a page. ProcessRequest maps a method name to one of the class's
 * handler methods, serializes whatever that handler returns to JSON, and writes it as the whole
 * response. ProcessFileRequest picks a PDF generator from the "t" request parameter and streams
 * the resulting bytes back as a PDF file. Each of the two methods handles the response from start
 * to finish: it sets the content, writes it and then calls Response.End, so a caller should invoke
 * one of them as the last step of handling a request. Neither method keeps state between calls;
 * the only shared values are the constants at the top of the class.
 */
namespace WeltaVex.Contractor.Site.Maintenance
{
    using System;
    using System.Web;
    using System.Web.UI;

    using Newtonsoft.Json;

    using System.Text;

    public partial class WorkOrderBasePage : ContractorBasePage
    {
        #region ProcessRequest
        /// <summary>
        /// Size limit in bytes for attachments, checked by the attachment handlers in the other parts
        /// of this class.
        /// </summary>
        private const int MaxAttachmentSize = 1258291;
        private const string OkResult = "OK";
        /// <summary>
        /// Passed as the second argument to WrapExceptionWithPermission for the
        /// GETMESSAGESTATUSHISTORY and UPDATEMESSAGESTATUS calls.
        /// </summary>
        private const string FailedResult = "Failed";

        /// <summary>
        /// Dispatches one named call and writes its result as JSON. The handler's return value,
        /// whatever its type, becomes the response body: a handler returning a string yields a JSON
        /// string literal, and a handler returning an object yields a JSON object. The method ends
        /// the response itself, so callers must not expect to write anything after it.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            // Stays null unless a case matches, so a null method name or an unknown name produces
            // the JSON text "null" rather than an error.
            object obj = null;

            if (methodName != null)
            {
                // Matching is case-insensitive because the name is upper-cased before comparison,
                // so "getWorkOrders", "GetWorkOrders" and "GETWORKORDERS" all reach GetWorkOrders.
                // Every case label must therefore be written in upper case, or it can never match.
                // ToUpper uses the current culture. Labels are exact strings, so the order of
                // cases does not matter, and near-duplicates such as GETSEGMENTDATASOURCE and
                // GETSEGMENTDATASOURCE1 stay distinct.
                switch (methodName.ToUpper())
                {
                    case "GETWORKORDERS":
                        obj = GetWorkOrders();
                        break;
                    case "SAVEWORKORDER":
                        obj = SaveWorkOrder();
                        break;
                    case "SENDWORKORDER":
                        obj = SendWorkOrder();
                        break;
                    case "GETCOMPONENTS":
                        obj = GetComponents();
                        break;
                    case "DELETESEGMENT":
                        obj = DeleteSegment();
                        break;
                    case "ADDATTACHMENT":
                        obj = AddAttachment();
                        break;
                    case "CANCELPAYMENT":
                        obj = CancelPayment();
                        break;
                    case "GETWORKORDERLISTITEM":
                        obj = GetWorkOrderListItem();
                        break;
                    case "GETWORKORDERINVOICES":
                        obj = GetWorkOrderInvoices();
                        break;
                    case "GETSEGMENTDATASOURCE":
                        obj = GetSegmentDataSource();
                        break;
                    case "GETWORKORDERSTATUSES":
                        obj = GetWorkOrderStatuses();
                        break;
                    case "SENDINTERNALCOMMENTS":
                        obj = SendInternalComments();
                        break;
                    case "DELETESURVEYTEMPLATE":
                        obj = DeleteSurveyTemplate();
                        break;
                    case "SENDWORKORDERSURVEYS":
                        obj = SendWorkOrderSurveys();
                        break;
                    case "SAVEWORKORDERINVOICE":
                        obj = SaveWorkOrderInvoice();
                        break;
                    // The label is spelled GETWORKORDERHISTORYS to match the handler name, so a
                    // client must send this spelling, in any letter case.
                    case "GETWORKORDERHISTORYS":
                        obj = GetWorkOrderHistorys();
                        break;
                    case "ADDINVOICEATTACHMENT":
                        obj = AddInvoiceAttachment();
                        break;
                    case "GETCUSTOMERFOLLOWERS":
                        obj = GetCustomerFollowers();
                        break;
                    case "GETALLWORKORDERTYPES":
                        obj = GetAllWorkOrderTypes();
                        break;
                    case "GETWORKORDERCONTACTS":
                        obj = GetWorkOrderContacts();
                        break;
                    case "SAVEWORKORDERCONTACT":
                        obj = SaveWorkOrderContact();
                        break;
                    case "SAVEWORKORDERWIDGETS":
                        obj = SaveWorkOrderWidgets();
                        break;
                    case "DELETEWORKORDER":
                        obj = DeleteWorkOrder();
                        break;
                    case "UPDATEWORKORDER":
                        obj = UpdateWorkOrder();
                        break;
                    case "GETSMSFOOTNOTES":
                        obj = GetSMSFootnotes();
                        break;
                    case "GETALLFOLLOWERS":
                        obj = GetAllFollowers();
                        break;
                    case "GETSALESPERSONS":
                        obj = GetSalespersons();
                        break;
                    case "SETSMSFOOTNOTES":
                        obj = SetSMSFootnotes();
                        break;
                    case "RESTOREDELETEWORKORDER":
                        obj = RestoreDeleteWorkOrder();
                        break;
                    case "GENERATEMANUALPMALERTS":
                        obj = GenerateManualPMAlerts();
                        break;
                    case "UPDATEWOSTATUSAUTOTEXT":
                        obj = UpdateWOStatusAutoText();
                        break;
                    case "GETSURVEYTEMPLATEITEMS":
                        obj = GetSurveyTemplateItems();
                        break;
                    case "GETSURVEYTEMPLATEEMAIL":
                        obj = GetSurveyTemplateEmail();
                        break;
                    case "DELETEWORKORDERINVOICE":
                        obj = DeleteWorkOrderInvoice();
                        break;
                    case "REVOKEWORKORDERINVOICE":
                        obj = RevokeWorkOrderInvoice();
                        break;
                    case "GETASSETCONTACTS":
                        obj = GetAssetContacts();
                        break;
                    case "GETWORKORDERINFO":
                        obj = GetWorkOrderInfo();
                        break;
                    case "DELETEATTACHMENT":
                        obj = DeleteAttachment();
                        break;
                    case "GETINVOICENUMBER":
                        obj = GetInvoiceNumber();
                        break;
                    case "GETPARTSSTATUSES":
                        obj = GetPartsStatuses();
                        break;
                    case "GETMACHINES":
                        obj = GetMachines();
                        break;
                    case "GETSEGMENTS":
                        obj = GetSegments();
                        break;
                    case "SAVESEGMENT":
                        obj = SaveSegment();
                        break;
                    case "GETJOBSITES":
                        obj = GetJobsites();
                        break;
                    case "GETCOMMENTS":
                        obj = GetComments();
                        break;
                    case "GETOPENWORKORDERID":
                        obj = GetOpenWorkOrderID();
                        break;
                    case "GETMACHINECONTACTS":
                        obj = GetMachineContacts();
                        break;
                    case "GETASSETDETAILINFO":
                        obj = GetAssetDetailInfo();
                        break;
                    case "UPDATEWOSTATUSTYPE":
                        obj = UpdateWOStatusType();
                        break;
                    case "SAVESURVEYTEMPLATE":
                        obj = SaveSurveyTemplate();
                        break;
                    case "GETINVOICESETTINGS":
                        obj = GetInvoiceSettings();
                        break;
                    case "SETINVOICESETTINGS":
                        obj = SetInvoiceSettings();
                        break;
                    // The handler name writes "Workorder" with a lower-case o. This has no effect
                    // here because only the label is compared against the request.
                    case "GETWORKORDERPARAMS":
                        obj = GetWorkorderParams();
                        break;
                    case "SETDONOTSENDSURVEY":
                        obj = SetDoNotSendSurvey();
                        break;
                    // Separate from GETSEGMENTDATASOURCE; the trailing digit is part of the label
                    // and selects a different handler.
                    case "GETSEGMENTDATASOURCE1":
                        obj = GetSegmentDataSource1();
                        break;
                    case "GETNONEASSIGNEDALERTS":
                        obj = GetNoneAssignedAlerts();
                        break;
                    case "GETALERTSFORWORKORDER":
                        obj = GetAlertsForWorkOrder();
                        break;
                    case "GETPMSCHEDULESBYASSET":
                        obj = GetPMSchedulesByAsset();
                        break;
                    case "SETWORKORDERCOLLAPSED":
                        obj = SetWorkOrderCollapsed();
                        break;
                    case "GETWORKORDERCOLLAPSED":
                        obj = GetWorkOrderCollapsed();
                        break;
                    case "DELETEWORKORDERSTATUS":
                        obj = DeleteWorkOrderStatus();
                        break;
                    case "GETWORKORDERESTIMATES":
                        obj = GetWorkOrderEstimates();
                        break;
                    case "UPDATEWODEFAULTONOPEN":
                        obj = UpdateWODefaultOnOpen();
                        break;
                    case "SAVEWORKORDERESTIMATE":
                        obj = SaveWorkOrderEstimate();
                        break;
                    case "ADDESTIMATEATTACHMENT":
                        obj = AddEstimateAttachment();
                        break;
                    case "GETESTIMATEATTACHMENT":
                        obj = GetEstimateAttachment();
                        break;
                    case "GETWORKORDERFOLLOWERS":
                        obj = GetWorkOrderFollowers();
                        break;
                    case "GETSURVEYTEMPLATEINFO":
                        obj = GetSurveyTemplateInfo();
                        break;
                    case "SAVEWORKORDERFOLLOWER":
                        obj = SaveWorkOrderFollower();
                        break;
                    case "ADDORREMOVEALERTSFROMWORKORDER":
                        obj = AddOrRemoveAlertsFromWorkOrder();
                        break;
                    case "CHANGEWOINVOICECUSTOMERVISIBLE":
                        obj = ChangeWOInvoiceCustomerVisible();
                        break;
                    case "GETWORKORDERINVOICEATTACHMENTS":
                        obj = GetWorkOrderInvoiceAttachments();
                        break;
                    case "GETATTACHMENTS":
                        obj = GetAttachments();
                        break;
                    case "GETDEPARTMENTS":
                        obj = GetDepartments();
                        break;
                    case "VALIDATEPHONES":
                        // Unlike most cases, this handler is not called directly. It is passed as
                        // a delegate to WrapExceptionWithPermission with null as the second
                        // argument, and that method's return value becomes the response.
                        obj = WrapExceptionWithPermission(ValidatePhones, null);
                        break;
                    case "GETWORKORDERATTACHMENTS":
                        obj = GetWorkOrderAttachments();
                        break;
                    case "DELETEWORKORDERESTIMATE":
                        obj = DeleteWorkOrderEstimate();
                        break;
                    case "GETSURVEYTEMPLATEREPORT":
                        obj = GetSurveyTemplateReport();
                        break;
                    case "DELETEINVOICEATTACHMENT":
                        obj = DeleteInvoiceAttachment();
                        break;
                    case "GETWOSERVICETIMESETTING":
                        obj = GetWOServiceTimeSetting();
                        break;
                    case "SETWOSERVICETIMESETTING":
                        obj = SetWOServiceTimeSetting();
                        break;
                    case "DELETEWORKORDERFOLLOWER":
                        obj = DeleteWorkOrderFollower();
                        break;
                    case "GETMESSAGESTATUSHISTORY":
                        // Routed through WrapExceptionWithPermission like VALIDATEPHONES, but with
                        // FailedResult as the second argument instead of null.
                        obj = WrapExceptionWithPermission(GetMessageStatusHistory, FailedResult);
                        break;
                    case "GETCOMMUNICATIONS":
                        obj = GetCommunications();
                        break;
                    case "UPDATEWOSTATUSTECHNICIANSAVAILABLE":
                        obj = UpdateWOStatusTechniciansAvailable();
                        break;
                    case "GETWOINSPECTITEMS":
                        obj = GetWOInspectItems();
                        break;
                    case "GETWORKORDERTYPES":
                        obj = GetWorkOrderTypes();
                        break;
                    case "RECORDDOWNLOADLOG":
                        obj = RecordDownloadLog();
                        break;
                    case "UPDATEWOATTACHMENTEXTENSION":
                        obj = UpdateWOAttachmentExtension();
                        break;
                    case "ADDWORKORDERCOMMUNICATION":
                        obj = AddWorkOrderCommunication();
                        break;
                    case "PUBLISHESTIMATETOCUSTOMER":
                        obj = PublishEstimateToCustomer();
                        break;
                    case "GETLOCATIONS":
                        obj = GetLocations();
                        break;
                    case "UPDATEINSPECTIONWORKORDER":
                        obj = UpdateInspectionWorkOrder();
                        break;
                    case "SAVEWORKORDERWIDGETLAYOUT":
                        obj = SaveWorkOrderWidgetLayout();
                        break;
                    case "GETCUSTOMERCONTACTS":
                        obj = GetCustomerContacts();
                        break;
                    case "SAVEWORKORDERSTATUS":
                        obj = SaveWorkOrderStatus();
                        break;
                    case "GETFILTERDATASOURCE":
                        obj = GetFilterDataSource();
                        break;
                    case "SETWORKORDERDEFAULT":
                        obj = SetWorkOrderDefault();
                        break;
                    case "GETWORKORDERDEFAULT":
                        obj = GetWorkOrderDefault();
                        break;
                    case "GETWORKORDERSURVEYS":
                        obj = GetWorkOrderSurveys();
                        break;
                    case "GETWORKORDERNUMBERS":
                        obj = GetWorkOrderNumbers();
                        break;
                    case "GETESTIMATESETTINGS":
                        obj = GetEstimateSettings();
                        break;
                    case "SETESTIMATESETTINGS":
                        obj = SetEstimateSettings();
                        break;
                    case "UPDATEMESSAGESTATUS":
                        // Uses the same wrapping and the same FailedResult argument as
                        // GETMESSAGESTATUSHISTORY.
                        obj = WrapExceptionWithPermission(UpdateMessageStatus, FailedResult);
                        break;
                    case "GETSURVEYPREVIEWURL":
                        obj = GetSurveyPreviewUrl();
                        break;
                    case "GETWORKORDERWIDGETS":
                        obj = GetWorkOrderWidgets();
                        break;
                    case "GETLOCATIONSANDDEPARTMENTS":
                        obj = GetLocationsAndDepartments();
                        break;
                    case "UPDATEESTIMATEACKNOWLEDGED":
                        obj = UpdateEstimateAcknowledged();
                        break;
                    case "GETWORKORDERINVOICEPAYMENT":
                        obj = GetWorkOrderInvoicePayment();
                        break;
                    case "GETSURVEYAUTOMATIONSETTING":
                        obj = GetSurveyAutomationSetting();
                        break;
                    case "SETSURVEYAUTOMATIONSETTING":
                        obj = SetSurveyAutomationSetting();
                        break;
                    case "GETINSPECTIONTEMPLATEITEMS":
                        obj = GetInspectionTemplateItems();
                        break;
                    case "UPDATEWOESTIMATEVISIBLETOCUSTOMER":
                        obj = UpdateWOEstimateVisibleToCustomer();
                        break;
                    case "UPDATEINSPECTIONVISIBLETOCUSTOMER":
                        obj = UpdateInspectionVisibleToCustomer();
                        break;
                    case "DELETEESTIMATEATTACHMENT":
                        obj = DeleteEstimateAttachment();
                        break;
                    case "GETWORKORDERSURVEYSBYIDS":
                        obj = GetWorkOrderSurveysByIDs();
                        break;
                    case "GETWORKORDERSURVEYRESULT":
                        obj = GetWorkOrderSurveyResult();
                        break;
                    case "PUBLISHINVOICETOCUSTOMER":
                        obj = PublishInvoiceToCustomer();
                        break;
                    case "REVOKEWORKORDERESTIMATE":
                        obj = RevokeWorkOrderEstimate();
                        break;
                    case "ISATTACHMENTEXCEEDSLIMIT":
                        obj = IsAttachmentExceedsLimit();
                        break;
                    case "CREATEWORKORDERSURVEYSBYCONTACTS":
                        obj = CreateWorkOrderSurveysByContacts();
                        break;
                    case "UPDATEWORKORDERATTACHMENTCAPTION":
                        obj = UpdateWorkOrderAttachmentCaption();
                        break;
                    case "MARKASPAID":
                        obj = MarkAsPaid();
                        break;
                    case "UPDATECOMMUNICATIONACKNOWLEDGED":
                        obj = UpdateCommunicationAcknowledged();
                        break;
                }
            }

            // Serialization runs even when obj is null, producing "null". Any exception thrown by
            // a handler above propagates out of this method before anything is written, because
            // nothing here catches it.
            string jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            // The JSON text is the whole body; this method writes nothing else.
            Response.Write(jsonStr);
            // Ends the response so that no further page processing or rendering adds output after
            // the JSON. In ASP.NET this stops the current request, so code placed after the call
            // does not run.
            Response.End();
        }
        #endregion

        #region ProcessFileRequest
        /// <summary>
        /// Streams a PDF chosen by the "t" request parameter. Request.Params searches the query
        /// string, form, cookies and server variables, so t may arrive by any of these. The value
        /// "1" returns a survey PDF as a download, "2" returns a survey PDF shown in the browser,
        /// and "3" returns a work-order report in the browser. Any other value, or none, still
        /// sends PDF headers with the name "attachment.pdf" but no body.
        /// </summary>
        protected void ProcessFileRequest()
        {
            // Only case "1" sets this, so only that case adds the "attachment;" prefix to
            // Content-Disposition.
            bool showDownloadDialog = false;
            // Starts empty, so when no generator runs, or one returns an empty name, the default
            // name "attachment" is used below.
            string fileName = "";
            // Stays null when no case matches. The null check below then skips both Content-Length
            // and the body.
            byte[] buffer = null;
            try
            {
                switch (Request.Params["t"])
                {
                    case "1":
                        {
                            // Both survey cases call the same generator and differ only in its
                            // boolean argument and in whether a download is forced. The generator
                            // fills fileName through its out parameter.
                            buffer = GetWorkOrderSurveyPDF(out fileName, false);
                            showDownloadDialog = true;
                        }
                        break;
                    case "2":
                        {
                            // Same generator as case "1", but with true as the second argument and
                            // no forced download.
                            buffer = GetWorkOrderSurveyPDF(out fileName, true);
                        }
                        break;
                    case "3":
                        {
                            // The report generator takes no flag; it fills fileName through its
                            // out parameter the same way.
                            buffer = GetWorkOrderReportPDF(out fileName);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Records the page name, the message and the full exception text, then rethrows so
                // the exception reaches the caller. Because this happens before any header is set,
                // no partial PDF response is produced.
                SystemParams.WriteLog("error", "WorkOrderBasePage", ex.Message, ex.ToString());
                throw ex;
            }
            // Names are URL-encoded in UTF-8 before the extension is added, so a name such as
            // "Survey 12" becomes "Survey+12.pdf" and non-ASCII characters become percent-encoded
            // bytes. Encoding before ".pdf" is appended keeps the extension as literal text.
            fileName = HttpUtility.UrlEncode((string.IsNullOrEmpty(fileName) ? "attachment" : fileName), Encoding.UTF8);
            fileName += ".pdf";

            // The content type is PDF in every case, including when no case matched and no body
            // follows.
            Response.ContentType = "application/pdf";
            // Output is not buffered, so data goes to the client as it is written. All headers
            // must therefore be added before BinaryWrite, as they are here.
            Response.BufferOutput = false;
            Response.ContentEncoding = Encoding.UTF8;
            // Produces "attachment;filename=Survey+12.pdf" for case "1" and
            // "filename=Survey+12.pdf" otherwise, so only the download case carries the attachment
            // disposition.
            Response.AddHeader("Content-Disposition", string.Format("{0}filename={1}", showDownloadDialog ? "attachment;" : "", fileName));
            if (buffer != null)
            {
                // Content-Length is the exact byte count of the PDF; for example, a 20480-byte
                // buffer gives "20480". It is sent only when there is a body.
                Response.AddHeader("Content-Length", buffer.Length.ToString());
                Response.BinaryWrite(buffer);
            }
            // Flushes the written bytes before End stops the request, so the full PDF is
            // delivered.
            Response.Flush();
            Response.End();

        }
        #endregion

    }
}
