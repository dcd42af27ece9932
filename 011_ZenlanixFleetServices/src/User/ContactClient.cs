/*
 * Client proxy that forwards the two IContactClient calls to the inherited Invoke_: one reads a
 * user's permission items and the other saves a user's group ids. Only UserPermissionItem and its
 * array are registered, since every other argument is a string or a string array.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// Client proxy for the operation permissions and user groups of a user or contact.
    /// </summary>
    public class ContactClient : Zenlanix.Standard.RemoteClientBase, IContactClient
    {
        private static readonly string CLASSNAME = typeof(IContactClient).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(UserPermissionItem), typeof(UserPermissionItem[])
        };

        /// <summary>
        /// Runs once, before the class is first used, so the types are registered before any call
        /// goes out.
        /// </summary>
        static ContactClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public ContactClient(string[] servers)
            : base(servers) { }

        public ContactClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public UserPermissionItem[] GetUserPermissions(string companyid, string useriid)
        {
            return Invoke_<UserPermissionItem[]>("GetUserPermissions", companyid, useriid);
        }

        /// <summary>
        /// groupids is forwarded unchanged; this side makes no null or duplicate check.
        /// </summary>
        public void SaveUserGroups(string companyid, string useriid, string[] groupids)
        {
            Invoke_("SaveUserGroups", companyid, useriid, groupids);
        }
    }
}
