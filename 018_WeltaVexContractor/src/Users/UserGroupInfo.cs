/*
 * Plain data holder for a user group: its ID, name, notes and member users.
 */
namespace WeltaVex.Contractor.Users
{
    /// <summary>
    /// Summary description for UserGroupInfo.
    /// </summary>
    public class UserGroupInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public UserInfo[] Users { get; set; }
    }
}
