using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a permission holder: a single user, a user group or a role.
    /// </summary>
    [Serializable]
    public enum DBObjectType
    {
        User,
        UserGroup,
        Role
    }
}
