/*
 * Exposes every work order operation to callers as a typed method, each of which hands its method
 * name and arguments to Invoke_ on Zenlanix.Standard.RemoteClientBase and returns the typed
 * result. The static constructor registers DataTypes with the base class before any instance is
 * built or any static member is used. ServiceTypeClassName gives the base class the interface name
 * the calls go to. Three attachment reads fetch a packed byte buffer through an
 * underscore-prefixed method and unpack it with UnpackFileData into a file name and its data. The
 * class holds no other state; each method is a single call.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.Inspection;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// Client proxy for work orders and what hangs off them: alerts, attachments, contacts, followers,
    /// segments, estimates, invoices and payments, text messages, statuses and generators.
    /// </summary>
    public class WorkOrderProvider : Zenlanix.Standard.RemoteClientBase, IWorkOrderProvider
    {
        /// <summary>
        /// The full name of the interface, not of this class, so the remote side is addressed by
        /// IWorkOrderProvider whatever this class is called.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IWorkOrderProvider).FullName;

        /// <summary>
        /// Each data type is listed together with its array type, matching methods that send or
        /// return either a single item or an array of it. A type that some method sends or returns
        /// must appear here to be registered through RegisterKnownTypes.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(WorkOrderSegmentInfo), typeof(WorkOrderSegmentInfo[]),
            typeof(WorkOrderInfo), typeof(WorkOrderInfo[]),
            typeof(WorkOrderEstimateInfo), typeof(WorkOrderEstimateInfo[]),
            typeof(WorkOrderGeneratorInfo), typeof(WorkOrderGeneratorInfo[]),
            typeof(WorkOrderInvoiceInfo), typeof(WorkOrderInvoiceInfo[]),
            typeof(WorkOrderFollowerInfo), typeof(WorkOrderFollowerInfo[]),
            typeof(WorkOrderStatus), typeof(WorkOrderStatus[]),
            typeof(AssetAlertGridViewItem), typeof(AssetAlertGridViewItem[]),
            typeof(AutoAcknowledgeItem), typeof(AutoAcknowledgeItem[]),
            typeof(Zenlanix.Standard.StringKeyValue), typeof(Zenlanix.Standard.StringKeyValue[]),
            typeof(TextMessage), typeof(TextMessage[]),
            typeof(AssetAlertItem), typeof(AssetAlertItem[]),
            typeof(TextMessageParticipatorHistory), typeof(TextMessageParticipatorHistory[]),
            typeof(AssetInspectItem), typeof(AssetInspectItem[]),
            typeof(MediaInfo), typeof(MediaInfo[]),
            typeof(WorkOrderAttachmentInfo), typeof(WorkOrderAttachmentInfo[]),
            typeof(ContactInfo), typeof(ContactInfo[]),
            typeof(WorkOrderHistoryInfo), typeof(WorkOrderHistoryInfo[]),
            typeof(PaymentInfo), typeof(PaymentInfo[]),
            typeof(WorkOrderListItem), typeof(WorkOrderListItem[]),
            typeof(TextMessageParticipator), typeof(TextMessageParticipator[]),
            typeof(Zenlanix.Fleet.Services.AttachmentExtensionInfo), typeof(Zenlanix.Fleet.Services.AttachmentExtensionInfo[])
        };

        /// <summary>
        /// C# runs this once, before the first instance is built or any static member is used, so
        /// the types are registered before any Invoke_ call.
        /// </summary>
        static WorkOrderProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so the same array can be registered without building a provider; it passes
        /// DataTypes unchanged to the base class.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// The server list goes straight to the base class, which decides how calls reach those
        /// servers.
        /// </summary>
        public WorkOrderProvider(string[] servers)
            : base(servers) { }

        /// <summary>
        /// The same as the constructor above, with a transfer channel also handed to the base
        /// class.
        /// </summary>
        public WorkOrderProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        /// <summary>
        /// Read by the base class to name the remote service; it always returns CLASSNAME.
        /// </summary>
        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the id of the new segment.
        /// </summary>
        public long AddNewSegment(string companyid, WorkOrderSegmentInfo segment)
        {
            // The string literal, not the C# method name, picks the remote method, and arguments
            // travel by position, so renaming a method or reordering a parameter here changes
            // nothing remotely unless the string or the order changes too.
            return Invoke_<long>("AddNewSegment", companyid, segment);
        }

        /// <summary>
        /// Returns the id of the new work order.
        /// </summary>
        public long AddNewWorkOrder(string companyid, WorkOrderInfo workorder, long[] alertids)
        {
            // The work order and the alert ids go in one call, and the new long id comes back.
            return Invoke_<long>("AddNewWorkOrder", companyid, workorder, alertids);
        }

        /// <summary>
        /// Returns the id of the new estimate.
        /// </summary>
        public long AddNewWorkOrderEstimate(string companyid, WorkOrderEstimateInfo estimate)
        {
            return Invoke_<long>("AddNewWorkOrderEstimate", companyid, estimate);
        }

        /// <summary>
        /// Returns the id of the new generator.
        /// </summary>
        public int AddNewWorkOrderGenerator(string companyid, WorkOrderGeneratorInfo generator)
        {
            // Generator ids are int, as in WorkOrderGeneratorInfo.Id and DeleteWorkOrderGenerator,
            // while work order, estimate and invoice ids are long.
            return Invoke_<int>("AddNewWorkOrderGenerator", companyid, generator);
        }

        /// <summary>
        /// Returns the id of the new invoice.
        /// </summary>
        public long AddNewWorkOrderInvoice(string companyid, WorkOrderInvoiceInfo invoice)
        {
            return Invoke_<long>("AddNewWorkOrderInvoice", companyid, invoice);
        }

        /// <summary>
        /// One method handles both directions: add picks whether the listed alerts are attached to
        /// the work order or detached from it.
        /// </summary>
        public void AddOrRemoveAlertsFromWorkOrder(string companyid, long woid, long[] alertids, bool add)
        {
            Invoke_("AddOrRemoveAlertsFromWorkOrder", companyid, woid, alertids, add);
        }

        /// <summary>
        /// The whole file travels as a single byte array in this call; the returned long is the
        /// attachment id that DeleteWorkOrderAttachment and UpdateWorkOrderAttachmentCaption take.
        /// </summary>
        public long AddWorkOrderAttachment(string companyid, long woid, string filename, string description, byte[] filedata)
        {
            return Invoke_<long>("AddWorkOrderAttachment", companyid, woid, filename, description, filedata);
        }

        /// <summary>
        /// Keyed by estimate id rather than work order id; its attachments are read back through
        /// GetWorkOrderEstimateAttachments.
        /// </summary>
        public long AddWorkOrderEstimateAttachment(string companyid, long estimateid, string filename, string description, byte[] filedata)
        {
            return Invoke_<long>("AddWorkOrderEstimateAttachment", companyid, estimateid, filename, description, filedata);
        }

        /// <summary>
        /// Takes an array, so several followers go in one call; each is removed singly by its int
        /// Id through DeleteWorkOrderFollower.
        /// </summary>
        public void AddWorkOrderFollower(string companyid, long woid, WorkOrderFollowerInfo[] followers)
        {
            Invoke_("AddWorkOrderFollower", companyid, woid, followers);
        }

        /// <summary>
        /// Keyed by invoice id; its attachments are read back through
        /// GetWorkOrderInvoiceAttachments.
        /// </summary>
        public long AddWorkOrderInvoiceAttachment(string companyid, long invoiceid, string filename, string description, byte[] filedata)
        {
            return Invoke_<long>("AddWorkOrderInvoiceAttachment", companyid, invoiceid, filename, description, filedata);
        }

        /// <summary>
        /// Takes a whole WorkOrderStatus, while the UpdateWOStatus methods further down change one
        /// setting each by int status id.
        /// </summary>
        public void AddWorkOrderStatus(string companyid, WorkOrderStatus status)
        {
            Invoke_("AddWorkOrderStatus", companyid, status);
        }

        /// <summary>
        /// Takes only the invoice id, while MarkAsPaid sends the whole invoice.
        /// </summary>
        public void CancelPayment(string companyid, long invoiceid)
        {
            Invoke_("CancelPayment", companyid, invoiceid);
        }

        public void ChangeWOInvoiceCustomerVisible(string companyid, long invoiceid, bool visible)
        {
            Invoke_("ChangeWOInvoiceCustomerVisible", companyid, invoiceid, visible);
        }

        /// <summary>
        /// The user id is passed along with the segment id; DeleteWorkOrder passes one the same
        /// way.
        /// </summary>
        public void DeleteSegment(string companyid, long segmentid, string useriid)
        {
            Invoke_("DeleteSegment", companyid, segmentid, useriid);
        }

        /// <summary>
        /// Pairs with RestoreDeleteWorkOrder, which takes the same work order id.
        /// </summary>
        public void DeleteWorkOrder(string companyid, long woid, string useriid)
        {
            Invoke_("DeleteWorkOrder", companyid, woid, useriid);
        }

        public void DeleteWorkOrderAttachment(string companyid, long attachmentid)
        {
            Invoke_("DeleteWorkOrderAttachment", companyid, attachmentid);
        }

        public void DeleteWorkOrderEstimate(string companyid, long estimateid)
        {
            Invoke_("DeleteWorkOrderEstimate", companyid, estimateid);
        }

        public void DeleteWorkOrderEstimateAttachment(string companyid, long attachmentid)
        {
            Invoke_("DeleteWorkOrderEstimateAttachment", companyid, attachmentid);
        }

        /// <summary>
        /// An int id, matching WorkOrderFollowerInfo.Id.
        /// </summary>
        public void DeleteWorkOrderFollower(string companyid, int followerid)
        {
            Invoke_("DeleteWorkOrderFollower", companyid, followerid);
        }

        public void DeleteWorkOrderGenerator(string companyid, int generatorid)
        {
            Invoke_("DeleteWorkOrderGenerator", companyid, generatorid);
        }

        public void DeleteWorkOrderInvoice(string companyid, long invoiceid)
        {
            Invoke_("DeleteWorkOrderInvoice", companyid, invoiceid);
        }

        public void DeleteWorkOrderInvoiceAttachment(string companyid, long attachmentid)
        {
            Invoke_("DeleteWorkOrderInvoiceAttachment", companyid, attachmentid);
        }

        /// <summary>
        /// An int id, as in the UpdateWOStatus methods.
        /// </summary>
        public void DeleteWorkOrderStatus(string companyid, int statusid)
        {
            Invoke_("DeleteWorkOrderStatus", companyid, statusid);
        }

        /// <summary>
        /// Eleven arguments go by position after the method name, so their order here must match
        /// the remote method's parameter order.
        /// </summary>
        public AssetAlertGridViewItem[] GetAssetAlertGridViewItemsByAsset(string companyid, long assetid, DateTime begindate, DateTime enddate, string[] alerttypes, string[] jobsites, int assignstatus, int wostatus, string searchtext, bool includeuncompleted, string[] categories)
        {
            return Invoke_<AssetAlertGridViewItem[]>("GetAssetAlertGridViewItemsByAsset", companyid, assetid, begindate, enddate, alerttypes, jobsites, assignstatus, wostatus, searchtext, includeuncompleted, categories);
        }

        /// <summary>
        /// The file name and the bytes of an asset attachment, packed as _GetWorkOrderAttachmentData packs them.
        /// </summary>
        public byte[] _GetAssetAttachmentData(string companyid, long attachmentid)
        {
            // Returns the raw packed buffer; GetAssetAttachmentData calls this and unpacks it.
            return Invoke_<byte[]>("_GetAssetAttachmentData", companyid, attachmentid);
        }

        public string[] GetAutoAcknowledgeAlertTypes(string companyid, string useriid)
        {
            return Invoke_<string[]>("GetAutoAcknowledgeAlertTypes", companyid, useriid);
        }

        public AutoAcknowledgeItem[] GetAutoAcknowledgeAlertTypesHistory(string companyid, string useriid)
        {
            return Invoke_<AutoAcknowledgeItem[]>("GetAutoAcknowledgeAlertTypesHistory", companyid, useriid);
        }

        public string[] GetComponents(string companyid, int assettypeid)
        {
            return Invoke_<string[]>("GetComponents", companyid, assettypeid);
        }

        /// <summary>
        /// Returns one StringKeyValue, not an array.
        /// </summary>
        public Zenlanix.Standard.StringKeyValue GetDeleteAndRestoreWorkOrder(string companyid, string searchtext)
        {
            return Invoke_<Zenlanix.Standard.StringKeyValue>("GetDeleteAndRestoreWorkOrder", companyid, searchtext);
        }

        /// <summary>
        /// Kept apart from GetTextMessages; both take the work order id and return TextMessage
        /// arrays.
        /// </summary>
        public TextMessage[] GetInternalTextMessages(string companyid, long woid)
        {
            return Invoke_<TextMessage[]>("GetInternalTextMessages", companyid, woid);
        }

        public AssetAlertItem[] GetNoneAssignedAlerts(string companyid, long assetid)
        {
            return Invoke_<AssetAlertItem[]>("GetNoneAssignedAlerts", companyid, assetid);
        }

        public string[] GetPartsStatuses(string companyid)
        {
            return Invoke_<string[]>("GetPartsStatuses", companyid);
        }

        public string[] GetSegmentTypes(string companyid)
        {
            return Invoke_<string[]>("GetSegmentTypes", companyid);
        }

        public WorkOrderSegmentInfo[] GetSegments(string companyid, long woid)
        {
            return Invoke_<WorkOrderSegmentInfo[]>("GetSegments", companyid, woid);
        }

        /// <summary>
        /// Takes a TextMessage.Id and returns one TextMessageParticipatorHistory per status entry,
        /// each with its number and UpdatedOn time.
        /// </summary>
        public TextMessageParticipatorHistory[] GetTextMessageStatusHistory(string companyid, long messageid)
        {
            return Invoke_<TextMessageParticipatorHistory[]>("GetTextMessageStatusHistory", companyid, messageid);
        }

        public TextMessage[] GetTextMessages(string companyid, long woid)
        {
            return Invoke_<TextMessage[]>("GetTextMessages", companyid, woid);
        }

        /// <summary>
        /// The inspection items and their media are fetched by two separate calls on the same work
        /// order id.
        /// </summary>
        public AssetInspectItem[] GetWOInspectItems(string companyid, long woid)
        {
            return Invoke_<AssetInspectItem[]>("GetWOInspectItems", companyid, woid);
        }

        public MediaInfo[] GetWOInspectMedias(string companyid, long woid)
        {
            return Invoke_<MediaInfo[]>("GetWOInspectMedias", companyid, woid);
        }

        public AssetAlertItem[] GetWorkOrderAlerts(string companyid, long woid)
        {
            return Invoke_<AssetAlertItem[]>("GetWorkOrderAlerts", companyid, woid);
        }

        /// <summary>
        /// The file name (a length-prefixed UTF-8 string), the length of the data (Int32) and the data, as BinaryWriter writes them; null or empty when there is none.
        /// </summary>
        public byte[] _GetWorkOrderAttachmentData(string companyid, long attachmentid)
        {
            // The raw packed buffer that GetWorkOrderAttachmentData unpacks; callers that want the
            // name and data separately use that method.
            return Invoke_<byte[]>("_GetWorkOrderAttachmentData", companyid, attachmentid);
        }

        /// <summary>
        /// includeinspection is passed along as a plain flag.
        /// </summary>
        public WorkOrderAttachmentInfo[] GetWorkOrderAttachments(string companyid, long woid, bool includeinspection)
        {
            return Invoke_<WorkOrderAttachmentInfo[]>("GetWorkOrderAttachments", companyid, woid, includeinspection);
        }

        public ContactInfo[] GetWorkOrderContacts(string companyid, long woid)
        {
            return Invoke_<ContactInfo[]>("GetWorkOrderContacts", companyid, woid);
        }

        /// <summary>
        /// Packed as _GetWorkOrderAttachmentData packs them.
        /// </summary>
        public byte[] _GetWorkOrderEstimateAttachmentData(string companyid, string attachmentid)
        {
            // The attachment id is a string here, while the work order and asset attachment reads
            // take a long, and it is sent to the remote method as a string.
            return Invoke_<byte[]>("_GetWorkOrderEstimateAttachmentData", companyid, attachmentid);
        }

        public WorkOrderAttachmentInfo[] GetWorkOrderEstimateAttachments(string companyid, long estimateid)
        {
            return Invoke_<WorkOrderAttachmentInfo[]>("GetWorkOrderEstimateAttachments", companyid, estimateid);
        }

        public WorkOrderEstimateInfo[] GetWorkOrderEstimates(string companyid, long woid)
        {
            return Invoke_<WorkOrderEstimateInfo[]>("GetWorkOrderEstimates", companyid, woid);
        }

        public WorkOrderFollowerInfo[] GetWorkOrderFollowers(string companyid, long woid)
        {
            return Invoke_<WorkOrderFollowerInfo[]>("GetWorkOrderFollowers", companyid, woid);
        }

        public WorkOrderGeneratorInfo[] GetWorkOrderGenerators(string companyid)
        {
            return Invoke_<WorkOrderGeneratorInfo[]>("GetWorkOrderGenerators", companyid);
        }

        /// <summary>
        /// The date range and the filter text are passed unchanged; the method name keeps its
        /// spelling because the string picks the remote method.
        /// </summary>
        public WorkOrderHistoryInfo[] GetWorkOrderHistorys(string companyid, long woid, DateTime from, DateTime to, string filter)
        {
            return Invoke_<WorkOrderHistoryInfo[]>("GetWorkOrderHistorys", companyid, woid, from, to, filter);
        }

        public WorkOrderInfo GetWorkOrderInfo(string companyid, long woid)
        {
            return Invoke_<WorkOrderInfo>("GetWorkOrderInfo", companyid, woid);
        }

        public WorkOrderAttachmentInfo[] GetWorkOrderInvoiceAttachments(string companyid, long invoiceid)
        {
            return Invoke_<WorkOrderAttachmentInfo[]>("GetWorkOrderInvoiceAttachments", companyid, invoiceid);
        }

        public PaymentInfo GetWorkOrderInvoicePayment(string companyid, long invoiceid)
        {
            return Invoke_<PaymentInfo>("GetWorkOrderInvoicePayment", companyid, invoiceid);
        }

        public WorkOrderInvoiceInfo[] GetWorkOrderInvoices(string companyid, long woid)
        {
            return Invoke_<WorkOrderInvoiceInfo[]>("GetWorkOrderInvoices", companyid, woid);
        }

        /// <summary>
        /// completed is an int, not a bool, and is passed as it stands; the array filters and the
        /// search text go by position.
        /// </summary>
        public WorkOrderListItem[] GetWorkOrderItems(string companyid, string[] contacts, string[] statuses, string[] ordertypes, string[] assetgroups, string searchtext, int completed, string[] locations, string[] departments, string[] advisors)
        {
            return Invoke_<WorkOrderListItem[]>("GetWorkOrderItems", companyid, contacts, statuses, ordertypes, assetgroups, searchtext, completed, locations, departments, advisors);
        }

        public WorkOrderListItem[] GetWorkOrderItemsByAsset(string companyid, long assetid)
        {
            return Invoke_<WorkOrderListItem[]>("GetWorkOrderItemsByAsset", companyid, assetid);
        }

        /// <summary>
        /// Takes the same filters as GetWorkOrderItems plus one work order id, and returns a single
        /// row instead of an array.
        /// </summary>
        public WorkOrderListItem GetWorkOrderListItemById(string companyid, long woid, string[] contacts, string[] statuses, string[] ordertypes, string[] assetgroups, string searchtext, int completed, string[] locations, string[] departments, string[] advisors)
        {
            return Invoke_<WorkOrderListItem>("GetWorkOrderListItemById", companyid, woid, contacts, statuses, ordertypes, assetgroups, searchtext, completed, locations, departments, advisors);
        }

        public string[] GetWorkOrderNumbers(string companyid)
        {
            return Invoke_<string[]>("GetWorkOrderNumbers", companyid);
        }

        /// <summary>
        /// Returns the PDF as one byte array; timeoffset is passed along as an int.
        /// </summary>
        public byte[] GetWorkOrderPDF(string companyid, long woid, int timeoffset)
        {
            return Invoke_<byte[]>("GetWorkOrderPDF", companyid, woid, timeoffset);
        }

        public WorkOrderStatus[] GetWorkOrderStatuses(string companyid)
        {
            return Invoke_<WorkOrderStatus[]>("GetWorkOrderStatuses", companyid);
        }

        public string[] GetWorkOrderTypes(string companyid)
        {
            return Invoke_<string[]>("GetWorkOrderTypes", companyid);
        }

        /// <summary>
        /// Sends the whole invoice object, so every field set on it travels with the call.
        /// </summary>
        public void MarkAsPaid(string companyid, WorkOrderInvoiceInfo invoice)
        {
            Invoke_("MarkAsPaid", companyid, invoice);
        }

        /// <summary>
        /// Estimates and invoices each have their own publish and revoke methods, all keyed by
        /// their own long id.
        /// </summary>
        public void PublishEstimateToCustomer(string companyid, long estimateid)
        {
            Invoke_("PublishEstimateToCustomer", companyid, estimateid);
        }

        public void PublishInvoiceToCustomer(string companyid, long invoiceid)
        {
            Invoke_("PublishInvoiceToCustomer", companyid, invoiceid);
        }

        public void RestoreDeleteWorkOrder(string companyid, long woid)
        {
            Invoke_("RestoreDeleteWorkOrder", companyid, woid);
        }

        public void RevokeWorkOrderEstimate(string companyid, long estimateid)
        {
            Invoke_("RevokeWorkOrderEstimate", companyid, estimateid);
        }

        public void RevokeWorkOrderInvoice(string companyid, long invoiceid)
        {
            Invoke_("RevokeWorkOrderInvoice", companyid, invoiceid);
        }

        /// <summary>
        /// The alert type list and the user id go in one call; GetAutoAcknowledgeAlertTypes reads
        /// them back for the same user.
        /// </summary>
        public void SaveAutoAcknowledgeAlertTypes(string companyid, string[] alerttypes, string useriid)
        {
            Invoke_("SaveAutoAcknowledgeAlertTypes", companyid, alerttypes, useriid);
        }

        /// <summary>
        /// The customer id and the whole contact array go together for one work order.
        /// </summary>
        public void SaveWorkOrderContact(string companyid, long woid, int customerid, ContactInfo[] contacts)
        {
            Invoke_("SaveWorkOrderContact", companyid, woid, customerid, contacts);
        }

        /// <summary>
        /// Recipients are user ids here, while SendTextMessage takes phone numbers; an optional
        /// file goes in the same call as a name and bytes.
        /// </summary>
        public void SendInternalTextMessage(string companyid, long woid, string useriid, string[] userids, string message, bool includestatuslink, string filename, byte[] filedata)
        {
            Invoke_("SendInternalTextMessage", companyid, woid, useriid, userids, message, includestatuslink, filename, filedata);
        }

        /// <summary>
        /// Same argument layout as SendInternalTextMessage, with numbers in place of user ids.
        /// </summary>
        public void SendTextMessage(string companyid, long woid, string useriid, string[] numbers, string message, bool includestatuslink, string filename, byte[] filedata)
        {
            Invoke_("SendTextMessage", companyid, woid, useriid, numbers, message, includestatuslink, filename, filedata);
        }

        /// <summary>
        /// Recipients go as StringKeyValue pairs, and the link is passed as text.
        /// </summary>
        public void SendWorkOrderEmail(string companyid, long woid, string remarks, string link, Zenlanix.Standard.StringKeyValue[] contacts)
        {
            Invoke_("SendWorkOrderEmail", companyid, woid, remarks, link, contacts);
        }

        public void UpdateCommunicationAcknowledged(string companyid, long woid, bool acknowledged)
        {
            Invoke_("UpdateCommunicationAcknowledged", companyid, woid, acknowledged);
        }

        public void UpdateEstimateAcknowledged(string companyid, long woid, bool acknowledged)
        {
            Invoke_("UpdateEstimateAcknowledged", companyid, woid, acknowledged);
        }

        public void UpdateInspectionVisibleToCustomer(string companyid, string mediaid, bool visible)
        {
            Invoke_("UpdateInspectionVisibleToCustomer", companyid, mediaid, visible);
        }

        public void UpdateSegment(string companyid, WorkOrderSegmentInfo segment)
        {
            Invoke_("UpdateSegment", companyid, segment);
        }

        /// <summary>
        /// Takes participator records, each carrying its own id and status, so several recipients
        /// can change in one call.
        /// </summary>
        public void UpdateTextMessageStatus(string companyid, TextMessageParticipator[] participators)
        {
            Invoke_("UpdateTextMessageStatus", companyid, participators);
        }

        public void UpdateWOAttachmentExtension(string companyid, long attachmentid, Zenlanix.Fleet.Services.AttachmentExtensionInfo extension)
        {
            Invoke_("UpdateWOAttachmentExtension", companyid, attachmentid, extension);
        }

        /// <summary>
        /// isdefault is an int, while the other UpdateWOStatus settings take a bool or an int type.
        /// </summary>
        public void UpdateWODefaultOnOpen(string companyid, int statusid, int isdefault)
        {
            Invoke_("UpdateWODefaultOnOpen", companyid, statusid, isdefault);
        }

        public void UpdateWOEstimateVisibleToCustomer(string companyid, long estimateid, bool visible)
        {
            Invoke_("UpdateWOEstimateVisibleToCustomer", companyid, estimateid, visible);
        }

        public void UpdateWOStatusAutoText(string companyid, int statusid, bool autotext)
        {
            Invoke_("UpdateWOStatusAutoText", companyid, statusid, autotext);
        }

        public void UpdateWOStatusTechniciansAvailable(string companyid, int statusid, bool available)
        {
            Invoke_("UpdateWOStatusTechniciansAvailable", companyid, statusid, available);
        }

        public void UpdateWOStatusType(string companyid, int statusid, int statustype)
        {
            Invoke_("UpdateWOStatusType", companyid, statusid, statustype);
        }

        /// <summary>
        /// UpdateWorkOrder and UpdateWorkOrderList send the same WorkOrderInfo to two differently
        /// named remote methods.
        /// </summary>
        public void UpdateWorkOrder(string companyid, WorkOrderInfo workorder)
        {
            Invoke_("UpdateWorkOrder", companyid, workorder);
        }

        /// <summary>
        /// Changes only the caption of an existing attachment, keyed by its long id.
        /// </summary>
        public void UpdateWorkOrderAttachmentCaption(string companyid, long attachmentid, string caption)
        {
            Invoke_("UpdateWorkOrderAttachmentCaption", companyid, attachmentid, caption);
        }

        public void UpdateWorkOrderEstimate(string companyid, WorkOrderEstimateInfo estimate)
        {
            Invoke_("UpdateWorkOrderEstimate", companyid, estimate);
        }

        public void UpdateWorkOrderGenerator(string companyid, WorkOrderGeneratorInfo generator)
        {
            Invoke_("UpdateWorkOrderGenerator", companyid, generator);
        }

        /// <summary>
        /// Sends the whole invoice; MarkAsPaid sends the same type to a different remote method.
        /// </summary>
        public void UpdateWorkOrderInvoice(string companyid, WorkOrderInvoiceInfo invoice)
        {
            Invoke_("UpdateWorkOrderInvoice", companyid, invoice);
        }

        public void UpdateWorkOrderList(string companyid, WorkOrderInfo workorder)
        {
            Invoke_("UpdateWorkOrderList", companyid, workorder);
        }

        public void UpdateWorkOrderStatus(string companyid, WorkOrderStatus status)
        {
            Invoke_("UpdateWorkOrderStatus", companyid, status);
        }

        /// <summary>
        /// Item1 is the file name, Item2 the data; null when the attachment has no data.
        /// </summary>
        public Tuple<string, byte[]> GetAssetAttachmentData(string companyid, long attachmentid)
        {
            // Two steps: the remote call returns the packed bytes, then UnpackFileData splits
            // them, so a null or empty buffer comes back as null.
            return UnpackFileData(_GetAssetAttachmentData(companyid, attachmentid));
        }

        /// <summary>
        /// Item1 is the file name, Item2 the data; null when the attachment has no data.
        /// </summary>
        public Tuple<string, byte[]> GetWorkOrderAttachmentData(string companyid, long attachmentid)
        {
            // The same two steps for a work order attachment.
            return UnpackFileData(_GetWorkOrderAttachmentData(companyid, attachmentid));
        }

        /// <summary>
        /// Item1 is the file name, Item2 the data; null when the attachment has no data.
        /// </summary>
        public Tuple<string, byte[]> GetWorkOrderEstimateAttachmentData(string companyid, string attachmentid)
        {
            // The same two steps, with the string attachment id that the raw method takes.
            return UnpackFileData(_GetWorkOrderEstimateAttachmentData(companyid, attachmentid));
        }

        /// <summary>
        /// Reads the name and the data in the order they are packed: a length-prefixed UTF-8
        /// string, an Int32 byte count, then the bytes (see AttachmentProvider.GetAttachmentData).
        /// </summary>
        private static Tuple<string, byte[]> UnpackFileData(byte[] buffer)
        {
            // With no data there is nothing to read, so null is returned instead of letting
            // BinaryReader throw at the end of the stream.
            if (buffer == null || buffer.Length == 0)
                return null;
            // The stream wraps the buffer read-only; the nested using blocks dispose the reader
            // and then the stream once the tuple is built.
            using (var ms = new System.IO.MemoryStream(buffer, false))
            using (var br = new System.IO.BinaryReader(ms, System.Text.Encoding.UTF8))
            {
                // ReadString reads a 7-bit encoded length, then that many UTF-8 bytes. For
                // example, "a.pdf" is stored as the byte 5 followed by its 5 bytes.
                string filename = br.ReadString();
                // Four little-endian bytes that give the data length in bytes.
                int length = br.ReadInt32();
                // Continuing the example, a 110-byte buffer is 6 bytes of name, 4 bytes of length
                // and 100 bytes of data. ReadBytes returns fewer bytes if the buffer ends early,
                // and a negative length throws.
                return new Tuple<string, byte[]>(filename, br.ReadBytes(length));
            }
        }
    }
}
