/*
 * Carries the metadata of one attached file for display; AddedOnStr and AddedOnLocalStr render the
 * two stored timestamps through DateTime.ToString, so their text follows the current culture.
 */
using System;

namespace WeltaVex.Contractor.Machines
{
    public class AssetAttachmentItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string FileType { get; set; }
        public DateTime AddedOn { get; set; }
        public string AddedOnStr { get => AddedOn.ToString(); }
        public DateTime AddedOnLocal { get; set; }
        public string AddedOnLocalStr { get => AddedOnLocal.ToString(); }
        public string AddedBy { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public bool VisibleOnWorkOrder { get; set; }
    }
}
