using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    public class SurveyQuestionInfo : FleetDataItem
    {
        /// <summary>
        /// A new question gets a new Guid from the caller.
        /// </summary>
        public string Id { get; set; }
        public string Title { get; set; }
        public SurveyQuestionTypes QuestionType { get; set; }
    }
}
