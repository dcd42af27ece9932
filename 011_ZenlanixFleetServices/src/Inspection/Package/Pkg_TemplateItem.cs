using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection.Package
{
    /// <summary>
    /// A template or a global section in a package; ItemType 1 is a global section.
    /// </summary>
    public class Pkg_TemplateItem : FleetDataItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int ItemType { get; set; }
    }
}
