/*
 * Declares the survey side of work orders: templates addressed by int id, surveys created for
 * orders or for chosen contacts of one order, and survey lists, results, PDFs and reports read
 * back. Surveys themselves are addressed by long ids.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// The remote service that WorkOrderSurveyProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IWorkOrderSurveyProvider
    {
        int AddNewSurveyTemplate(string companyid, SurveyTemplateInfo template);
        void CreateWorkOrderSurveys(string companyid, long[] woids, int templateid);
        void CreateWorkOrderSurveysByContacts(string companyid, long woid, int templateid, ContactInfo[] contacts);
        void DeleteSurveyTemplate(string companyid, int templateid);
        SurveyTemplateInfo GetSurveyTemplateInfo(string companyid, int templateid);
        SurveyTemplateItem[] GetSurveyTemplateItems(string companyid, string status);
        /// <summary>
        /// The created and sent ranges each take a non-null start and a nullable end.
        /// </summary>
        WorkOrderSurveyItem[] GetWorkOrderSurveyItems(string companyid, long woid, DateTime createdfrom, DateTime? createdto, string filter, int[] statuses, string[] contacttypes, int sendtype, DateTime sentfrom, DateTime? sentto);
        WorkOrderSurveyItem[] GetWorkOrderSurveyItemsBySurveyIds(string companyid, long[] surveyids);
        byte[] GetWorkOrderSurveyPDF(string companyid, long surveyid);
        /// <summary>
        /// Here both ends of the date range are nullable, unlike the survey item query.
        /// </summary>
        SurveyReportInfo GetWorkOrderSurveyReport(string companyid, int templateid, DateTime? from, DateTime? to, int[] questiontypes, string[] statuses);
        WorkOrderSurveyResult GetWorkOrderSurveyResult(string companyid, long surveyid);
        int[] GetWorkOrderSurveyTemplates(string companyid);
        void SetDoNotSendSurvey(string companyid, long surveyid, bool donotsend);
        void UpdateSurveyTemplate(string companyid, SurveyTemplateInfo template);
    }
}
