namespace WeltaVex.Contractor.Users
{
    /// <summary>
    /// an enum indicates an app module type  
    /// </summary>
    public enum AppModuleType
    {
        /// <summary>
        /// system
        /// </summary>
        System = 0,
        /// <summary>
        /// workspace
        /// </summary>
        Workspace=1

    }
}
