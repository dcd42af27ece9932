/*
 * Display wrappers for inspection records. Each class adds commit times formatted as M/d/yyyy h:mm
 * tt, left blank when the time is DateTime.MinValue. The report classes also carry the asset, and
 * the edit variant carries extra lists alongside the report.
 */
using Zenlanix.Fleet.Services.Inspection;
using Zenlanix.Fleet.Services.Asset;
using System;
using System.Collections.Generic;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    internal class TeamInspectInfo : TeamInspectItem
    {
        public string CommitTimeStr
        {
            get
            {
                return (CommitTime == DateTime.MinValue ? "" : CommitTime.ToString("M/d/yyyy h:mm tt"));
            }
        }
        public string CommitTimeLocalStr
        {
            get
            {
                return (CommitTimeLocal == DateTime.MinValue ? "" : CommitTimeLocal.ToString("M/d/yyyy h:mm tt"));
            }
        }
        public string LastUpdatedTimeLocalStr
        {
            get
            {
                // This tests LastUpdatedTime but formats LastUpdatedTimeLocal. Any stored year of
                // 1900 or earlier, such as year 1 of DateTime.MinValue, shows as blank.
                return (LastUpdatedTime.Year <= 1900 ? "" : LastUpdatedTimeLocal.ToString("M/d/yyyy h:mm tt"));
            }
        }


    }
    internal class InspectReportItem : InspectReportInfo
    {
        public AssetBasicInfo Asset { get; set; }
        public string CommitTimeStr
        {
            get
            {
                return (CommitTime == DateTime.MinValue ? "" : CommitTime.ToString("M/d/yyyy h:mm tt"));
            }
        }
        public string CommitTimeLocalStr
        {
            get
            {
                return (CommitTimeLocal == DateTime.MinValue ? "" : CommitTimeLocal.ToString("M/d/yyyy h:mm tt"));
            }
        }
        public List<IdentifiedQuestionItem> IdentifiedQuestions { get; set; }
        public ReportLayoutInfo ReportLayout { get; set; }
    }
    /// <summary>
    /// Adds the severity level identified for this question.
    /// </summary>
    internal class IdentifiedQuestionItem : Question
    {
        public SeverityLeveles IdentifiedSeverityLevel { get; set; }
    }
    /// <summary>
    /// Besides the report and its asset, this carries arrays of user emails, assets and job sites.
    /// </summary>
    internal class InspectReportEditItem : InspectReportInfo
    {
        public AssetBasicInfo Asset { get; set; }
        public string CommitTimeStr
        {
            get
            {
                return (CommitTime == DateTime.MinValue ? "" : CommitTime.ToString("M/d/yyyy h:mm tt"));
            }
        }
        public string CommitTimeLocalStr
        {
            get
            {
                return (CommitTimeLocal == DateTime.MinValue ? "" : CommitTimeLocal.ToString("M/d/yyyy h:mm tt"));
            }
        }
        public UserEmailInfo[] EmailList { get; set; }
        public AssetBasicInfo[] AssetList { get; set; }
        public JobSiteItem[] JobSiteList { get; set; }
    }
}
