/*
 * Declares the customer calls a client can make: company details, logos, time zone, licence,
 * dealers and contractors, system parameters, and the add, update and delete calls for
 * departments, regions and locations. Every member takes the company id string as its first
 * argument except GetPortalLoginUrl, which takes none.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Customer
{
    /// <summary>
    /// The remote service that CustomerProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface ICustomerProvider
    {
        int AddLocation(string companyid, CustomerLocation location);
        /// <summary>
        /// AddLocation and AddNewRegion return an int, but this returns a whole DepartmentInfo; the
        /// three delete calls take only the company id and an int id.
        /// </summary>
        DepartmentInfo AddNewDepartment(string companyid, DepartmentInfo department);
        int AddNewRegion(string companyid, RegionInfo region);
        void ChangeLocationLOGO(string companyid, int locationid, byte[] logo);
        void DeleteDepartment(string companyid, int departmentid);
        void DeleteLocation(string companyid, int locationid);
        void DeleteRegion(string companyid, int regionid);
        DepartmentInfo[] GetAllDepartments(string companyid);
        string GetCompanyPortalEntryUrl(string companyid);
        CustomerParams GetConfiguredParams(string companyid);
        CustomerInfo[] GetContractors(string companyid);
        CustomerInfo GetCustomerByID(string companyid);
        CustomerDetail GetCustomerDetail(string companyid);
        byte[] GetCustomerLOGO(string companyid);
        string GetCustomerTimeZone(string companyid);
        string GetCustomerTimeZoneName(string companyid);
        CustomerInfo[] GetDealers(string companyid);
        byte[] GetDefaultLocationLOGO(string companyid);
        LicenseInfo GetLicenseInfo(string companyid);
        /// <summary>
        /// usecompanylogo is a flag sent with the location id, while GetCustomerLOGO and
        /// GetDefaultLocationLOGO take only the company id.
        /// </summary>
        byte[] GetLocationLOGO(string companyid, int locationid, bool usecompanylogo);
        CustomerLocation[] GetLocations(string companyid);
        string GetPortalLoginUrl();
        RegionInfo[] GetRegions(string companyid);
        Zenlanix.Standard.StringKeyValue[] GetSystemParams(string companyid);
        bool HasLOGO(string companyid);
        void SaveCustomerTimeZone(string companyid, string timezone);
        void SetSystemParams(string companyid, string paramname, string value);
        void UpdateDepartment(string companyid, DepartmentInfo department);
        void UpdateLocation(string companyid, CustomerLocation location);
        void UpdateRegion(string companyid, RegionInfo region);
    }
}
