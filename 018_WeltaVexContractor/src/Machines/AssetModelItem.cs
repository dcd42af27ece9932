/*
 * Describes an asset model with its make and type; CanEdit compares AddedBy with
 * SystemParams.CompanyID case-insensitively, so only models added under the current company id
 * count as editable.
 */
using System;

namespace WeltaVex.Contractor.Machines
{
    public class AssetModelItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string AddedBy { get; set; }
        public int MakeID { get; set; }
        public string MakeName { get; set; }
        public int TypeID { get; set; }
        public string TypeName { get; set; }
        public string Synonyms { get; set; }
        public bool CanEdit { get => SystemParams.CompanyID.Equals(AddedBy, StringComparison.OrdinalIgnoreCase); }
    }
}
