/*
 * Holds a DTIID and UserIID as public fields beside the IsLocked flag property.
 */
namespace FI.FIC.Models
{
    public class DTLockInfo
    {
        public string DTIID;
        public string UserIID;

        /// <summary>
        /// 是否被锁定
        /// </summary>
        public bool IsLocked { get; set; }
    }
}
