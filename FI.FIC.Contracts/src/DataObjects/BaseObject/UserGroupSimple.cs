namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user group as the FIC user pickers list it; IsSelected marks the groups a user belongs to.
    /// </summary>
    public class UserGroupSimple
    {
        public string UserGroupID { get; set; }
        public string UserGroupName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// 0 for a local group of the site.
        /// </summary>
        public int GroupMode { get; set; }
        public bool IsSelected { get; set; }
    }
}
