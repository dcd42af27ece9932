using System;

namespace WeltaVex.Contractor.Users
{
    /// <summary>
    /// These values are a sequence, not bits, so combining them with | gives another member, e.g.
    /// Driver | InventoryManager is RentalManager.
    /// </summary>
    [Flags]
    public enum ContactTypes
    {
        Foreman = 0,
        Driver = 1,
        InventoryManager = 2,
        RentalManager = 3,
        ServiceManager = 4,
        FleetManager = 5,
        Technician = 6,
        Advisor = 7,
        Other = 100,

        /// <summary>
        /// Numbers shared with Zenlanix.Fleet.Services.User.ContactTypes (the two convert by cast).
        /// </summary>
        Department = 8,
        TechnicianUnion = 9,
        Mechanic = Technician,
        ServicAdvisor = Advisor,
        /// <summary>
        /// The type given to a contact that is no user.
        /// </summary>
        Standard = Other
    }
}
