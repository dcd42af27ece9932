using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// A survey template with its questions; Id -1 for a template not saved yet.
    /// </summary>
    public class SurveyTemplateInfo : FleetDataItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<SurveyQuestionInfo> Questions { get; set; } = new List<SurveyQuestionInfo>();
    }
}
