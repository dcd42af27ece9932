using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection.Package
{
    /// <summary>
    /// The content of a package file: the package's own data, its templates and the global items
    /// (sections and questions) that the templates use, keyed by id.
    /// </summary>
    public class InspectPackage : FleetDataItem
    {
        public string PackageId { get; set; }
        public string PackageName { get; set; }
        public string IssueId { get; set; }
        public string IssueName { get; set; }
        public string Notes { get; set; }
        public List<Pkg_TemplateItem> Templates { get; set; } = new List<Pkg_TemplateItem>();
        public Dictionary<string, Pkg_TemplateItem> GlobalItems { get; set; } = new Dictionary<string, Pkg_TemplateItem>();

        /// <summary>
        /// Reads a package file. The file holds the UTF-8 text of the package, as ToString writes
        /// it; a byte order mark at its start is skipped.
        /// </summary>
        public static InspectPackage FromBuffer(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            var package = new InspectPackage();
            using (var reader = new System.IO.StreamReader(new System.IO.MemoryStream(buffer, false), System.Text.Encoding.UTF8, true))
                package.LoadText(reader.ReadToEnd());
            return package;
        }

        /// <summary>
        /// Reads an uploaded package file. templatedata is the text the page posts with the file;
        /// its role is not known from the callers (it is required there), so only the file is read.
        /// </summary>
        public static InspectPackage FromBuffer(string templatedata, byte[] buffer)
        {
            return FromBuffer(buffer);
        }
    }
}
