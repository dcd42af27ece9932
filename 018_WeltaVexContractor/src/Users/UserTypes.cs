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
        SupperAdmin=3,

        /// <summary>
        /// Names other pages use for the same four levels (they compare with ==, &lt; and &gt;=).
        /// </summary>
        Visitor = Readonly,
        ContractorUsers = Readonly,
        User = Common,
        Operator = Common,
        Dispatcher = Common,
        CompanyUsers = Common,
        customer = Common,
        Administrator = Admin,
        CompanyAdmin = Admin,
        CompanyAdministrator = Admin,
        LocalAdministrator = Admin,
        SalesRepresentative = Admin,
        admin = Admin,
        mgr = Admin,
        SuperAdmin = SupperAdmin,
        SystemAdmin = SupperAdmin,
        SystemAdministrator = SupperAdmin,
        WeltaVexAdmin = SupperAdmin,
        ForesightUsers = SupperAdmin,
        builtin_admin = SupperAdmin,

        /// <summary>
        /// A contact that is no user (can't sign in); below every user level.
        /// </summary>
        Software = -1
    }
}
