using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection.Package
{
    /// <summary>
    /// A package as the package list shows it.
    /// </summary>
    public class InspectPackageItem : FleetDataItem
    {
        public string PackageId { get; set; }
        public string PackageName { get; set; }
        public string IssueId { get; set; }
        public string IssueName { get; set; }
        public string Notes { get; set; }
        public DateTime CreatedOnLocal { get; set; }
    }
}
