/*
 * Forwards work order survey calls to a remote service. Each method passes its own name as a
 * string literal, plus its arguments, to the inherited Invoke_. The call is typed when a result
 * comes back and untyped for void operations. The static constructor registers DataTypes through
 * the base class before any instance exists. ServiceTypeClassName supplies the interface name for
 * the service. The proxy keeps no state of its own beyond what the base constructors receive.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// Client proxy for work order surveys: the survey templates, the surveys sent for work orders and
    /// their results and reports.
    /// </summary>
    public class WorkOrderSurveyProvider : Zenlanix.Standard.RemoteClientBase, IWorkOrderSurveyProvider
    {
        /// <summary>
        /// Uses the interface's full name, namespace included, not this class's name, so moving or
        /// renaming IWorkOrderSurveyProvider changes what ServiceTypeClassName returns.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IWorkOrderSurveyProvider).FullName;

        /// <summary>
        /// Lists each item type next to its array type, matching the single and array forms that
        /// the methods below take and return.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(SurveyTemplateInfo), typeof(SurveyTemplateInfo[]),
            typeof(ContactInfo), typeof(ContactInfo[]),
            typeof(SurveyTemplateItem), typeof(SurveyTemplateItem[]),
            typeof(WorkOrderSurveyItem), typeof(WorkOrderSurveyItem[]),
            typeof(SurveyReportInfo), typeof(SurveyReportInfo[]),
            typeof(WorkOrderSurveyResult), typeof(WorkOrderSurveyResult[])
        };

        /// <summary>
        /// Runs once before the first instance is created or a static member is used, so the types
        /// are registered before any call can be made.
        /// </summary>
        static WorkOrderSurveyProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so it can be called directly; it hands the same DataTypes array to the base
        /// overload.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// Passes the server list to the base class as is, with no channel given.
        /// </summary>
        public WorkOrderSurveyProvider(string[] servers)
            : base(servers) { }

        /// <summary>
        /// As the servers-only constructor, but with an explicit transfer channel.
        /// </summary>
        public WorkOrderSurveyProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the id of the new template.
        /// </summary>
        public int AddNewSurveyTemplate(string companyid, SurveyTemplateInfo template)
        {
            return Invoke_<int>("AddNewSurveyTemplate", companyid, template);
        }

        public void CreateWorkOrderSurveys(string companyid, long[] woids, int templateid)
        {
            Invoke_("CreateWorkOrderSurveys", companyid, woids, templateid);
        }

        public void CreateWorkOrderSurveysByContacts(string companyid, long woid, int templateid, ContactInfo[] contacts)
        {
            Invoke_("CreateWorkOrderSurveysByContacts", companyid, woid, templateid, contacts);
        }

        public void DeleteSurveyTemplate(string companyid, int templateid)
        {
            Invoke_("DeleteSurveyTemplate", companyid, templateid);
        }

        public SurveyTemplateInfo GetSurveyTemplateInfo(string companyid, int templateid)
        {
            return Invoke_<SurveyTemplateInfo>("GetSurveyTemplateInfo", companyid, templateid);
        }

        public SurveyTemplateItem[] GetSurveyTemplateItems(string companyid, string status)
        {
            return Invoke_<SurveyTemplateItem[]>("GetSurveyTemplateItems", companyid, status);
        }

        /// <summary>
        /// Forwards every filter unchanged; createdto and sentto are nullable while createdfrom and
        /// sentfrom are not, so only the upper bound of each range can be left open.
        /// </summary>
        public WorkOrderSurveyItem[] GetWorkOrderSurveyItems(string companyid, long woid, DateTime createdfrom, DateTime? createdto, string filter, int[] statuses, string[] contacttypes, int sendtype, DateTime sentfrom, DateTime? sentto)
        {
            return Invoke_<WorkOrderSurveyItem[]>("GetWorkOrderSurveyItems", companyid, woid, createdfrom, createdto, filter, statuses, contacttypes, sendtype, sentfrom, sentto);
        }

        public WorkOrderSurveyItem[] GetWorkOrderSurveyItemsBySurveyIds(string companyid, long[] surveyids)
        {
            return Invoke_<WorkOrderSurveyItem[]>("GetWorkOrderSurveyItemsBySurveyIds", companyid, surveyids);
        }

        /// <summary>
        /// Returns the bytes the service gives for the survey's PDF, unchanged.
        /// </summary>
        public byte[] GetWorkOrderSurveyPDF(string companyid, long surveyid)
        {
            return Invoke_<byte[]>("GetWorkOrderSurveyPDF", companyid, surveyid);
        }

        /// <summary>
        /// Here both from and to are nullable, unlike the dates of the survey listing;
        /// questiontypes and statuses are passed through as given.
        /// </summary>
        public SurveyReportInfo GetWorkOrderSurveyReport(string companyid, int templateid, DateTime? from, DateTime? to, int[] questiontypes, string[] statuses)
        {
            return Invoke_<SurveyReportInfo>("GetWorkOrderSurveyReport", companyid, templateid, from, to, questiontypes, statuses);
        }

        public WorkOrderSurveyResult GetWorkOrderSurveyResult(string companyid, long surveyid)
        {
            return Invoke_<WorkOrderSurveyResult>("GetWorkOrderSurveyResult", companyid, surveyid);
        }

        /// <summary>
        /// The ids of the templates that surveys use.
        /// </summary>
        public int[] GetWorkOrderSurveyTemplates(string companyid)
        {
            return Invoke_<int[]>("GetWorkOrderSurveyTemplates", companyid);
        }

        /// <summary>
        /// The bool is forwarded as is, so one call serves both to set and to clear the flag.
        /// </summary>
        public void SetDoNotSendSurvey(string companyid, long surveyid, bool donotsend)
        {
            Invoke_("SetDoNotSendSurvey", companyid, surveyid, donotsend);
        }

        public void UpdateSurveyTemplate(string companyid, SurveyTemplateInfo template)
        {
            Invoke_("UpdateSurveyTemplate", companyid, template);
        }
    }
}
