namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Holder of an operation right (OperationRight.ObjectType): 1 a user group, 2 a user.
    /// </summary>
    public enum EMPermissionObjectType
    {
        Group = 1,
        User = 2
    }
}
