/*
 * Keeps process-wide caches of asset makes, models and types loaded from the fleet asset service,
 * and reads machine and machine-group data from the company database. The caches are filled once
 * by the static constructor. ID lookups that miss refresh the cache once and search again. Each
 * machine list query first refreshes all three caches and takes array snapshots of them.
 * ConvertToMachineItem then uses those snapshots to turn every row into a MachineItem with
 * resolved make, model and type names. Group methods maintain MACHINEGROUPS and its
 * MACHINEGROUPMAP membership rows and read the user-to-group and user-to-type mappings.
 */
using Zenlanix.Data;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.Users;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WeltaVex.Contractor.Machines
{
    /// <summary>
    /// 设备管理
    /// </summary>
    public class MachineManagement
    {
        /// <summary>
        /// Cache of makes guarded by _sycmakes. A refresh replaces the contents in place under that
        /// lock, and readers take a copy under the same lock, so no reader ever sees a half-filled
        /// list.
        /// </summary>
        static List<AssetMake> _Makes = new List<AssetMake>();
        static object _sycmakes = new object();

        /// <summary>
        /// Cache of machine types guarded by _syctypes, with the same replace-under-lock and
        /// copy-under-lock rule as the makes cache.
        /// </summary>
        static List<AssetType> _MachineTypes = new List<AssetType>();
        static object _syctypes = new object();

        /// <summary>
        /// Cache of models guarded by _sycmodels, with the same replace-under-lock and
        /// copy-under-lock rule as the makes cache.
        /// </summary>
        static List<AssetModel> _MachineModels = new List<AssetModel>();
        static object _sycmodels = new object();

        /// <summary>
        /// Column list template in which {0} is a table prefix. The plain MACHINES query passes "",
        /// so "{0}VIN" becomes "VIN". The joined group query passes "b.", which turns it into
        /// "b.VIN". ConvertToMachineItem reads columns by name, so every column it reads must stay
        /// in this list.
        /// </summary>
        const string MachineFields = "{0}MACHINEID,{0}MACHINENAME,{0}MAKEID,{0}MODELID,{0}TYPEID,{0}MACHINEICONID,{0}DEVICEID,{0}VIN,{0}MAKEYEAR,{0}NOTES,{0}STATUS,{0}CONTRACTORID," +
            "{0}DEALERID,{0}UID,{0}ADDEDON,{0}CUR_LONGITUDE,{0}CUR_LATITUDE,{0}LOCDATE_UTC,{0}ENGINEHOURS,{0}HOURSDATE_UTC,{0}DATASOURCE,{0}HIDE,{0}FUEL_CONSUMED,{0}FUEL_UNITS," +
            "{0}FUEL_DATE,{0}ODOMETER,{0}ODODATE_UTC,{0}ODOMETERUOM,{0}FUELCOST,{0}FUELCOSTUOM,{0}MACHINERATE,{0}WORKTYPE,{0}RETIREMENTHOURS,{0}RETIREMENTODO,{0}ALTITUDE,{0}ALTITUDEUNITS," +
            "{0}IDLEHOURSUTC,{0}IDLEHOURS,{0}LOADCOUNTUTC,{0}LOADCOUNT,{0}PAYLOADTOTALUTC,{0}PAYLOADTOTAL,{0}PAYLOADTOTALUNITS,{0}DEFREMAININGUTC,{0}DEFREMAINING,{0}FUELREMAININGUTC," +
            "{0}FUELREMAININGPERCENT,{0}MACHINENAME2,{0}ONROAD,{0}LEASESTART,{0}LEASEEND,{0}LEASEHOURS,{0}UNDERCARRIAGEHOURS,{0}ODOSTART2,{0}ISDELETED,{0}DELETEDDATE,{0}ODOSTART2DATASOURCE," +
            "{0}LOCDATASOURCE,{0}HOURSDATASOURCE,{0}FUELDATASOURCE,{0}AQUISITIONTYPE,{0}ICONFILENAME,{0}STARTINGENGINEHOURS,{0}DISTANCECALCBY,{0}TELEMATICSENABLED,{0}COSTCENTER,{0}EQCLASS,{0}DESCRIPTION,{0}ADDEDBY";

        /// <summary>
        /// Runs before the first use of any member. Because each refresh swallows service errors,
        /// the type still initializes with empty caches when the service call fails.
        /// </summary>
        static MachineManagement()
        {
            RefreshBaseData();
        }
        #region 基础数据
        /// <summary>
        /// Refreshes makes, then models, then types. Each refresh is independent, and one that
        /// fails keeps its previous contents while the others still run.
        /// </summary>
        public static void RefreshBaseData()
        {
            RefreshMakes();
            RefreshModels();
            RefreshMachineTypes();
        }

        /// <summary>
        /// 刷新品牌
        /// </summary>
        public static void RefreshMakes()
        {
            AssetMake[] makes = null;
            // The client is created outside the try block, so an exception from creating it
            // reaches the caller. During the static constructor it surfaces as a
            // TypeInitializationException.
            var assetprovider = FleetServiceClientHelper.CreateClient<AssetClassProvider>();
            try
            {
                // Any exception from the service leaves makes null, which the check below turns
                // into "keep the old cache".
                makes = assetprovider.GetAssetMakes(string.Empty);
            }
            catch
            {
            }

            // Only a non-null result replaces the cache. An empty array does replace it and leaves
            // the cache empty.
            if (makes != null)
            {
                // Clear and AddRange run under one lock, so GetMachineMakes sees either the old
                // list or the new one, never a partial one.
                lock (_sycmakes)
                {
                    _Makes.Clear();
                    _Makes.AddRange(makes);
                }
            }
        }

        /// <summary>
        /// 刷新机器类型
        /// </summary>
        public static void RefreshMachineTypes()
        {
            AssetType[] types = null;
            // Same pattern as RefreshMakes: an exception during the call leaves types null and
            // keeps the existing cache.
            var assetprovider = FleetServiceClientHelper.CreateClient<AssetClassProvider>();
            try
            {
                types = assetprovider.GetAssetTypes(string.Empty);
            }
            catch
            {
            }

            if (types != null)
            {
                lock (_syctypes)
                {
                    _MachineTypes.Clear();
                    _MachineTypes.AddRange(types);
                }
            }
        }

        /// <summary>
        /// 刷新机器型号
        /// </summary>
        public static void RefreshModels()
        {
            AssetModel[] models = null;
            // Same pattern as RefreshMakes: an exception during the call leaves models null and
            // keeps the existing cache.
            var assetprovider = FleetServiceClientHelper.CreateClient<AssetClassProvider>();
            try
            {
                // The arguments -1 and string.Empty are passed to the service as they stand.
                models = assetprovider.GetAssetModels(-1, string.Empty);
            }
            catch
            {
            }

            if (models != null)
            {
                lock (_sycmodels)
                {
                    _MachineModels.Clear();
                    _MachineModels.AddRange(models);
                }
            }
        }

        /// <summary>
        /// Returns a copy so callers can iterate over it while a refresh clears and refills the
        /// shared list.
        /// </summary>
        public static AssetMake[] GetMachineMakes()
        {
            lock (_sycmakes)
            {
                return _Makes.ToArray();
            }
        }

        public static AssetType[] GetMachineTypes()
        {
            lock (_syctypes)
            {
                return _MachineTypes.ToArray();
            }
        }

        public static AssetModel[] GetMachineModels()
        {
            lock (_sycmodels)
            {
                return _MachineModels.ToArray();
            }
        }

        /// <summary>
        /// Searches the cached makes first. On a miss it refreshes from the service once and
        /// searches again, and it returns null if the ID is still absent. An ID that never exists
        /// therefore costs one service call on every lookup.
        /// </summary>
        public static AssetMake GetMachineMake(int makeid)
        {
            var reslt = GetMachineMakes();
            foreach (var res in reslt)
            {
                if (makeid == res.ID)
                {
                    return res;
                }
            }


            // If this refresh fails silently, the old cache is kept, the second search misses
            // again and the method returns null.
            RefreshMakes();
            var reslt2 = GetMachineMakes();
            foreach (var res in reslt2)
            {
                if (makeid == res.ID)
                {
                    return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Yields an empty string rather than null when the make cannot be found even after the
        /// refresh.
        /// </summary>
        public static string GetMachineMakeName(int makeid)
        {
            var make = GetMachineMake(makeid);
            return make == null ? string.Empty : make.Name;
        }

        /// <summary>
        /// Same cache-then-refresh-then-retry lookup as GetMachineMake, applied to models.
        /// </summary>
        public static AssetModel GetMachineModel(int modelid)
        {
            var reslt = GetMachineModels();
            foreach (var res in reslt)
            {
                if (res.ID == modelid)
                {
                    return res;
                }
            }


            RefreshModels();

            reslt = GetMachineModels();
            foreach (var res in reslt)
            {
                if (res.ID == modelid)
                {
                    return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Yields an empty string rather than null when the model cannot be found.
        /// </summary>
        public static string GetMachineModelName(int modelid)
        {
            var model = GetMachineModel(modelid);
            return model == null ? string.Empty : model.Name;
        }

        /// <summary>
        /// Same cache-then-refresh-then-retry lookup as GetMachineMake, applied to machine types.
        /// </summary>
        public static AssetType GetMachineType(int typeid)
        {
            var reslt = GetMachineTypes();
            foreach (var res in reslt)
            {
                if (res.ID == typeid)
                {
                    return res;
                }
            }


            RefreshMachineTypes();

            reslt = GetMachineTypes();
            foreach (var res in reslt)
            {
                if (res.ID == typeid)
                {
                    return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Yields an empty string rather than null when the type cannot be found.
        /// </summary>
        public static string GetMachineTypeName(int typeid)
        {
            var type = GetMachineType(typeid);
            return type == null ? string.Empty : type.Name;
        }

        /// <summary>
        /// Linear search over a supplied list that never touches the cache or the service.
        /// ConvertToMachineItem uses it so that converting many rows triggers no refresh on a miss.
        /// When IDs repeat, the first match wins.
        /// </summary>
        public static AssetMake GetMachineMake(IEnumerable<AssetMake> makes, int id)
        {
            foreach (var res in makes)
            {
                if (id == res.ID)
                {
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// List-only search for types, working the same way as the make overload: no refresh, first
        /// match wins.
        /// </summary>
        public static AssetType GetMachineType(IEnumerable<AssetType> types, int id)
        {
            foreach (var res in types)
            {
                if (id == res.ID)
                {
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// List-only search for models, working the same way as the make overload: no refresh,
        /// first match wins.
        /// </summary>
        public static AssetModel GetMachineModel(IEnumerable<AssetModel> models, int id)
        {
            foreach (var res in models)
            {
                if (id == res.ID)
                {
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Lazily fetched value in which a blank string means "not fetched yet".
        /// </summary>
        static string _DefaultMachineTypeIconUrl = string.Empty;
        public static string DefaultMachineTypeIconUrl
        {
            get
            {
                // A failed call or a blank answer leaves the field blank, so the next read asks
                // the service again. Only a non-blank answer is kept for later reads.
                if (string.IsNullOrWhiteSpace(_DefaultMachineTypeIconUrl))
                {
                    try
                    {
                        var client = FleetServiceClientHelper.CreateClient<AssetClassProvider>();
                        _DefaultMachineTypeIconUrl = client.GetDefaultMachineTypeIconUrl();
                    }
                    catch
                    {
                    }
                }
                return _DefaultMachineTypeIconUrl;
            }
        }

        /// <summary>
        /// Case-insensitive substring test. Null or whitespace text gives false whatever val is.
        /// For example, text "CAT 320" with val "cat" gives true.
        /// </summary>
        public static bool Contains(string text, string val)
        {
            return string.IsNullOrWhiteSpace(text) ? false : text.IndexOf(val, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// 获取当前企业内的所有租用设备
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="searchtxt"></param>
        /// <returns></returns>
        public static MachineItem[] GetSelectMachinesByRental(string sessionid, string useriid, string searchtxt, string companyid = null)
        {
            // Selects only machines whose AQUISITIONTYPE is Rental, Rerent or RPO, using
            // unprefixed column names, ordered by name.
            string sqlselect = "select " +string.Format(MachineFields,"") + " from MACHINES where AQUISITIONTYPE in ('Rental','Rerent','RPO') order by MACHINENAME";
            FIDbAccess dbt;
            // Without a company ID it uses the current company's database. Otherwise it opens a
            // connection built from that company's connection string. companyid is reassigned so
            // the asset query below targets the same company as the rows.
            if (string.IsNullOrEmpty(companyid))
            {
                companyid = SystemParams.CompanyID;
                dbt = SystemParams.GetDbInstance();
            }
            else
            {
                string dbstr = SystemParams.GetDbStringByCompany(companyid);
                dbt = new FISqlConnection(dbstr);
            }
            var dtSel = dbt.GetDataTableBySQL(sqlselect);
            // Returns early when there are no rental machines, so no user lookup or service call
            // is made.
            if (dtSel.Rows.Count == 0)
            {
                return new MachineItem[0];
            }

            long[] machines = null;
            // Only when the user's UserType compares below UserTypes.User is the set of machines
            // the service lists for that user fetched. For other users machines stays null and is
            // never read.
            var user = UserManagement.GetUserByIID(useriid);
            if (user.UserType < UserTypes.User)
                machines = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, sessionid).GetAvailableAssetsForUsers(companyid, useriid); ;

            //refresh makes models;
            RefreshBaseData();
            // The caches were refreshed just before this point, so names resolve against current
            // service data. These snapshots are shared by all rows.
            AssetMake[] makes = GetMachineMakes();
            AssetModel[] models = GetMachineModels();
            AssetType[] types = GetMachineTypes();

            List<MachineItem> machinelis = new List<MachineItem>();
            if (dtSel.Rows.Count > 0)
            {
                foreach (DataRow dr in dtSel.Rows)
                {
                    // Read as Int64 for the membership test against the long[] from the service. A
                    // null MACHINEID becomes 0.
                    long mid = FIDbAccess.GetFieldInt64(dr["MACHINEID"], 0);
                    if (user.UserType < UserTypes.User)
                    {
                        // Enumerable.Contains over the service's array. Rows the restricted user
                        // is not assigned are skipped before conversion.
                        if (!machines.Contains(mid))
                            continue;
                    }
                    // Conversion happens before filtering so the search below can match the
                    // resolved make, type and model names as well as raw columns.
                    MachineItem mi = ConvertToMachineItem(dr, makes, models, types);
                    if (!string.IsNullOrWhiteSpace(searchtxt))
                    {
                        // A row is kept when Helper.Contains reports a match on any one of VIN,
                        // machine ID text, either name, make, machine type or model. A blank
                        // search keeps every row.
                        if (Helper.Contains(mi.VIN, searchtxt) ||
                            Helper.Contains(mi.MachineID.ToString(), searchtxt) ||
                            Helper.Contains(mi.Name, searchtxt) ||
                            Helper.Contains(mi.Name2, searchtxt) ||
                            Helper.Contains(mi.Make, searchtxt) ||
                            Helper.Contains(mi.MachineType, searchtxt) ||
                            Helper.Contains(mi.Model, searchtxt)
                            )
                        {
                            machinelis.Add(mi);
                        }

                    }
                    else
                    {
                        machinelis.Add(mi);
                    }
                }
            }

            return machinelis.ToArray();
        }

        /// <summary>
        /// 将一行设备资产数据转化为对象
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="makes"></param>
        /// <param name="models"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        private static MachineItem ConvertToMachineItem(DataRow dr, AssetMake[] makes, AssetModel[] models, AssetType[] types)
        {
            // Each column is read through FIDbAccess with the default given as its second
            // argument. Names are resolved from the snapshots passed in, not from the shared
            // caches.
            MachineItem mi = new MachineItem();
            // MachineID is read as int here, while the rental filter above reads the same column
            // as Int64.
            mi.MachineID = FIDbAccess.GetFieldInt(dr["MACHINEID"], 0);
            mi.Name = FIDbAccess.GetFieldString(dr["MACHINENAME"], string.Empty);
            mi.Name2 = FIDbAccess.GetFieldString(dr["MACHINENAME2"], string.Empty);
            mi.VIN = FIDbAccess.GetFieldString(dr["VIN"], string.Empty);
            mi.Notes = FIDbAccess.GetFieldString(dr["NOTES"], string.Empty);
            mi.MakeYear = FIDbAccess.GetFieldInt(dr["MAKEYEAR"], 0);
            mi.ContractorID = FIDbAccess.GetFieldString(dr["CONTRACTORID"], string.Empty);
            mi.DealerID = FIDbAccess.GetFieldString(dr["DEALERID"], string.Empty);
            mi.Status = FIDbAccess.GetFieldInt(dr["STATUS"], 0);
            mi.StartingEngineHours = FIDbAccess.GetFieldDouble(dr["STARTINGENGINEHOURS"], 0);

            mi.EngineHours = FIDbAccess.GetFieldDouble(dr["ENGINEHOURS"], 0);
            mi.EngineHoursDate = FIDbAccess.GetFieldDateTime(dr["HOURSDATE_UTC"], DateTime.MinValue);
            // Flag columns are stored as integers, and only the value 1 maps to true. For example,
            // 0, 2 and the 0 default all give false. OnRoad and TelematicsEnabled follow the same
            // rule.
            mi.Hide = FIDbAccess.GetFieldInt(dr["HIDE"], 0) == 1;
            mi.ODOStart2 = FIDbAccess.GetFieldDouble(dr["ODOSTART2"], 0);
            mi.ODOMeter = FIDbAccess.GetFieldDouble(dr["ODOMETER"], 0);
            mi.ODOMeterDate = FIDbAccess.GetFieldDateTime(dr["ODODATE_UTC"], DateTime.MinValue);
            mi.ODOMeterUom = FIDbAccess.GetFieldString(dr["ODOMETERUOM"], string.Empty);
            mi.FuelCost = FIDbAccess.GetFieldDouble(dr["FUELCOST"], 0);
            mi.FuelCostUom = FIDbAccess.GetFieldString(dr["FUELCOSTUOM"], string.Empty);
            mi.MachineRate = FIDbAccess.GetFieldDouble(dr["MACHINERATE"], 0);
            mi.WorkType = FIDbAccess.GetFieldString(dr["WORKTYPE"], string.Empty);
            mi.RetirementHours = FIDbAccess.GetFieldDouble(dr["RETIREMENTHOURS"], 0);
            mi.RetirementOdo = FIDbAccess.GetFieldDouble(dr["RETIREMENTODO"], 0);
            mi.MakeID = FIDbAccess.GetFieldInt(dr["MAKEID"], 0);
            // An unknown or zero MakeID gives an empty Make name, because GetMachineMake returns
            // null for it. ModelID and TypeID below are resolved the same way.
            var make = GetMachineMake(makes, mi.MakeID);
            mi.Make = make == null ? string.Empty : make.Name;

            mi.ModelID = FIDbAccess.GetFieldInt(dr["MODELID"], 0);
            var model = GetMachineModel(models, mi.ModelID);
            mi.Model = model == null ? string.Empty : model.Name;

            mi.TypeID = FIDbAccess.GetFieldInt(dr["TYPEID"], 0);
            var type = GetMachineType(types, mi.TypeID);
            mi.MachineType = type == null ? string.Empty : type.Name;
            mi.OnRoad = FIDbAccess.GetFieldInt(dr["ONROAD"], 0) == 1;
            mi.LeaseStart = FIDbAccess.GetFieldDateTime(dr["LEASESTART"], DateTime.MinValue);
            mi.LeaseEnd = FIDbAccess.GetFieldDateTime(dr["LEASEEND"], DateTime.MinValue);
            // LeaseTerm is filled from the LEASEHOURS column.
            mi.LeaseTerm = FIDbAccess.GetFieldDouble(dr["LEASEHOURS"], 0);
            mi.UndercarriageHours = FIDbAccess.GetFieldDouble(dr["UNDERCARRIAGEHOURS"], 0);
            mi.AquisitionType = FIDbAccess.GetFieldString(dr["AQUISITIONTYPE"], "");
            // DEVICEID defaults to -1 rather than 0.
            mi.GpsDeviceID = FIDbAccess.GetFieldInt(dr["DEVICEID"], -1);
            mi.MachineIconFileName = FIDbAccess.GetFieldString(dr["ICONFILENAME"], "");
            mi.DistanceCalcBy = FIDbAccess.GetFieldString(dr["DISTANCECALCBY"], "");
            mi.TelematicsEnabled = FIDbAccess.GetFieldInt(dr["TELEMATICSENABLED"], 0) == 1;
            mi.CostCenter = FIDbAccess.GetFieldString(dr["COSTCENTER"], "");
            mi.EqClass = FIDbAccess.GetFieldString(dr["EQCLASS"], "");
            mi.Description = FIDbAccess.GetFieldString(dr["DESCRIPTION"], "");

            return mi;
        }

        /// <summary>
        /// 保存设备分组
        /// </summary>
        /// <param name="mg"></param>
        public static int SaveMachineGroup(MachineGroup mg)
        {
            // Rejects the save with -1 when a group with a different ID already has the same name.
            // A null GroupID is compared as "". For example, updating group g1 while keeping its
            // own name "North" excludes g1 itself, so count is 0. Creating another "North" finds
            // one and returns -1.
            var dbt = SystemParams.GetDbInstance();
            int count = FIDbAccess.GetFieldInt(dbt.GetRC1BySQL("select Count(1) from MACHINEGROUPS where GROUPNAME={0} and GROUPID<>{1}", mg.GroupName, mg.GroupID ?? ""), 0);
            if (count > 0)
                return -1;
            // A blank GroupID means a new group. A GUID is generated and written back to mg, so
            // the caller can read the new ID after the call.
            if (string.IsNullOrWhiteSpace(mg.GroupID))
            {
                mg.GroupID = Guid.NewGuid().ToString();
                dbt.ExecSQL("insert into MACHINEGROUPS (GROUPID,GROUPNAME,DESCRIPTION,CODE) values ({0},{1},{2},{3})", mg.GroupID, mg.GroupName, mg.Description, mg.Code);
                if (mg.MachineIDs != null && mg.MachineIDs.Length > 0)
                {
                    // Adds one mapping row per entry in MachineIDs, linking each machine to the
                    // new group.
                    foreach (var m in mg.MachineIDs)
                        dbt.ExecSQL("insert MACHINEGROUPMAP(MACHINEID,GROUPID) values({0},{1})", m, mg.GroupID);
                }
            }
            else
            {
                // For an existing group, its fields are updated and all mapping rows are deleted
                // and reinserted. MachineIDs is therefore the complete membership, and null or
                // empty leaves the group with no machines.
                dbt.ExecSQL("update MACHINEGROUPS set GROUPNAME={1},DESCRIPTION={2},CODE={3} where GROUPID={0} ", mg.GroupID, mg.GroupName, mg.Description, mg.Code);
                dbt.ExecSQL("delete MACHINEGROUPMAP where GROUPID={0}", mg.GroupID);
                if (mg.MachineIDs != null && mg.MachineIDs.Length > 0)
                {
                    foreach (var m in mg.MachineIDs)
                        dbt.ExecSQL("insert MACHINEGROUPMAP(MACHINEID,GROUPID) values({0},{1})", m, mg.GroupID);
                }
            }
            return 0;
        }

        /// <summary>
        /// 删除设备分组
        /// </summary>
        /// <param name="groupID"></param>
        public static int DeleteMachineGroup(string groupID)
        {
            // Returns -1 without deleting anything while any user is mapped to the group in
            // USERMACHINEGROUPMAP. Otherwise it deletes the group and returns 0.
            var dbt = SystemParams.GetDbInstance();
            int count = FIDbAccess.GetFieldInt(dbt.GetRC1BySQL("select Count(1) from USERMACHINEGROUPMAP where GROUPID={0}", groupID ?? ""), 0);
            if (count > 0)
                return -1;

            // One SQL text carries two delete statements that share parameter {0}. It removes the
            // group row and then its machine mappings.
            dbt.ExecSQL("delete from MACHINEGROUPS where GROUPID={0} delete from MACHINEGROUPMAP where GROUPID={0} ", groupID);
            return 0;
        }

        /// <summary>
        /// 获取设备分组
        /// </summary>
        /// <returns></returns>
        public static MachineGroup[] GetMachineGroups(string searchtext, FISqlConnection db = null)
        {
            // The search term is wrapped in % signs, so a group matches when its name, description
            // or code contains the term. With an empty term no where clause is added, and the
            // parameter is passed but unused.
            string sqlwhere = "select GROUPID,GROUPNAME,DESCRIPTION,CODE from MACHINEGROUPS ";
            if (!string.IsNullOrEmpty(searchtext))
                sqlwhere += " where GROUPNAME like {0} or DESCRIPTION like {0} or CODE like {0}";
            // The optional db lets a caller run the query on a connection it already holds instead
            // of the default instance.
            if (db == null)
                db = SystemParams.GetDbInstance();
            System.Data.DataTable dt = db.GetDataTableBySQL(sqlwhere, "%" + searchtext + "%");
            List<MachineGroup> maclis = new List<MachineGroup>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                MachineGroup item = new MachineGroup();
                item.GroupID = FIDbAccess.GetFieldString(row["GROUPID"], "");
                item.GroupName = FIDbAccess.GetFieldString(row["GROUPNAME"], "");
                item.Description = FIDbAccess.GetFieldString(row["DESCRIPTION"], "");
                item.Code = FIDbAccess.GetFieldString(row["CODE"], "");
                maclis.Add(item);
            }
            return maclis.ToArray();
        }

        public static MachineGroup[] GetMachineGroupsByUser(string useriid, FISqlConnection db = null)
        {
            // Returns every group when the user has no rows in USERMACHINEGROUPMAP. Otherwise it
            // returns only the groups mapped to that user. CODE is not selected, so Code stays
            // unset on these items.
            string sqlwhere = @"select GROUPID,GROUPNAME,DESCRIPTION from MACHINEGROUPS mg where (select case when not exists(select 1 from USERMACHINEGROUPMAP where USERIID={0}) then 1
            when exists(select 1 from USERMACHINEGROUPMAP g where USERIID={0} and mg.GROUPID=g.GROUPID) then 1 else 0 end) = 1";
            if (db == null)
                db = SystemParams.GetDbInstance();
            DataTable dt = db.GetDataTableBySQL(sqlwhere, useriid);
            List<MachineGroup> maclis = new List<MachineGroup>();
            foreach (DataRow row in dt.Rows)
            {
                MachineGroup item = new MachineGroup();
                item.GroupID = FIDbAccess.GetFieldString(row["GROUPID"], "");
                item.GroupName = FIDbAccess.GetFieldString(row["GROUPNAME"], "");
                item.Description = FIDbAccess.GetFieldString(row["DESCRIPTION"], "");
                maclis.Add(item);
            }
            return maclis.ToArray();
        }

        public static MachineItem[] GetMachineByGroup(string groupid)
        {
            // Joins the mapping table to MACHINES and uses the "b." prefix so the column list
            // refers to the machine table. Rows come back ordered by machine name.
            string sqlselect = "select " + string.Format(MachineFields, "b.") + " from MACHINEGROUPMAP a with(nolock) left join MACHINES b " +
                "with(nolock) on a.MACHINEID=b.MACHINEID where a.GROUPID={0} order by MACHINENAME";
            var dbt = SystemParams.GetDbInstance();
            // Returns an empty array when no database instance is available.
            if (dbt == null)
            {
                return new MachineItem[] { };
            }

            var dtSel = dbt.GetDataTableBySQL(sqlselect, groupid);
            // Returns early for a group with no mapped machines, which skips the base-data
            // refresh.
            if (dtSel.Rows.Count == 0)
            {
                return new MachineItem[0];
            }
            //refresh makes models;
            RefreshBaseData();
            AssetMake[] makes = GetMachineMakes();
            AssetModel[] models = GetMachineModels();
            AssetType[] types = GetMachineTypes();

            List<MachineItem> machinelis = new List<MachineItem>();
            if (dtSel.Rows.Count > 0)
            {
                foreach (DataRow dr in dtSel.Rows)
                {
                    // Every row of the group is converted with the same make, model and type
                    // snapshots, and no search or user filter is applied.
                    MachineItem mi = ConvertToMachineItem(dr, makes, models, types);
                    machinelis.Add(mi);
                }
            }
            return machinelis.ToArray();
        }

        public static MachineGroup[] GetMachineGroupByUser(string useriid, FISqlConnection db = null)
        {
            if (db == null)
                db = SystemParams.GetDbInstance();
            // Unlike GetMachineGroupsByUser, returns only the groups explicitly mapped to the
            // user, so a user with no mappings gets an empty array. b.* supplies the columns read
            // by name below.
            DataTable dt = db.GetDataTableBySQL("select b.* from USERMACHINEGROUPMAP a with(nolock) left join MACHINEGROUPS b with(nolock) on a.GROUPID=b.GROUPID where a.USERIID={0} order by GROUPNAME", useriid);
            List<MachineGroup> maclis = new List<MachineGroup>();
            foreach (DataRow row in dt.Rows)
            {
                MachineGroup item = new MachineGroup();
                item.GroupID = FIDbAccess.GetFieldString(row["GROUPID"], "");
                item.GroupName = FIDbAccess.GetFieldString(row["GROUPNAME"], "");
                item.Description = FIDbAccess.GetFieldString(row["DESCRIPTION"], "");
                maclis.Add(item);
            }
            return maclis.ToArray();
        }

        public static AssetType[] GetMachineTypesByUser(string useriid, FISqlConnection db = null)
        {
            if (db == null)
                db = SystemParams.GetDbInstance();
            // Reads the user's mapped types straight from MACHINE_TYPE rather than from the type
            // cache, filling only ID and Name.
            DataTable dt = db.GetDataTableBySQL("select b.* from USERMACHINETYPEMAP a with(nolock) left join MACHINE_TYPE b with(nolock) on a.TYPEID=b.TYPEID where a.USERIID={0} order by TYPENAME", useriid);
            List<AssetType> maclis = new List<AssetType>();
            foreach (DataRow row in dt.Rows)
            {
                AssetType item = new AssetType();
                item.ID = FIDbAccess.GetFieldInt(row["TYPEID"], 0);
                item.Name = FIDbAccess.GetFieldString(row["TYPENAME"], "");
                maclis.Add(item);
            }
            return maclis.ToArray();
        }

        public static long[] GetGroupMachines(string[] groupids, FISqlConnection db = null)
        {
            List<long> mids = new List<long>();
            if (db == null)
                db = SystemParams.GetDbInstance();
            // Builds the IN list inline. Each ID has null replaced by "" and single quotes
            // doubled, and is then wrapped in quotes. For example, {"a","o'k"} becomes 'a','o''k'.
            // distinct removes machines that belong to several of the groups.
            var dt = db.GetDataTableBySQL(string.Format("select distinct MACHINEID from MACHINEGROUPMAP with(nolock) where GROUPID in ({0})", "'" + string.Join("','", groupids.Select(g => (g ?? "").Replace("'", "''"))) + "'"));
            foreach (DataRow row in dt.Rows)
            {
                // A null MACHINEID is read as -1, then widened to long when it is added.
                int mid = FIDbAccess.GetFieldInt(row["MACHINEID"], -1);
                mids.Add(mid);
            }
            return mids.ToArray();
        }

        /// <summary>
        /// 更新设备图标
        /// </summary>
        /// <param name="machineid"></param>
        /// <param name="filename"></param>
        /// <param name="filebyte"></param>
        /// <param name="db"></param>
        public static void ChangeMachineIconFile(long machineid, string filename, byte[] filebyte, FISqlConnection db = null)
        {
            if (db == null)
                db = SystemParams.GetDbInstance();
            // A null byte array clears both the icon file name and the icon data. Otherwise both
            // are written, and the file name is stored as passed.
            if (filebyte == null)
                db.ExecSQL("update MACHINES set ICONFILENAME=null,ICONDATA=null where MACHINEID={0}", machineid);
            else
                db.ExecSQL("update MACHINES set ICONFILENAME={1},ICONDATA={2} where MACHINEID={0}", machineid, filename, filebyte);
        }

        /// <summary>
        /// 根据vin码查询机器Machineid
        /// </summary>
        /// <param name="vin"></param>
        /// <returns></returns>
        public static string GetMachineIDByVIN(string vin)
        {
            var dbt = SystemParams.GetDbInstance();
            // Hidden machines are excluded, with HIDE null or 0 counting as visible. When several
            // visible machines share the VIN, the first value returned by GetRC1BySQL is used.
            var mid = dbt.GetRC1BySQL("select MACHINEID from MACHINES with(nolock) where VIN={0} and (HIDE is null or HIDE=0)", vin);
            // The ID is returned as a string, with string.Empty given as the default to
            // GetFieldString.
            return FIDbAccess.GetFieldString(mid, string.Empty);
        }

        /// <summary>
        /// 客户端根据联系人获取所属设备
        /// </summary>
        /// <param name="contactid"></param>
        /// <returns></returns>
        public static Maintenance.MaintenanceMachineInfo[] GetContactMachinesByID(string contactid)
        {
            var dbt = SystemParams.GetDbInstance();
            // Selects machines mapped to the given ID in USERMACHINEMAP. Null engine hours and
            // odometer readings become 0, and a null odometer unit becomes 'Mile'.
            var dtSel = dbt.GetDataTableBySQL(@"select a.MACHINEID,b.MACHINENAME,b.MACHINENAME2,b.VIN,b.MAKEID,b.MODELID,b.TYPEID,b.HIDE,ISNULL(b.ENGINEHOURS,0) as ENGINEHOURS,
                    ISNULL(b.ODOMETER,0) as ODOMETER,ISNULL(b.ODOMETERUOM,'Mile') AS ODOMETERUOM from USERMACHINEMAP a with(nolock),MACHINES b with(nolock) 
                    where a.MACHINEID=b.MACHINEID and a.USERIID={0}", contactid);

            // Returns early when nothing is mapped, so the base-data refresh is skipped.
            if (dtSel.Rows.Count == 0)
            {
                return new Maintenance.MaintenanceMachineInfo[0];
            }

            //refresh makes models;
            RefreshBaseData();
            AssetMake[] makes = GetMachineMakes();
            AssetModel[] models = GetMachineModels();
            AssetType[] types = GetMachineTypes();

            List<Maintenance.MaintenanceMachineInfo> machinelis = new List<Maintenance.MaintenanceMachineInfo>();
            if (dtSel.Rows.Count > 0)
            {
                foreach (DataRow dr in dtSel.Rows)
                {
                    // Row conversion is delegated to
                    // MaintenanceManagement.ConvertToMaintenanceMachineInfo, which receives the
                    // same freshly refreshed snapshots.
                    Maintenance.MaintenanceMachineInfo mi = Maintenance.MaintenanceManagement.ConvertToMaintenanceMachineInfo(dr, makes, models, types);
                    machinelis.Add(mi);
                }
            }
            return machinelis.ToArray();
        }
        #endregion
    }
}
