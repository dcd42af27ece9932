namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Contact types of a user; Mechanic has the number of the Technician type of the site.
    /// </summary>
    public enum ContactTypes
    {
        Mechanic = 6,
        Department = 8,
        TechnicianUnion = 9
    }
}
