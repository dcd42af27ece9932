namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Permission levels, ascending (callers compare with &gt;=); the numbers are those the user
    /// page sends (0, 1, 2, 10, 11, 99999). The names of the write level share one number.
    /// </summary>
    public enum Permissions
    {
        None = 0,
        ReadOnly = 1,
        View = ReadOnly,
        OnlyMyWorkOrders = 2,
        RequestOnly = 10,
        OnlyMyLocOrDept = 11,
        Write = 100,
        Update = Write,
        Create = Write,
        add = Write,
        Manage = Write,
        advanced = Write,
        CanEditAssetInformation = Write,
        FleetStatus_Write = Write,
        FullControl = 99999
    }
}
