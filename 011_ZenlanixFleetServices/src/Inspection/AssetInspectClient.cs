/*
 * Forwards every inspection call to the remote service by passing the method's own name and its
 * arguments, in declared order, to Invoke_ from RemoteClientBase and returning the typed result.
 * The calls cover templates, global sections and questions, report layouts, static pictures,
 * inspections and their PDFs, and fuel truck reports. The static constructor registers DataTypes
 * before first use. UploadStaticPicture alone has logic on the client: it turns the string array
 * from _UploadStaticPicture into an id and url pair.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// Client proxy for asset inspections: the form templates with their global sections, questions,
    /// pictures and report layouts, the inspections made with them, and the fuel truck reports.
    /// </summary>
    public class AssetInspectClient : Zenlanix.Standard.RemoteClientBase, IAssetInspectClient
    {
        /// <summary>
        /// Holds the full name of IAssetInspectClient, so renaming or moving that interface changes
        /// what ServiceTypeClassName returns.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IAssetInspectClient).FullName;

        /// <summary>
        /// Lists each data class with its array form; types such as MediaContentInfo and
        /// FormTemplateInfo appear only singly in the signatures below, but their arrays are
        /// registered as well.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(Question), typeof(Question[]),
            typeof(MediaContentInfo), typeof(MediaContentInfo[]),
            typeof(FormTemplateItem), typeof(FormTemplateItem[]),
            typeof(FormTemplateInfo), typeof(FormTemplateInfo[]),
            typeof(FuelTruckFuelReport), typeof(FuelTruckFuelReport[]),
            typeof(FuelReportHeaderFooterItem), typeof(FuelReportHeaderFooterItem[]),
            typeof(FuelTruckFuelReportItem), typeof(FuelTruckFuelReportItem[]),
            typeof(Section), typeof(Section[]),
            typeof(UserEmailInfo), typeof(UserEmailInfo[]),
            typeof(AssetInspectItem), typeof(AssetInspectItem[]),
            typeof(ReportLayoutInfo), typeof(ReportLayoutInfo[]),
            typeof(InspectReportInfo), typeof(InspectReportInfo[]),
            typeof(ReportLayoutItem), typeof(ReportLayoutItem[])
        };

        /// <summary>
        /// Static field initializers run before this body, so DataTypes is filled when it is
        /// registered; the runtime runs this once, before first use.
        /// </summary>
        static AssetInspectClient()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so the types can be registered without a client; calling it triggers the static
        /// constructor first, so the list is registered twice.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public AssetInspectClient(string[] servers)
            : base(servers) { }

        /// <summary>
        /// Passes the given transfer channel to the base along with the server list.
        /// </summary>
        public AssetInspectClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// AddGlobalQuestion and UpdateGlobalQuestion send the same four arguments; only the method
        /// name differs.
        /// </summary>
        public void AddGlobalQuestion(string companyid, string templateid, Question question, string useriid)
        {
            Invoke_("AddGlobalQuestion", companyid, templateid, question, useriid);
        }

        /// <summary>
        /// Takes notes before useriid, while DeleteTemplate takes useriid before notes; both are
        /// strings, so swapping them compiles but sends each value in the other's slot.
        /// </summary>
        public void DeleteGlobalQuestion(string companyid, string questionid, string notes, string useriid)
        {
            Invoke_("DeleteGlobalQuestion", companyid, questionid, notes, useriid);
        }

        public void DeleteGlobalSection(string companyid, string sectionid, string notes, string useriid)
        {
            Invoke_("DeleteGlobalSection", companyid, sectionid, notes, useriid);
        }

        public void DeleteReportLayout(string companyid, string layoutid)
        {
            Invoke_("DeleteReportLayout", companyid, layoutid);
        }

        public void DeleteStaticPicture(string companyid, string pictureid)
        {
            Invoke_("DeleteStaticPicture", companyid, pictureid);
        }

        /// <summary>
        /// templateid is a long here, as in GetFormTemplate, PublishTemplate and TemplateSaveAs,
        /// but a string in AddGlobalQuestion, GetGlobalQuestions, GetInspectEmailList and
        /// GetReportLayoutInfo.
        /// </summary>
        public void DeleteTemplate(string companyid, long templateid, string useriid, string notes)
        {
            Invoke_("DeleteTemplate", companyid, templateid, useriid, notes);
        }

        public MediaContentInfo DownloadMediaContent(string companyid, string mediaid)
        {
            return Invoke_<MediaContentInfo>("DownloadMediaContent", companyid, mediaid);
        }

        /// <summary>
        /// Sends modelid as a string and makeid, typeid and categoryid as ints, with filtertype
        /// last; the seven arguments go in declared order.
        /// </summary>
        public FormTemplateItem[] GetAssetTemplateItems(string companyid, string modelid, int makeid, int typeid, int categoryid, string useriid, int filtertype)
        {
            return Invoke_<FormTemplateItem[]>("GetAssetTemplateItems", companyid, modelid, makeid, typeid, categoryid, useriid, filtertype);
        }

        public FormTemplateInfo GetFormTemplate(string companyid, long templateid)
        {
            return Invoke_<FormTemplateInfo>("GetFormTemplate", companyid, templateid);
        }

        public byte[] GetFuelLogPDF(string companyid, long reportid)
        {
            return Invoke_<byte[]>("GetFuelLogPDF", companyid, reportid);
        }

        public FuelTruckFuelReport GetFuelReport(string companyid, long reportid)
        {
            return Invoke_<FuelTruckFuelReport>("GetFuelReport", companyid, reportid);
        }

        public FuelReportHeaderFooterItem GetFuelReportHeaderFooter(string companyid)
        {
            return Invoke_<FuelReportHeaderFooterItem>("GetFuelReportHeaderFooter", companyid);
        }

        /// <summary>
        /// assetid is an int here, while UpdateInspectionWorkOrder takes a long and
        /// GetInspectHistoryItems a string.
        /// </summary>
        public FuelTruckFuelReportItem[] GetFuelReportItems(string companyid, DateTime begindate, DateTime enddate, int assetid)
        {
            return Invoke_<FuelTruckFuelReportItem[]>("GetFuelReportItems", companyid, begindate, enddate, assetid);
        }

        public Question[] GetGlobalQuestions(string companyid, string templateid)
        {
            return Invoke_<Question[]>("GetGlobalQuestions", companyid, templateid);
        }

        /// <summary>
        /// Takes an array of section ids, while GetGlobalSectionItems takes only the company id.
        /// </summary>
        public Section[] GetGlobalSection(string companyid, string[] sectionids)
        {
            return Invoke_<Section[]>("GetGlobalSection", companyid, sectionids);
        }

        public Section[] GetGlobalSectionItems(string companyid)
        {
            return Invoke_<Section[]>("GetGlobalSectionItems", companyid);
        }

        public UserEmailInfo[] GetInspectEmailList(string companyid, string templateid)
        {
            return Invoke_<UserEmailInfo[]>("GetInspectEmailList", companyid, templateid);
        }

        public AssetInspectItem[] GetInspectHistoryItems(string companyid, string assetid)
        {
            return Invoke_<AssetInspectItem[]>("GetInspectHistoryItems", companyid, assetid);
        }

        public AssetInspectItem GetInspectItem(string companyid, string inspectionid, string useriid)
        {
            return Invoke_<AssetInspectItem>("GetInspectItem", companyid, inspectionid, useriid);
        }

        /// <summary>
        /// The date range and status are passed on as given; nothing here checks that begindate
        /// precedes enddate.
        /// </summary>
        public AssetInspectItem[] GetInspectItems(string companyid, DateTime begindate, DateTime enddate, string status, string useriid)
        {
            return Invoke_<AssetInspectItem[]>("GetInspectItems", companyid, begindate, enddate, status, useriid);
        }

        /// <summary>
        /// Looks up a layout by inspection id, while GetReportLayoutInfo takes a template id; both
        /// return a ReportLayoutInfo.
        /// </summary>
        public ReportLayoutInfo GetInspectReportLayout(string companyid, string inspectionid)
        {
            return Invoke_<ReportLayoutInfo>("GetInspectReportLayout", companyid, inspectionid);
        }

        public InspectReportInfo GetInspection(string companyid, string inspectionid)
        {
            return Invoke_<InspectReportInfo>("GetInspection", companyid, inspectionid);
        }

        /// <summary>
        /// Returns raw PDF bytes, like GetFuelLogPDF; this class neither inspects nor stores them.
        /// </summary>
        public byte[] GetInspectionPDF(string companyid, string inspectionid)
        {
            return Invoke_<byte[]>("GetInspectionPDF", companyid, inspectionid);
        }

        public ReportLayoutInfo GetReportLayoutInfo(string companyid, string templateid)
        {
            return Invoke_<ReportLayoutInfo>("GetReportLayoutInfo", companyid, templateid);
        }

        public ReportLayoutItem[] GetReportLayoutItems(string companyid, string filter)
        {
            return Invoke_<ReportLayoutItem[]>("GetReportLayoutItems", companyid, filter);
        }

        public string GetStaticPictureContent(string companyid, string pictureid)
        {
            return Invoke_<string>("GetStaticPictureContent", companyid, pictureid);
        }

        public void PublishTemplate(string companyid, long templateid, string useriid)
        {
            Invoke_("PublishTemplate", companyid, templateid, useriid);
        }

        /// <summary>
        /// emails is sent as given, so a null or empty array reaches the service unchanged.
        /// </summary>
        public void SendFuelTruckFuelReport(string companyid, long reportid, string[] emails)
        {
            Invoke_("SendFuelTruckFuelReport", companyid, reportid, emails);
        }

        /// <summary>
        /// Sends user ids and email addresses as two separate arrays; nothing here ties their
        /// lengths together.
        /// </summary>
        public void SetTemplateEmailList(string companyid, long templateid, string[] useriids, string[] emails)
        {
            Invoke_("SetTemplateEmailList", companyid, templateid, useriids, emails);
        }

        /// <summary>
        /// Returns the id of the new template.
        /// </summary>
        public long TemplateSaveAs(string companyid, long templateid, string name, string useriid)
        {
            return Invoke_<long>("TemplateSaveAs", companyid, templateid, name, useriid);
        }

        public void UpdateAssetInspect(string companyid, InspectReportInfo inspection, string useriid)
        {
            Invoke_("UpdateAssetInspect", companyid, inspection, useriid);
        }

        public void UpdateFuelReportHeaderFooter(string companyid, FuelReportHeaderFooterItem item)
        {
            Invoke_("UpdateFuelReportHeaderFooter", companyid, item);
        }

        public void UpdateGlobalQuestion(string companyid, string templateid, Question question, string useriid)
        {
            Invoke_("UpdateGlobalQuestion", companyid, templateid, question, useriid);
        }

        public void UpdateGlobalSectionItem(string companyid, Section section, string useriid)
        {
            Invoke_("UpdateGlobalSectionItem", companyid, section, useriid);
        }

        /// <summary>
        /// Links an inspection, given by string id, to an asset and a work order given as longs.
        /// </summary>
        public void UpdateInspectionWorkOrder(string companyid, string inspectionid, long assetid, long woid)
        {
            Invoke_("UpdateInspectionWorkOrder", companyid, inspectionid, assetid, woid);
        }

        public void UpdateReportLayout(string companyid, ReportLayoutInfo layout)
        {
            Invoke_("UpdateReportLayout", companyid, layout);
        }

        /// <summary>
        /// Returns the saved template (with its id when it was new).
        /// </summary>
        public FormTemplateInfo UpdateTemplate(string companyid, FormTemplateInfo template, string useriid)
        {
            return Invoke_<FormTemplateInfo>("UpdateTemplate", companyid, template, useriid);
        }

        /// <summary>
        /// The stored picture as { id, url }.
        /// </summary>
        public string[] _UploadStaticPicture(string companyid, string filetype, byte[] filedata)
        {
            // Sends the file type and raw bytes; UploadStaticPicture wraps this call and turns the
            // result into a tuple.
            return Invoke_<string[]>("_UploadStaticPicture", companyid, filetype, filedata);
        }

        /// <summary>
        /// Item1 is the id of the stored picture, Item2 its url; null when the service returns none.
        /// </summary>
        public Tuple<string, string> UploadStaticPicture(string companyid, string filetype, byte[] filedata)
        {
            // Results are mapped by position: {"p1","u1"} gives ("p1","u1"), {"p1"} gives ("p1",
            // null), and a null or empty array gives null; entries past the second are ignored.
            var ss = _UploadStaticPicture(companyid, filetype, filedata);
            if (ss == null || ss.Length == 0)
                return null;
            return new Tuple<string, string>(ss[0], ss.Length > 1 ? ss[1] : null);
        }
    }
}
