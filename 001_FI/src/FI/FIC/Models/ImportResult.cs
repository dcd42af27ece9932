/*
 * Carries two arrays of CanNotPublishInformation entries, one under Publish and one under Repeat.
 */
using FI.FIC.Models.Package;

namespace FI.FIC.Models
{
    public class ImportResult
    {
        public CanNotPublishInformation[] Publish { get; set; }

        public CanNotPublishInformation[] Repeat { get; set; }
    }
}
