namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Numbers ascend with rights (callers compare with &lt; and &gt;=). Names that callers spell
    /// differently for one level share its number.
    /// </summary>
    public enum UserTypes
    {
        Normal = 1,
        /// <summary>
        /// A user who installs devices.
        /// </summary>
        Install = 2,
        Advanced = 3,
        Foresight = 4,
        Dealer = 5,
        ForesightManager = 6,
        /// <summary>
        /// A company administrator.
        /// </summary>
        Admin = 10,
        Administrator = Admin,
        /// <summary>
        /// The system (service provider) administrator.
        /// </summary>
        SuperAdmin = 20,
        SystemAdmin = SuperAdmin,
        FIAdmin = SuperAdmin,
        WeltaVexAdmin = SuperAdmin
    }
}
