using FI.FIC.Contracts.DataObjects.Chart;
using System;
using System.Linq;

namespace FI.FIC
{
    /// <summary>
    /// Class UserRightAttribute.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsageAttribute(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public class UserRightAttribute : Attribute
    {
        public string ParamName;
        public JudgePermissionType PermissionType;
        public RMenuType MenuType;
        public string PersonalName;
        /// <summary>
        /// Initializes a new instance of the <see cref="UserRightAttribute"/> class.
        /// </summary>
        /// <param name="PermissionType">Type of the permission.</param>
        /// <param name="MenuType">Type of the menu.</param>
        /// <param name="ParamName">Name of the parameter.</param>
        public UserRightAttribute(JudgePermissionType PermissionType, RMenuType MenuType, string ParamName)
        {
            this.PermissionType = PermissionType;
            this.MenuType = MenuType;
            this.ParamName = ParamName;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UserRightAttribute"/> class.
        /// </summary>
        /// <param name="PermissionType">Type of the permission.</param>
        /// <param name="MenuType">Type of the menu.</param>
        /// <param name="ParamName">Name of the parameter.</param>
        /// <param name="PersonalName">Name of the personal.</param>
        public UserRightAttribute(JudgePermissionType PermissionType, RMenuType MenuType, string ParamName, string PersonalName)
        {
            this.PermissionType = PermissionType;
            this.MenuType = MenuType;
            this.ParamName = ParamName;
            this.PersonalName = PersonalName;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UserRightAttribute"/> class.
        /// </summary>
        /// <param name="PermissionType">Type of the permission.</param>
        public UserRightAttribute(JudgePermissionType PermissionType)
        {
            this.PermissionType = PermissionType;
        }
    }
}
