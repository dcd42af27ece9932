/*
 * Declares the work order service: orders and their segments, estimates, invoices and payments,
 * attachments, followers, contacts, statuses and generators, plus text messages, emails, PDFs,
 * inspection media and the alerts tied to orders. Each method takes companyid first; most records
 * are addressed by long ids for orders, estimates, invoices and attachments and by int ids for
 * statuses, followers and generators. Files cross the wire as byte arrays in both directions, and
 * list queries take string arrays as filters.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.Inspection;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// The remote service that WorkOrderProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IWorkOrderProvider
    {
        long AddNewSegment(string companyid, WorkOrderSegmentInfo segment);
        /// <summary>
        /// Creating an order also takes the ids of alerts to tie to it;
        /// AddOrRemoveAlertsFromWorkOrder changes that set later, with add choosing the direction.
        /// </summary>
        long AddNewWorkOrder(string companyid, WorkOrderInfo workorder, long[] alertids);
        long AddNewWorkOrderEstimate(string companyid, WorkOrderEstimateInfo estimate);
        int AddNewWorkOrderGenerator(string companyid, WorkOrderGeneratorInfo generator);
        long AddNewWorkOrderInvoice(string companyid, WorkOrderInvoiceInfo invoice);
        void AddOrRemoveAlertsFromWorkOrder(string companyid, long woid, long[] alertids, bool add);
        /// <summary>
        /// The three attachment adders share one shape: owner id, file name, description and the
        /// file's bytes, returning a long id; the owner is an order, estimate or invoice
        /// respectively.
        /// </summary>
        long AddWorkOrderAttachment(string companyid, long woid, string filename, string description, byte[] filedata);
        long AddWorkOrderEstimateAttachment(string companyid, long estimateid, string filename, string description, byte[] filedata);
        void AddWorkOrderFollower(string companyid, long woid, WorkOrderFollowerInfo[] followers);
        long AddWorkOrderInvoiceAttachment(string companyid, long invoiceid, string filename, string description, byte[] filedata);
        /// <summary>
        /// Statuses are added and updated as WorkOrderStatus objects but deleted by int id; the
        /// UpdateWOStatus calls below each change one field.
        /// </summary>
        void AddWorkOrderStatus(string companyid, WorkOrderStatus status);
        void CancelPayment(string companyid, long invoiceid);
        void ChangeWOInvoiceCustomerVisible(string companyid, long invoiceid, bool visible);
        void DeleteSegment(string companyid, long segmentid, string useriid);
        void DeleteWorkOrder(string companyid, long woid, string useriid);
        void DeleteWorkOrderAttachment(string companyid, long attachmentid);
        void DeleteWorkOrderEstimate(string companyid, long estimateid);
        void DeleteWorkOrderEstimateAttachment(string companyid, long attachmentid);
        void DeleteWorkOrderFollower(string companyid, int followerid);
        void DeleteWorkOrderGenerator(string companyid, int generatorid);
        void DeleteWorkOrderInvoice(string companyid, long invoiceid);
        void DeleteWorkOrderInvoiceAttachment(string companyid, long attachmentid);
        void DeleteWorkOrderStatus(string companyid, int statusid);
        /// <summary>
        /// Asset-scoped form of IAlertProvider's grid query: it drops the asset groups and useriid
        /// and takes an asset id instead.
        /// </summary>
        AssetAlertGridViewItem[] GetAssetAlertGridViewItemsByAsset(string companyid, long assetid, DateTime begindate, DateTime enddate, string[] alerttypes, string[] jobsites, int assignstatus, int wostatus, string searchtext, bool includeuncompleted, string[] categories);
        /// <summary>
        /// Three raw-data getters start with an underscore; the estimate one takes its attachment
        /// id as a string, while the asset and order ones take a long.
        /// </summary>
        byte[] _GetAssetAttachmentData(string companyid, long attachmentid);
        /// <summary>
        /// Auto-acknowledge alert types are read and saved per user as a string array; the history
        /// call returns AutoAcknowledgeItem records for that user.
        /// </summary>
        string[] GetAutoAcknowledgeAlertTypes(string companyid, string useriid);
        AutoAcknowledgeItem[] GetAutoAcknowledgeAlertTypesHistory(string companyid, string useriid);
        string[] GetComponents(string companyid, int assettypeid);
        Zenlanix.Standard.StringKeyValue GetDeleteAndRestoreWorkOrder(string companyid, string searchtext);
        TextMessage[] GetInternalTextMessages(string companyid, long woid);
        AssetAlertItem[] GetNoneAssignedAlerts(string companyid, long assetid);
        string[] GetPartsStatuses(string companyid);
        string[] GetSegmentTypes(string companyid);
        WorkOrderSegmentInfo[] GetSegments(string companyid, long woid);
        TextMessageParticipatorHistory[] GetTextMessageStatusHistory(string companyid, long messageid);
        TextMessage[] GetTextMessages(string companyid, long woid);
        AssetInspectItem[] GetWOInspectItems(string companyid, long woid);
        MediaInfo[] GetWOInspectMedias(string companyid, long woid);
        AssetAlertItem[] GetWorkOrderAlerts(string companyid, long woid);
        byte[] _GetWorkOrderAttachmentData(string companyid, long attachmentid);
        WorkOrderAttachmentInfo[] GetWorkOrderAttachments(string companyid, long woid, bool includeinspection);
        ContactInfo[] GetWorkOrderContacts(string companyid, long woid);
        byte[] _GetWorkOrderEstimateAttachmentData(string companyid, string attachmentid);
        WorkOrderAttachmentInfo[] GetWorkOrderEstimateAttachments(string companyid, long estimateid);
        WorkOrderEstimateInfo[] GetWorkOrderEstimates(string companyid, long woid);
        WorkOrderFollowerInfo[] GetWorkOrderFollowers(string companyid, long woid);
        WorkOrderGeneratorInfo[] GetWorkOrderGenerators(string companyid);
        /// <summary>
        /// History is queried by order id within a from-to range and a text filter.
        /// </summary>
        WorkOrderHistoryInfo[] GetWorkOrderHistorys(string companyid, long woid, DateTime from, DateTime to, string filter);
        WorkOrderInfo GetWorkOrderInfo(string companyid, long woid);
        WorkOrderAttachmentInfo[] GetWorkOrderInvoiceAttachments(string companyid, long invoiceid);
        PaymentInfo GetWorkOrderInvoicePayment(string companyid, long invoiceid);
        WorkOrderInvoiceInfo[] GetWorkOrderInvoices(string companyid, long woid);
        /// <summary>
        /// The list query takes nine filters; GetWorkOrderListItemById takes the same nine plus an
        /// order id and returns one item.
        /// </summary>
        WorkOrderListItem[] GetWorkOrderItems(string companyid, string[] contacts, string[] statuses, string[] ordertypes, string[] assetgroups, string searchtext, int completed, string[] locations, string[] departments, string[] advisors);
        WorkOrderListItem[] GetWorkOrderItemsByAsset(string companyid, long assetid);
        WorkOrderListItem GetWorkOrderListItemById(string companyid, long woid, string[] contacts, string[] statuses, string[] ordertypes, string[] assetgroups, string searchtext, int completed, string[] locations, string[] departments, string[] advisors);
        string[] GetWorkOrderNumbers(string companyid);
        byte[] GetWorkOrderPDF(string companyid, long woid, int timeoffset);
        WorkOrderStatus[] GetWorkOrderStatuses(string companyid);
        string[] GetWorkOrderTypes(string companyid);
        /// <summary>
        /// MarkAsPaid takes a whole invoice, while CancelPayment and GetWorkOrderInvoicePayment
        /// take only its id.
        /// </summary>
        void MarkAsPaid(string companyid, WorkOrderInvoiceInfo invoice);
        void PublishEstimateToCustomer(string companyid, long estimateid);
        void PublishInvoiceToCustomer(string companyid, long invoiceid);
        /// <summary>
        /// GetDeleteAndRestoreWorkOrder returns one StringKeyValue for a search text; restoring
        /// takes the order id.
        /// </summary>
        void RestoreDeleteWorkOrder(string companyid, long woid);
        /// <summary>
        /// Estimates and invoices each have a publish and a revoke call taking only their id.
        /// </summary>
        void RevokeWorkOrderEstimate(string companyid, long estimateid);
        void RevokeWorkOrderInvoice(string companyid, long invoiceid);
        void SaveAutoAcknowledgeAlertTypes(string companyid, string[] alerttypes, string useriid);
        /// <summary>
        /// Sends an order's contacts as an array, with an int customer id alongside.
        /// </summary>
        void SaveWorkOrderContact(string companyid, long woid, int customerid, ContactInfo[] contacts);
        /// <summary>
        /// The internal message goes to user ids and SendTextMessage below to phone numbers; both
        /// take a file name and bytes and a flag for including a status link.
        /// </summary>
        void SendInternalTextMessage(string companyid, long woid, string useriid, string[] userids, string message, bool includestatuslink, string filename, byte[] filedata);
        void SendTextMessage(string companyid, long woid, string useriid, string[] numbers, string message, bool includestatuslink, string filename, byte[] filedata);
        void SendWorkOrderEmail(string companyid, long woid, string remarks, string link, Zenlanix.Standard.StringKeyValue[] contacts);
        void UpdateCommunicationAcknowledged(string companyid, long woid, bool acknowledged);
        void UpdateEstimateAcknowledged(string companyid, long woid, bool acknowledged);
        void UpdateInspectionVisibleToCustomer(string companyid, string mediaid, bool visible);
        void UpdateSegment(string companyid, WorkOrderSegmentInfo segment);
        void UpdateTextMessageStatus(string companyid, TextMessageParticipator[] participators);
        void UpdateWOAttachmentExtension(string companyid, long attachmentid, Zenlanix.Fleet.Services.AttachmentExtensionInfo extension);
        /// <summary>
        /// isdefault is an int here, while the neighbouring status setters take bools for their
        /// flags.
        /// </summary>
        void UpdateWODefaultOnOpen(string companyid, int statusid, int isdefault);
        void UpdateWOEstimateVisibleToCustomer(string companyid, long estimateid, bool visible);
        void UpdateWOStatusAutoText(string companyid, int statusid, bool autotext);
        void UpdateWOStatusTechniciansAvailable(string companyid, int statusid, bool available);
        void UpdateWOStatusType(string companyid, int statusid, int statustype);
        void UpdateWorkOrder(string companyid, WorkOrderInfo workorder);
        void UpdateWorkOrderAttachmentCaption(string companyid, long attachmentid, string caption);
        void UpdateWorkOrderEstimate(string companyid, WorkOrderEstimateInfo estimate);
        void UpdateWorkOrderGenerator(string companyid, WorkOrderGeneratorInfo generator);
        void UpdateWorkOrderInvoice(string companyid, WorkOrderInvoiceInfo invoice);
        void UpdateWorkOrderList(string companyid, WorkOrderInfo workorder);
        void UpdateWorkOrderStatus(string companyid, WorkOrderStatus status);
    }
}
