/*
 * Holds a whole form template: its Pages, which hold the sections, the Target it serves, whether
 * it is Editable, and who receives its inspections, both as user entries and as plain addresses.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// An inspection form template with its pages.
    /// </summary>
    public class FormTemplateInfo : FleetDataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool Editable { get; set; }
        public TemplateTargets Target { get; set; }
        public Page[] Pages { get; set; }
        public UserEmailInfo[] EmailList { get; set; }
        public string[] Emails { get; set; }
    }
}
