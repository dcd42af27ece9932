using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class UserItem
    {
        public string UserName { get; set; }
        public string IID { get; set; }
        public FICUserTypes UserType { get; set; }
        public bool Enabled { get; set; }
        public string UserID { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Follows UserType: host admins, super admins and FRS administrators (the type the FRS
        /// gives a host admin or an ISADMIN login).
        /// </summary>
        public bool UserIsAdminOrSuperAdmin
        {
            get { return UserType == FICUserTypes.Admin || UserType == FICUserTypes.SuperAdmin || UserType == FICUserTypes.FrsAdministrator; }
        }
        public bool IsFrsDesigner { get; set; }
        public BudgetLevel BudgetLevel { get; set; }
        public string BusinessPhone { get; set; }
        public string UserLanguage { get; set; }
        public string Mobile { get; set; }
        public string UserTimeZone { get; set; }
        public bool CanExportFile { get; set; }
    }
}
