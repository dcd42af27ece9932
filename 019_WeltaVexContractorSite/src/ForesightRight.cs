namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// Feature ids the work order pages check rights on by name: both actions belong to the
    /// "Work Order" feature (nav_workorder, 210) and are told apart by the permission asked for.
    /// </summary>
    public enum ForesightRight
    {
        EditWorkorder = 210,
        RestoreWorkorder = 210
    }
}
