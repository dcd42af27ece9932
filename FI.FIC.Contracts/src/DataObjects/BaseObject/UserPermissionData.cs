namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// One operation (management function) and whether a user or group holds it.
    /// IsNotPermissionInGroup is false where the right comes from one of the user's groups (or may
    /// not be changed), so it can't be changed on the user.
    /// </summary>
    public class UserPermissionData
    {
        public string FunctionIID { get; set; }
        public string ManagementFunction { get; set; }
        public string Description { get; set; }
        public bool IsAllowed { get; set; }
        public bool IsNotPermissionInGroup { get; set; }
    }
}
