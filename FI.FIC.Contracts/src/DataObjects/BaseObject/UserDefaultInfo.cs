using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user's default setting (a row of the UserDefaultInfo table, keyed by UserID).
    /// </summary>
    public class UserDefaultInfo
    {
        [FIDatatableColumnMapping("UserID")]
        public string UserIID { get; set; }
    }
}
