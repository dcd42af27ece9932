/*
 * Forwards each user-profile operation to a remote Fleet service through RemoteClientBase. Every
 * method passes its own name as a string, then its arguments in parameter order, to the base's
 * Invoke_. The generic form of Invoke_ returns the typed result, and the plain form is used by the
 * void operations. The static constructor registers the layout and widget data types before any
 * instance or static member is used. ServiceTypeClassName reports the interface's full name, so
 * that name, not this class's, is what the base is given.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Client proxy for a user's saved settings: parameters, grid layouts, work order widgets and the
    /// locations and departments the user belongs to.
    /// </summary>
    public class UserProfileProvider : Zenlanix.Standard.RemoteClientBase, IUserProfileProvider
    {
        /// <summary>
        /// Taken from the interface, so renaming this class leaves the reported service name
        /// unchanged.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IUserProfileProvider).FullName;

        /// <summary>
        /// The grid layout and widget types, each in single and array form; the other results here
        /// are int, string and their arrays.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(UserGridLayoutInfo), typeof(UserGridLayoutInfo[]),
            typeof(UserWidgetInfo), typeof(UserWidgetInfo[])
        };

        /// <summary>
        /// Runs once, before the first instance is made or a static member is touched. Static field
        /// initializers run before this body, so DataTypes is already filled when it is registered.
        /// </summary>
        static UserProfileProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public and static so callers can register the list without making a proxy; it hands
        /// DataTypes to the base's overload.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// The server list goes to the base as given; the second form also passes a transfer
        /// channel.
        /// </summary>
        public UserProfileProvider(string[] servers)
            : base(servers) { }

        public UserProfileProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// The layout is named only by its id within the company; no user id is sent.
        /// </summary>
        public void DeleteGridLayout(string companyid, int layoutid)
        {
            Invoke_("DeleteGridLayout", companyid, layoutid);
        }

        /// <summary>
        /// Returns the department ids that SaveUserDepartments writes for the same user;
        /// GetLocationIdByUser and SaveUserLocations do the same for locations.
        /// </summary>
        public int[] GetDepartmentIdByUser(string companyid, string useriid)
        {
            return Invoke_<int[]>("GetDepartmentIdByUser", companyid, useriid);
        }

        public UserGridLayoutInfo GetGridLayout(string companyid, string useriid, string menu)
        {
            return Invoke_<UserGridLayoutInfo>("GetGridLayout", companyid, useriid, menu);
        }

        /// <summary>
        /// The array form of GetGridLayout, with the same company, user and menu arguments.
        /// </summary>
        public UserGridLayoutInfo[] GetGridLayouts(string companyid, string useriid, string menu)
        {
            return Invoke_<UserGridLayoutInfo[]>("GetGridLayouts", companyid, useriid, menu);
        }

        public int[] GetLocationIdByUser(string companyid, string useriid)
        {
            return Invoke_<int[]>("GetLocationIdByUser", companyid, useriid);
        }

        public string GetUserParams(string companyid, string useriid, string paramname)
        {
            return Invoke_<string>("GetUserParams", companyid, useriid, paramname);
        }

        /// <summary>
        /// IIDs of the users in the location and/or department; an id of 0 or less is not filtered on.
        /// </summary>
        public string[] GetUsersByLocAndDep(string companyid, int locationid, int departmentid)
        {
            return Invoke_<string[]>("GetUsersByLocAndDep", companyid, locationid, departmentid);
        }

        public UserWidgetInfo[] GetWidgets(string companyid, string useriid, string category)
        {
            return Invoke_<UserWidgetInfo[]>("GetWidgets", companyid, useriid, category);
        }

        /// <summary>
        /// The whole id array is sent in one call.
        /// </summary>
        public void SaveUserDepartments(string companyid, string useriid, int[] departmentids)
        {
            Invoke_("SaveUserDepartments", companyid, useriid, departmentids);
        }

        public void SaveUserLocations(string companyid, string useriid, int[] locationids)
        {
            Invoke_("SaveUserLocations", companyid, useriid, locationids);
        }

        public void SaveWidgetLayout(string companyid, UserWidgetInfo widget)
        {
            Invoke_("SaveWidgetLayout", companyid, widget);
        }

        public void SaveWidgets(string companyid, UserWidgetInfo[] widgets)
        {
            Invoke_("SaveWidgets", companyid, widgets);
        }

        /// <summary>
        /// Saves the layout for the user, or for everyone when isglobal; returns the layout id.
        /// </summary>
        public int SetGridLayout(string companyid, UserGridLayoutInfo layout, bool isglobal)
        {
            return Invoke_<int>("SetGridLayout", companyid, layout, isglobal);
        }

        public void SetUserParam(string companyid, string useriid, string paramname, string value)
        {
            // The value travels as a string; GetUserParams reads it back by the same company, user
            // and paramname.
            Invoke_("SetUserParam", companyid, useriid, paramname, value);
        }
    }
}
