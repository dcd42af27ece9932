using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zenlanix.Fleet.Services.Inspection
{
    public class Question : FleetDataItem
    {
        public string Id { get; set; }
        public string DisplayText { get; set; }
        public QuestionTypes QuestionType { get; set; }
        public int SubType { get; set; }
        public bool MultipleSelect { get; set; }
        /// <summary>
        /// Numbertext answers that differ from it (ignoring case) are marked.
        /// </summary>
        public string TextToCompare { get; set; }
        public SeverityLeveles SeverityLevel { get; set; }
        public LookupSources LookupSource { get; set; }
        // Filled, not replaced: the page's copy of a question (Helper.CloneProperty) adds these pictures to its own.
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public List<PictureInfo> StaticPictures { get; } = new List<PictureInfo>();
    }
}
