namespace Zenlanix.Fleet.Services.Base
{
    /// <summary>
    /// Error codes (FIError.Exception) of the operation-right reads.
    /// </summary>
    public enum FIErrorID : uint
    {
        GetOperationAllowId = 1,
        GetAllGroupPermission = 2,
        GetAllUserPermission = 3,
        GetAllOperation = 4
    }
}
