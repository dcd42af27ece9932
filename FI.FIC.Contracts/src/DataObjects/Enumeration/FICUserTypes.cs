namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// FIC用户类型. The main values ascend with rights (callers compare them with &lt; and &gt;)
    /// and follow the host's own user types: read-only 0, common 1, admin 2, super admin 3.
    /// The parts spell the same level several ways, so those names share one value.
    /// </summary>
    public enum FICUserTypes
    {
        /// <summary>
        /// Disabled account: no rights at all.
        /// </summary>
        Disable = -1,
        /// <summary>
        /// Read-only user: may view but not design or save.
        /// </summary>
        NoDesign = 0,
        Read = NoDesign,
        Communicator = NoDesign,
        /// <summary>
        /// Common user.
        /// </summary>
        Normal = 1,
        User = Normal,
        General = Normal,
        /// <summary>
        /// Administrator.
        /// </summary>
        Admin = 2,
        Administrator = Admin,
        ADMIN = Admin,
        /// <summary>
        /// Super administrator.
        /// </summary>
        SuperAdmin = 3,
        SuperAdministrator = SuperAdmin,
        FleetUserSuper = SuperAdmin,
        /// <summary>
        /// Administrator of the financial report module (FRS).
        /// </summary>
        FrsAdministrator = 4,
        /// <summary>
        /// Administrator of the hosting platform.
        /// </summary>
        UserType_HostAdmin = 5,
        /// <summary>
        /// Shared public account: sees only public objects.
        /// </summary>
        UserPublic = 6,
        Viewer = 7,
        ReportDesigner = 8,
        DataMaintane = 9
    }
}
