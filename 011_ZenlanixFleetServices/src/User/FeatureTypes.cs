namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Ids of feature modules and features (a module's features have ids in its hundred).
    /// </summary>
    public enum FeatureTypes
    {
        JobsitesMgmt = 100,
        Maintenance = 200,
        CredentialMgmt = 400,
        Security = 500,
        Assets = 600,
        /// <summary>
        /// The Manage Assets feature of the Assets module.
        /// </summary>
        AssetMgmt = 600
    }
}
