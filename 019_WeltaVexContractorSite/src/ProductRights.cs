namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// Feature ids of the work order widgets, also checked by the other pages:
    /// the customer record (nav_customerrecord, 235), messaging the customer's contacts (245)
    /// and viewing inspections (1101).
    /// </summary>
    public static class ProductRights
    {
        public const int CustomerInfoViewDlg = 235;
        public const int AccessChat = 245;
        public const int AccessInspection = 1101;
    }
}
