using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// The answers of the surveys of a template, counted per question.
    /// </summary>
    public class SurveyReportInfo : FleetDataItem
    {
        public string TemplateName { get; set; }
        public int SurveyCount { get; set; }
        public SurveyReportQuestionInfo[] Questions { get; set; }
    }
}
