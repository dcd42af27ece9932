namespace WeltaVex.Contractor.Users
{
    public enum UserTypes
    {
        /// <summary>
        /// Numbers ascend with rights.
        /// </summary>
        Readonly = 0,
        Common = 1,   
        Admin = 2,
        SupperAdmin=3
    }
}
