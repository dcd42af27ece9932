/*
 * One page of a form template; FormTemplateInfo.Pages holds these, and each page holds its
 * Sections.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    public class Page : FleetDataItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Section[] Sections { get; set; }
    }
}
