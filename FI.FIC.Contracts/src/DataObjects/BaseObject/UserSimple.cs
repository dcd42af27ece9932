namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// A user as the FIC user pickers list it; IsSelected marks the members of a group.
    /// </summary>
    public class UserSimple
    {
        public string IID { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public bool IsSelected { get; set; }
    }
}
