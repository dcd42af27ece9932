/*
 * Holds one attachment's identifier, type, file name and caption as plain settable strings.
 */
namespace WeltaVex.Contractor.Site.Maintenance
{
    class AttaDataInfo
    {
        public string Id { get; set; }
        public string AttaType { get; set; }
        public string FileName { get; set; }
        public string Caption { get; set; }
    }
}
