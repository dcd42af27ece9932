using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// Client proxy for fuel records.
    /// </summary>
    public class FuelManagementClient : Zenlanix.Standard.RemoteClientBase, IFuelManagementClient
    {
        private static readonly string CLASSNAME = typeof(IFuelManagementClient).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(FuelRecord), typeof(FuelRecord[]),
            typeof(FuelRecordAuditInfo), typeof(FuelRecordAuditInfo[])
        };

        static FuelManagementClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public FuelManagementClient(string[] servers)
            : base(servers) { }

        public FuelManagementClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the saved record with its new FuelID.
        /// </summary>
        public FuelRecord AddNewFuelRecord(string companyid, FuelRecord record, string useriid)
        {
            return Invoke_<FuelRecord>("AddNewFuelRecord", companyid, record, useriid);
        }

        public void DeleteFuelRecord(string companyid, long fuelid, string useriid)
        {
            Invoke_("DeleteFuelRecord", companyid, fuelid, useriid);
        }

        public FuelRecordAuditInfo[] GetFuelRecordAuditItems(string companyid, long fuelid)
        {
            return Invoke_<FuelRecordAuditInfo[]>("GetFuelRecordAuditItems", companyid, fuelid);
        }

        public FuelRecord[] GetFuelRecords(string companyid, long assettype, DateTime begindate, DateTime enddate, string searchtext)
        {
            return Invoke_<FuelRecord[]>("GetFuelRecords", companyid, assettype, begindate, enddate, searchtext);
        }

        public void UpdateFuelRecord(string companyid, FuelRecord record, string useriid)
        {
            Invoke_("UpdateFuelRecord", companyid, record, useriid);
        }

        /// <summary>
        /// The fuel types a record can name: Key is the type kept with the record, Value the name
        /// shown. The pages move the first three to the top of their lists. Each get returns a new
        /// list, since callers reorder it.
        /// </summary>
        public static List<Zenlanix.Standard.StringKeyValue> FuelTypes
        {
            get
            {
                var ls = new List<Zenlanix.Standard.StringKeyValue>();
                foreach (var name in new string[] { "Unleaded Regular", "Unleaded Plus", "Diesel #1" })
                    ls.Add(new Zenlanix.Standard.StringKeyValue { Key = name, Value = name });
                return ls;
            }
        }
    }
}
