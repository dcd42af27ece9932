/*
 * Defines a base for external data tables that holds a host context, resolves the current user and
 * writes error logs, plus one table that returns an asset's trips over a date range. The host must
 * call Init before GetData. Without a context, UserIID is empty and GetCurrentUser returns null,
 * so GetData returns no rows. GetData always starts from GetSchemaTable, so each exit path returns
 * the same columns, with rows only for trips that were read successfully. Each row combines the
 * asset's basic info with one trip's start and end points.
 */
using System.Collections.Generic;
using System.Data;
using System;
using Zenlanix.Fleet.Services.User;
using FI.FIC.Extention;
using Zenlanix.Fleet.Services.Asset;

namespace WeltaVex.Contractor.FICExtDataTable
{
    public abstract class FleetExtDataTable:IExtDataTable
    {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Version { get; }
        public abstract ExtDataTableParameter[] AvailableParameters { get; }
        public abstract DataTable GetData(int maxrows, KeyValuePair<string, object>[] parameters);
        public abstract DataTable GetSchemaTable();

        /// <summary>
        /// Only Init sets the context, since the setter is private. Until Init is called it stays
        /// null.
        /// </summary>
        protected FICContext Context { get; private set; }

        protected string UserIID
        {
            get
            {
                // A missing context yields an empty string instead of throwing.
                return this.Context == null ? string.Empty : Context.UserIID;
            }
        }
        
        public FleetExtDataTable()
        {
        }
        public void Init(FICContext context)
        {
            Context = context;
        }
        
        protected void WriteLog(string source, string message, string detail)
        {
            // Every entry is written at level "Error" under the category "FleetExtDt", whatever
            // the subclass.
            SystemParams.WriteLog("Error", "FleetExtDt", source, message, detail);
        }

        /// <summary>
        /// Returns null when there is no context or when the lookup throws. Exceptions are logged
        /// and not rethrown, so callers must handle null.
        /// </summary>
        protected UserInfo GetCurrentUser()
        {
            if (Context == null)
            {
                return null;
            }
            else
            {
                try
                {
                    var userQueryClient = FleetServiceClientHelper.CreateClient<UserQueryClient>();
                    return userQueryClient.GetUserByIID(UserIID);
                }
                catch (Exception botEx)
                {
                    // The message carries the table id and the user id, so the log shows which
                    // table and which user failed.
                    WriteLog(this.GetType().FullName + ".GetLoginSession()", "extdt=" + ID + ";useriid=" + UserIID, botEx.ToString());
                    return null;
                }
            }
        }
    }
    /// <summary>
    /// Asset trips data table
    /// </summary>
    public class AssetTripsDataTable: FleetExtDataTable
    {
        /// <summary>
        /// This is a static field, so the date defaults are computed once, when the type is first
        /// used. They are formatted with the culture current at that moment.
        /// </summary>
        static ExtDataTableParameter[] Params = new ExtDataTableParameter[] 
            {
                new ExtDataTableParameter 
                {
                    ID="C854AF5C-2928-43E1-B600-30F0318006FA",
                    Name="AssetId",
                     DataType= DataTypes.Integer,
                      DefaultValue = 0
                },
                new ExtDataTableParameter 
                {
                    ID="8573483C-3FD3-42E0-8C80-5DE543183140",
                    Name="StartDate",
                     DataType= DataTypes.DateTime,
                      DefaultValue = DateTime.Today.ToShortDateString()
                },
                new ExtDataTableParameter 
                {
                    ID="2C82E11F-2D97-426B-9925-FFB9BA3AF8D0",
                    Name="EndDate",
                     DataType= DataTypes.DateTime,
                      DefaultValue = DateTime.Today.ToShortDateString()
                }
            };
        public override string ID { get { return "32F84217-7F99-438E-9F06-6F238DDA3202"; } }

        public override string Name { get { return "Asset Trips DataTable"; } }

        public override string Description { get { return "Asset Trips DataTable"; } }

        public override string Version { get { return "1.0.0.0"; } }

        public override ExtDataTableParameter[] AvailableParameters
        {
            get
            {
                return Params;
            }
        }

        public override DataTable GetData(int maxrows, KeyValuePair<string, object>[] parameters)
        {
            var dt = GetSchemaTable();
            var companyid = SystemParams.CompanyID;
            var aid = "";
            var startdatestr = "";
            var enddatestr = "";
            
            if (parameters != null)
            {
                foreach (var kv in parameters)
                {
                    // Keys match case-insensitively, unknown keys are ignored, and if a key
                    // repeats, the last value wins.
                    if (kv.Key.Equals("AssetId", StringComparison.OrdinalIgnoreCase))
                        aid = kv.Value == null ? "" : kv.Value.ToString();
                    else if (kv.Key.Equals("StartDate", StringComparison.OrdinalIgnoreCase))
                        startdatestr = kv.Value == null ?"": kv.Value.ToString();
                    else if (kv.Key.Equals("EndDate", StringComparison.OrdinalIgnoreCase))
                        enddatestr = kv.Value == null ? "" : kv.Value.ToString();
                }
            }

            var user = GetCurrentUser();
            // A missing or inactive user gets the empty schema table, and no service is called.
            if (user == null || !user.Active)
            {
                return dt;
            }

            long assetid = 0;
            // A non-numeric id returns early. Zero or a negative id is rejected just below, and
            // the default parameter value of 0 is rejected the same way.
            if (string.IsNullOrEmpty(aid) || !long.TryParse(aid, out assetid))
                return dt;
            if (assetid <= 0)
            {
                return dt;
            }


            DateTime startdate = DateTime.Today;
            DateTime enddate = DateTime.Now;
            // Both dates must parse. If either fails, the table is returned empty, and the initial
            // values above are never used.
            if (!DateTime.TryParse(startdatestr, out startdate) || !DateTime.TryParse(enddatestr, out enddate))
                return dt;
            // The end moves to the last second of its day. For example, an end of 14:30 becomes
            // 23:59:59 on the same day. The start is cut to midnight with .Date in the trip query.
            enddate = enddate.Date.AddDays(1).AddSeconds(-1);
            
            try
            {
                var assetqueryClient = FleetServiceClientHelper.CreateClient<AssetQueryClient>(companyid, string.Empty);
                var asset = assetqueryClient.GetAssetBasicInfoByID(companyid, assetid);
                // An unknown asset returns the empty table without querying trips.
                if (asset == null)
                    return dt;

                var locationqueryClient = FleetServiceClientHelper.CreateClient<AssetLocationQueryClient>(companyid, string.Empty);
                var trips = locationqueryClient.GetAssetTripLins(companyid, assetid, startdate.Date, enddate);
                foreach (var trip in trips)
                {
                    var dr = dt.NewRow();
                    // The row is added before it is filled. If filling throws, that partial row
                    // stays, and the catch below ends the loop, so later trips are left out.
                    dt.Rows.Add(dr);
                    FillRowData(dr, trip, asset);
                }

            }
            catch (Exception exp)
            {
                // Service or fill errors are logged and swallowed, and the table is returned with
                // whatever rows were already added.
                WriteLog(this.GetType().FullName + ".GetData",  exp.Message,  exp.ToString());
            }
            return dt;
        }

        /// <summary>
        /// A new table is built on each call. Column names and types must match the keys that
        /// FillRowData writes, or assignments there will fail.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("MachineID", typeof(long));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Name2", typeof(string));
            dt.Columns.Add("VIN", typeof(string));
            dt.Columns.Add("MakeID", typeof(int));
            dt.Columns.Add("Make", typeof(string));
            dt.Columns.Add("ModelID", typeof(int));
            dt.Columns.Add("Model", typeof(string));
            dt.Columns.Add("TypeID", typeof(int));
            dt.Columns.Add("Type", typeof(string));
            dt.Columns.Add("TripOnLogId", typeof(long));
            dt.Columns.Add("TripOnAsofTime", typeof(DateTime));
            dt.Columns.Add("TripOnLocalAsofTime", typeof(DateTime));
            dt.Columns.Add("TripOnLatitude", typeof(double));
            dt.Columns.Add("TripOnLongitude", typeof(double));
            dt.Columns.Add("TripOnOdometer", typeof(double));
            dt.Columns.Add("TripOnOdometerUnit", typeof(string));
            dt.Columns.Add("TripOnCity", typeof(string));
            dt.Columns.Add("TripOnStreet", typeof(string));
            dt.Columns.Add("TripOnState", typeof(string));
            dt.Columns.Add("TripOffLogId", typeof(long));
            dt.Columns.Add("TripOffAsofTime", typeof(DateTime));
            dt.Columns.Add("TripOffLocalAsofTime", typeof(DateTime));
            dt.Columns.Add("TripOffLatitude", typeof(double));
            dt.Columns.Add("TripOffLongitude", typeof(double));
            dt.Columns.Add("TripOffOdometer", typeof(double));
            dt.Columns.Add("TripOffOdometerUnit", typeof(string));
            dt.Columns.Add("TripOffCity", typeof(string));
            dt.Columns.Add("TripOffStreet", typeof(string));
            dt.Columns.Add("TripOffState", typeof(string));
            dt.Columns.Add("TripOff", typeof(DateTime));
            dt.Columns.Add("TripTime", typeof(TimeSpan));
            dt.Columns.Add("TripDistance", typeof(double));
            dt.Columns.Add("TripDistanceUnit", typeof(string));
            dt.TableName = "AssetTrips";
            return dt;
        }

        private void FillRowData(DataRow dr, AssetTripInfo trip, AssetBasicInfo asset)
        {
            dr["MachineID"] = asset.ID;
            dr["Name"] = asset.Name;
            dr["Name2"] = asset.Name2;
            dr["VIN"] = asset.VIN;
            dr["MakeID"] = asset.MakeID;
            dr["Make"] = asset.MakeName;
            dr["ModelID"] = asset.ModelID;
            dr["Model"] = asset.ModelName;
            dr["TypeID"] = asset.TypeID;
            dr["Type"] = asset.TypeName;
            // If the trip has no start point, all TripOn columns stay DBNull. The odometer and its
            // unit are written only when an odometer value exists.
            if (trip.TripOn != null)
            {
                dr["TripOnLogId"] = trip.TripOn.LogId;
                dr["TripOnAsofTime"] = trip.TripOn.AsofTime;
                dr["TripOnLocalAsofTime"] = trip.TripOn.LocalAsofTime;
                dr["TripOnLatitude"] = trip.TripOn.Latitude;
                dr["TripOnLongitude"] = trip.TripOn.Longitude;
                if (trip.TripOn.Odometer.HasValue)
                {
                    dr["TripOnOdometer"] = trip.TripOn.Odometer;
                    dr["TripOnOdometerUnit"] = trip.TripOn.OdometerUnit;
                }
                dr["TripOnCity"] = trip.TripOn.City;
                dr["TripOnStreet"] = trip.TripOn.Street;
                dr["TripOnState"] = trip.TripOn.State;
            }
            // The end point follows the same rule: with no TripOff, its columns stay DBNull.
            if (trip.TripOff != null)
            {
                dr["TripOffLogId"] = trip.TripOff.LogId;
                dr["TripOffAsofTime"] = trip.TripOff.AsofTime;
                dr["TripOffLocalAsofTime"] = trip.TripOff.LocalAsofTime;
                dr["TripOffLatitude"] = trip.TripOff.Latitude;
                dr["TripOffLongitude"] = trip.TripOff.Longitude;
                if (trip.TripOff.Odometer.HasValue)
                {
                    dr["TripOffOdometer"] = trip.TripOff.Odometer;
                    dr["TripOffOdometerUnit"] = trip.TripOff.OdometerUnit;
                }
                dr["TripOffCity"] = trip.TripOff.City;
                dr["TripOffStreet"] = trip.TripOff.Street;
                dr["TripOffState"] = trip.TripOff.State;
            }
            // A null TripTime or TripDistance leaves DBNull, but TripDistanceUnit is always
            // written, even when there is no distance.
            if (trip.TripTime.HasValue)
                dr["TripTime"] = trip.TripTime;
            if (trip.TripDistance.HasValue)
                dr["TripDistance"] = trip.TripDistance.Value;
            dr["TripDistanceUnit"] = trip.TripDistanceUnit;
        }

    }
}
