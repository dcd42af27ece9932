/*
 * Holds one question of a survey report: its title, its type, and each answer with its count.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    public class SurveyReportQuestionInfo : FleetDataItem
    {
        public string Title { get; set; }
        public SurveyQuestionTypes QuestionType { get; set; }
        public SurveyReportValueInfo[] Values { get; set; }
    }
}
