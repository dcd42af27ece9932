namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// Feature ids (of the Assets module, 600-699) that the asset pages check rights on by name.
    /// DeviceManagement is the "Manage Devices" feature (nav_managegpsdevices, 601);
    /// AssetEditRequestCorrectionData is the right to correct an asset's engine hours/odometer (602).
    /// </summary>
    public enum ModuleImplementationID
    {
        DeviceManagement = 601,
        AssetEditRequestCorrectionData = 602
    }
}
