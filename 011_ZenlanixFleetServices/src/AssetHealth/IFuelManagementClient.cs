using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// The remote service that FuelManagementClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IFuelManagementClient
    {
        FuelRecord AddNewFuelRecord(string companyid, FuelRecord record, string useriid);
        void DeleteFuelRecord(string companyid, long fuelid, string useriid);
        FuelRecordAuditInfo[] GetFuelRecordAuditItems(string companyid, long fuelid);
        FuelRecord[] GetFuelRecords(string companyid, long assettype, DateTime begindate, DateTime enddate, string searchtext);
        void UpdateFuelRecord(string companyid, FuelRecord record, string useriid);
    }
}
