/*
 * Declares the template, global item, inspection, layout and picture calls for team inspections.
 * Where it shares a method name with IAssetInspectClient, the parameter lists match. It has no
 * fuel report, media download or work order calls. Its inspection rows are TeamInspectItem, and
 * templates are listed through GetFormTemplateItems rather than GetAssetTemplateItems.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// The remote service that TeamIntelligenceClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface ITeamIntelligenceClient
    {
        void AddGlobalQuestion(string companyid, string templateid, Question question, string useriid);
        void DeleteGlobalQuestion(string companyid, string questionid, string notes, string useriid);
        void DeleteGlobalSection(string companyid, string sectionid, string notes, string useriid);
        void DeleteReportLayout(string companyid, string layoutid);
        void DeleteStaticPicture(string companyid, string pictureid);
        void DeleteTemplate(string companyid, long templateid, string useriid, string notes);
        FormTemplateInfo GetFormTemplate(string companyid, long templateid);
        /// <summary>
        /// Filters by model, user and filtertype only; GetAssetTemplateItems in the asset client
        /// also takes make, type and category ids.
        /// </summary>
        FormTemplateItem[] GetFormTemplateItems(string companyid, string modelid, string useriid, int filtertype);
        Question[] GetGlobalQuestions(string companyid, string templateid);
        Section[] GetGlobalSection(string companyid, string[] sectionids);
        Section[] GetGlobalSectionItems(string companyid);
        UserEmailInfo[] GetInspectEmailList(string companyid, string templateid);
        /// <summary>
        /// Still returns AssetInspectItem rows, not the TeamInspectItem rows that GetInspectItem
        /// and GetInspectItems return.
        /// </summary>
        AssetInspectItem[] GetInspectHistoryItems(string companyid, string assetid);
        /// <summary>
        /// Same parameters as in the asset client; only the returned row type differs.
        /// </summary>
        TeamInspectItem GetInspectItem(string companyid, string inspectionid, string useriid);
        TeamInspectItem[] GetInspectItems(string companyid, DateTime begindate, DateTime enddate, string status, string useriid);
        ReportLayoutInfo GetInspectReportLayout(string companyid, string inspectionid);
        InspectReportInfo GetInspection(string companyid, string inspectionid);
        byte[] GetInspectionPDF(string companyid, string inspectionid);
        ReportLayoutInfo GetReportLayoutInfo(string companyid, string templateid);
        ReportLayoutItem[] GetReportLayoutItems(string companyid, string filter);
        string GetStaticPictureContent(string companyid, string pictureid);
        void PublishTemplate(string companyid, long templateid, string useriid);
        void SetTemplateEmailList(string companyid, long templateid, string[] useriids, string[] emails);
        long TemplateSaveAs(string companyid, long templateid, string name, string useriid);
        void UpdateGlobalQuestion(string companyid, string templateid, Question question, string useriid);
        void UpdateGlobalSectionItem(string companyid, Section section, string useriid);
        void UpdateReportLayout(string companyid, ReportLayoutInfo layout);
        /// <summary>
        /// Counterpart of UpdateAssetInspect, taking the same InspectReportInfo.
        /// </summary>
        void UpdateTeamInspect(string companyid, InspectReportInfo inspection, string useriid);
        FormTemplateInfo UpdateTemplate(string companyid, FormTemplateInfo template, string useriid);
        string[] _UploadStaticPicture(string companyid, string filetype, byte[] filedata);
    }
}
