/*
 * Forwards company calls to a remote service. Each method sends its own name as a literal, with
 * its arguments, through the inherited Invoke_. The call is typed when a value comes back, and
 * nothing is kept between calls. Registration of DataTypes happens in the static constructor
 * before first use, and ServiceTypeClassName supplies the interface's full name. Every call but
 * GetPortalLoginUrl takes the company id first. The add calls return the new id, or the saved
 * record for departments.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// Client proxy for a company (customer) of the Fleet service: its details, dealers and
    /// contractors, logos, time zone, system parameters, licence, and its locations, departments
    /// and regions.
    /// </summary>
    public class CustomerProvider : Zenlanix.Standard.RemoteClientBase, ICustomerProvider
    {
        /// <summary>
        /// Full name of ICustomerProvider, namespace included, returned by ServiceTypeClassName.
        /// </summary>
        private static readonly string CLASSNAME = typeof(ICustomerProvider).FullName;

        /// <summary>
        /// Lists each item type with its array type; StringKeyValue comes from the shared library
        /// because GetSystemParams returns it.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(CustomerInfo), typeof(CustomerInfo[]),
            typeof(CustomerDetail), typeof(CustomerDetail[]),
            typeof(CustomerParams), typeof(CustomerParams[]),
            typeof(CustomerLocation), typeof(CustomerLocation[]),
            typeof(DepartmentInfo), typeof(DepartmentInfo[]),
            typeof(RegionInfo), typeof(RegionInfo[]),
            typeof(LicenseInfo), typeof(LicenseInfo[]),
            typeof(LicenseItem), typeof(LicenseItem[]),
            typeof(Zenlanix.Standard.StringKeyValue), typeof(Zenlanix.Standard.StringKeyValue[])
        };

        /// <summary>
        /// Runs once before the first instance is created or a static member is used, so the types
        /// are registered before any call.
        /// </summary>
        static CustomerProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Can be called directly; it passes the same DataTypes array to the base overload.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public CustomerProvider(string[] servers)
            : base(servers) { }

        /// <summary>
        /// As the servers-only constructor, but with an explicit transfer channel passed to the
        /// base.
        /// </summary>
        public CustomerProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the id of the new location.
        /// </summary>
        public int AddLocation(string companyid, CustomerLocation location)
        {
            // The returned int is the id that DeleteLocation, or a child location's PId, would
            // use.
            return Invoke_<int>("AddLocation", companyid, location);
        }

        /// <summary>
        /// Returns the department as saved, with its new id.
        /// </summary>
        public DepartmentInfo AddNewDepartment(string companyid, DepartmentInfo department)
        {
            // Unlike AddNewRegion and AddLocation, returns the whole saved record rather than an
            // id.
            return Invoke_<DepartmentInfo>("AddNewDepartment", companyid, department);
        }

        /// <summary>
        /// Returns the id of the new region.
        /// </summary>
        public int AddNewRegion(string companyid, RegionInfo region)
        {
            return Invoke_<int>("AddNewRegion", companyid, region);
        }

        /// <summary>
        /// Sends the logo bytes as given; the proxy does no size or format check.
        /// </summary>
        public void ChangeLocationLOGO(string companyid, int locationid, byte[] logo)
        {
            Invoke_("ChangeLocationLOGO", companyid, locationid, logo);
        }

        public void DeleteDepartment(string companyid, int departmentid)
        {
            Invoke_("DeleteDepartment", companyid, departmentid);
        }

        public void DeleteLocation(string companyid, int locationid)
        {
            Invoke_("DeleteLocation", companyid, locationid);
        }

        public void DeleteRegion(string companyid, int regionid)
        {
            Invoke_("DeleteRegion", companyid, regionid);
        }

        public DepartmentInfo[] GetAllDepartments(string companyid)
        {
            return Invoke_<DepartmentInfo[]>("GetAllDepartments", companyid);
        }

        public string GetCompanyPortalEntryUrl(string companyid)
        {
            return Invoke_<string>("GetCompanyPortalEntryUrl", companyid);
        }

        public CustomerParams GetConfiguredParams(string companyid)
        {
            return Invoke_<CustomerParams>("GetConfiguredParams", companyid);
        }

        /// <summary>
        /// The contractors of a dealer.
        /// </summary>
        public CustomerInfo[] GetContractors(string companyid)
        {
            return Invoke_<CustomerInfo[]>("GetContractors", companyid);
        }

        /// <summary>
        /// Returns the short CustomerInfo; GetCustomerDetail returns the derived CustomerDetail,
        /// with its time zone and units.
        /// </summary>
        public CustomerInfo GetCustomerByID(string companyid)
        {
            return Invoke_<CustomerInfo>("GetCustomerByID", companyid);
        }

        public CustomerDetail GetCustomerDetail(string companyid)
        {
            return Invoke_<CustomerDetail>("GetCustomerDetail", companyid);
        }

        public byte[] GetCustomerLOGO(string companyid)
        {
            return Invoke_<byte[]>("GetCustomerLOGO", companyid);
        }

        /// <summary>
        /// A separate operation from GetCustomerTimeZoneName; use that one when a system zone id is
        /// needed.
        /// </summary>
        public string GetCustomerTimeZone(string companyid)
        {
            return Invoke_<string>("GetCustomerTimeZone", companyid);
        }

        /// <summary>
        /// The system id of the company's time zone (for TimeZoneInfo.FindSystemTimeZoneById).
        /// </summary>
        public string GetCustomerTimeZoneName(string companyid)
        {
            return Invoke_<string>("GetCustomerTimeZoneName", companyid);
        }

        /// <summary>
        /// The dealers of a contractor.
        /// </summary>
        public CustomerInfo[] GetDealers(string companyid)
        {
            return Invoke_<CustomerInfo[]>("GetDealers", companyid);
        }

        public byte[] GetDefaultLocationLOGO(string companyid)
        {
            return Invoke_<byte[]>("GetDefaultLocationLOGO", companyid);
        }

        public LicenseInfo GetLicenseInfo(string companyid)
        {
            return Invoke_<LicenseInfo>("GetLicenseInfo", companyid);
        }

        /// <summary>
        /// usecompanylogo: the company logo is returned when the location has none.
        /// </summary>
        public byte[] GetLocationLOGO(string companyid, int locationid, bool usecompanylogo)
        {
            // With usecompanylogo false, only the location's own logo is asked for.
            return Invoke_<byte[]>("GetLocationLOGO", companyid, locationid, usecompanylogo);
        }

        public CustomerLocation[] GetLocations(string companyid)
        {
            return Invoke_<CustomerLocation[]>("GetLocations", companyid);
        }

        /// <summary>
        /// The only call without a company id; it passes just the operation name.
        /// </summary>
        public string GetPortalLoginUrl()
        {
            return Invoke_<string>("GetPortalLoginUrl");
        }

        public RegionInfo[] GetRegions(string companyid)
        {
            return Invoke_<RegionInfo[]>("GetRegions", companyid);
        }

        /// <summary>
        /// Key is the parameter name, Value its value.
        /// </summary>
        public Zenlanix.Standard.StringKeyValue[] GetSystemParams(string companyid)
        {
            // Reads all parameters at once; SetSystemParams writes one name and value per call.
            return Invoke_<Zenlanix.Standard.StringKeyValue[]>("GetSystemParams", companyid);
        }

        /// <summary>
        /// Lets callers test for a logo without fetching the bytes through GetCustomerLOGO.
        /// </summary>
        public bool HasLOGO(string companyid)
        {
            return Invoke_<bool>("HasLOGO", companyid);
        }

        /// <summary>
        /// The timezone string is sent as the caller gives it; nothing here checks it against known
        /// zones.
        /// </summary>
        public void SaveCustomerTimeZone(string companyid, string timezone)
        {
            Invoke_("SaveCustomerTimeZone", companyid, timezone);
        }

        /// <summary>
        /// Writes one parameter per call, so changing several takes one call per name.
        /// </summary>
        public void SetSystemParams(string companyid, string paramname, string value)
        {
            Invoke_("SetSystemParams", companyid, paramname, value);
        }

        public void UpdateDepartment(string companyid, DepartmentInfo department)
        {
            Invoke_("UpdateDepartment", companyid, department);
        }

        /// <summary>
        /// Sends the whole location, ID and PId included, as one record.
        /// </summary>
        public void UpdateLocation(string companyid, CustomerLocation location)
        {
            Invoke_("UpdateLocation", companyid, location);
        }

        public void UpdateRegion(string companyid, RegionInfo region)
        {
            Invoke_("UpdateRegion", companyid, region);
        }
    }
}
