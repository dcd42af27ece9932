/*
 * Stores one named map view search setting: a default flag, on-road and attachment options,
 * default search texts, a flag for excluding items with no location, and the IDs of machines and
 * job sites hidden from the view. Its arrays start null, while the other properties start at -1,
 * 0, true or empty strings.
 */
namespace WeltaVex.Contractor.Users
{
    public class MapViewSearchItem
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public int Onroad { get; set; } = -1;
        public int Attachment { get; set; } = 0;
        //search text
        public string AssetDefaultSearch { get; set; } = "";
        public string JobSiteDefaultSearch { get; set; } = "";
        public bool ExcludeNoLocation { get; set; } = true;
        public string AssetGroupDefaultSearch { get; set; } = "";

        //Unshown Equipment ids
        public string[] UnShownMachines { get; set; }
        public string[] UnShownJobsites { get; set; }

        public string[] UnShownJobsiteMachines { get; set; }
    }
}
