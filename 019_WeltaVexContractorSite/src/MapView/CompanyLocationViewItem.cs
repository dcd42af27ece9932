namespace WeltaVex.Contractor.MapView
{
    /// <summary>
    /// A location of the contractor or its dealer as the map pages show it (from Fleet's
    /// MapViewLocationItem; Name becomes LocationName).
    /// </summary>
    public class CompanyLocationViewItem
    {
        public int ID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string LocationName { get; set; }
        public string Notes { get; set; }
        public string IconUrl { get; set; }
    }
}
