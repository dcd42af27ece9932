/*
 * Client proxy that forwards each ISystemOptionProvider call to the inherited Invoke_, passing the
 * method name as a string and the arguments in order. The static constructor registers the data
 * types the calls carry before the class is first used. The curfew tolerance calls work per
 * company, while GetMasterSysParam takes only a parameter name.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.SystemOption
{
    /// <summary>
    /// Client proxy for the system options of the Fleet service and of a company.
    /// </summary>
    public class SystemOptionProvider : Zenlanix.Standard.RemoteClientBase, ISystemOptionProvider
    {
        private static readonly string CLASSNAME = typeof(ISystemOptionProvider).FullName;

        /// <summary>
        /// Each data class appears together with its array type; a new class that a call sends or
        /// returns has to be listed here so that RegisterKnownTypes passes it on.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(CurfewMovementTolerance), typeof(CurfewMovementTolerance[]),
            typeof(JobSiteCurfewMovementTolerance), typeof(JobSiteCurfewMovementTolerance[])
        };

        static SystemOptionProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so the types can be registered without building a proxy; the static constructor
        /// calls it as well.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public SystemOptionProvider(string[] servers)
            : base(servers) { }

        public SystemOptionProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public CurfewMovementTolerance GetCurfewMovementTolerance(string companyid)
        {
            // The string literal, not the C# method name, is what identifies the remote member, so
            // renaming this method does not change what is sent.
            return Invoke_<CurfewMovementTolerance>("GetCurfewMovementTolerance", companyid);
        }

        /// <summary>
        /// A parameter of the Fleet service itself (not of a company).
        /// </summary>
        public string GetMasterSysParam(string paramname)
        {
            return Invoke_<string>("GetMasterSysParam", paramname);
        }

        public void UpdateCurfewMovementTolerance(string companyid, CurfewMovementTolerance tolerance, string useriid)
        {
            // The whole tolerance, its default and its jobsite list, goes over in one call,
            // followed by useriid as the last argument.
            Invoke_("UpdateCurfewMovementTolerance", companyid, tolerance, useriid);
        }
    }
}
