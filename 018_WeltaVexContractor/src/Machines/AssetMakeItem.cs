/*
 * Describes an asset make for editing screens; CanEdit is true only when AddedBy matches
 * SystemParams.CompanyID ignoring case, so makes added under another id read as not editable.
 */
using System;

namespace WeltaVex.Contractor.Machines
{
    public class AssetMakeItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string IconColor { get; set; }
        public string AlterActiveName { get; set; }
        public string AddedBy { get; set; }
        public DateTime AddedDate { get; set; }
        public string Synonyms { get; set; }

        public bool CanEdit { get => SystemParams.CompanyID.Equals(AddedBy, StringComparison.OrdinalIgnoreCase); }
    }
}
